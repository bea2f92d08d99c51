/*
 * A subtype of CrsDbException, so a catch for CrsDbException also catches it. Each constructor
 * forwards its arguments unchanged to the base constructor of the same shape.
 */
using System;
using System.Runtime.Serialization;

namespace Qualara.Db
{
    public class CrsDbNoConnectionException : CrsDbException
    {
        public CrsDbNoConnectionException()
        {
        }

        public CrsDbNoConnectionException(string message) : base(message)
        {
        }

        public CrsDbNoConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public CrsDbNoConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
