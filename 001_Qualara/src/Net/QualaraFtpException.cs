namespace Qualara.Net
{
    using Qualara.Exceptions;

    /// <summary>
    /// Exception that can be raised from ftp transport methods
    /// </summary>
    public class QualaraFtpException : QualaraException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public QualaraFtpException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraFtpException"/>.
        /// </summary>
        /// <param name="message">The exception message</param>
        public QualaraFtpException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraFtpException"/>.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public QualaraFtpException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
