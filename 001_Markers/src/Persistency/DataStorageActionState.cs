/*
 * Pairs a message with the exception behind it to report how saving or restoring one object ended;
 * the storages build one per object, with String.Empty and null on success.
 */
using System;

namespace Markers.Persistency
{
    /// <summary>
    /// Outcome of saving or restoring one object: an empty message means success.
    /// </summary>
    public interface IDataStorageActionState
    {
        string ErrorMessage { get; }
        Exception Exception { get; }
        bool ErrorOccured { get; }
    }

    public class DataStorageActionState : IDataStorageActionState
    {
        public DataStorageActionState(string errorMessage, Exception exception)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }

        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }

        public bool ErrorOccured
        {
            // Only the message decides: null or empty means no error, whatever Exception holds.
            get { return !String.IsNullOrEmpty(ErrorMessage); }
        }

        public override string ToString()
        {
            return ErrorMessage;
        }
    }
}
