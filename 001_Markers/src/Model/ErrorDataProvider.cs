using System;

namespace Markers.Model
{
    /// <summary>
    /// Hands the errors of the model (sign-in failures, communication errors) to the views.
    /// </summary>
    public sealed class ErrorDataProvider
    {
        private static readonly ErrorDataProvider instance = new ErrorDataProvider();

        public static ErrorDataProvider Instance
        {
            get { return instance; }
        }

        public event EventHandler<ErrorEventArgs> ErrorReported;

        internal void Report(Exception exception, ErrorType type)
        {
            if (ErrorReported != null)
                ErrorReported(this, new ErrorEventArgs(exception, type));
        }
    }
}
