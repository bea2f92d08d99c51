namespace EvtaTo.NCBI
{
    using Qualara.Exceptions;
    using System;

    /// <summary>
    /// An <see cref="Exception"/> thrown when something goes wrong while trying to retrieve data
    /// from NCBI servers.
    /// </summary>
    public class NcbiWebException : QualaraException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NcbiWebException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public NcbiWebException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NcbiWebException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The exception that caused this exception.</param>
        public NcbiWebException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
