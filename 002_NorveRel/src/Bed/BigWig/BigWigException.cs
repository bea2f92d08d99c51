using System;

namespace NorveRel.Bed.BigWig
{
    /// <summary>
    /// BigWigException is used for parsing errors coming across processing the BigWig (.bw) file format.
    /// </summary>
    public class BigWigException : Exception
    {
        /// <summary>
        /// Creates a new <see cref="BigWigException"/> with the specified error message.
        /// </summary>
        /// <param name="message">Error message.</param>
        public BigWigException(string message)
            : base(message)
        {
        }
    }
}
