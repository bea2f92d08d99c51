/*
 * Base exception type whose constructors each pass their arguments unchanged to the matching
 * Exception constructor, adding no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Qualara.Db
{
    public class CrsDbException : Exception
    {
        public CrsDbException()
        {
        }

        public CrsDbException(string message) : base(message)
        {
        }

        public CrsDbException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        public CrsDbException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
