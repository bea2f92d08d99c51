using System;

namespace Garvanor.Tiles
{
    /// <summary>
    /// Carries an exception that a background data controller caught, to the form that shows it.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
