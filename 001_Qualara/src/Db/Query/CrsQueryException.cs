/*
 * Defines a query exception whose constructors only forward to the matching Exception constructors
 * and add no state of their own.
 */
using System;
using System.Runtime.Serialization;

namespace Qualara.Db.Query
{
    public class CrsQueryException : Exception
    {
        public CrsQueryException() : base()
        {
        }

        public CrsQueryException(string message) : base(message)
        {
        }

        public CrsQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        public CrsQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
