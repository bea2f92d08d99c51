namespace Qualara.Exceptions
{
    using System;

    /// <summary>
    /// Represents the exception that is thrown when there is an error 
    /// on the compressed stream.
    /// </summary>
    public class QualaraCompressionFormatException : QualaraException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraCompressionFormatException"/> class.
        /// </summary>
        public QualaraCompressionFormatException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraCompressionFormatException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public QualaraCompressionFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraCompressionFormatException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public QualaraCompressionFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
