/*
 * Carries a reported exception and its ErrorType to ErrorReported handlers; both are set once, in
 * the constructor.
 */
using System;

namespace Markers.Model
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception, ErrorType type)
        {
            Exception = exception;
            Type = type;
        }

        public Exception Exception { get; private set; }

        public ErrorType Type { get; private set; }
    }
}
