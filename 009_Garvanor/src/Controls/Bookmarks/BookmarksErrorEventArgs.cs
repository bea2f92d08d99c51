using System;
using JetBrains.Annotations;

namespace Garvanor.Controls.Bookmarks
{
    /// <summary>
    /// Use this arguments to notify suscribers about the bookmark feature error.
    /// </summary>
    public class BookmarksErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Source action argument. Can be a <see cref="PlateKey"/> instance, a <see cref="long"/> instance or something else.
        /// This only helps differentiate one case from another.
        /// </summary>
        public readonly object Argument;

        /// <summary>
        /// Transaction error.
        /// </summary>
        public readonly Exception Error;

        /// <summary>
        /// Public message. Can be custom.
        /// </summary>
        public readonly string Message;


        /// <summary>
        /// Message falls back to the exception's text when none is given, so error must not be null
        /// unless a custom message is passed.
        /// </summary>
        public BookmarksErrorEventArgs(object argument, Exception error, string message = null)
        {
            Argument = argument;
            Error = error;
            // A non-null custom message takes precedence; an empty string is kept as is rather
            // than replaced.
            Message = message ?? error.Message;
        }
    }
}
