namespace Qualara.Exceptions
{
    using System;

    /// <summary>
    /// Represents a QUALARA application specific exception
    /// </summary>
    public class QualaraException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraException"/> class.
        /// </summary>
        public QualaraException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public QualaraException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public QualaraException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualaraException"/> class.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public QualaraException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
