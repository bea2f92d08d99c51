/*
 * Signals that a stack has no items. It offers the usual exception constructors, and the
 * parameterless one supplies the default message "Stack is empty".
 */
using System;
using System.Runtime.Serialization;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// Thrown when the stack has no items
    /// </summary>
    public class QualaraStackEmptyException : Exception
    {
        public QualaraStackEmptyException(SerializationInfo info, StreamingContext context) : base(info, context){}

        public QualaraStackEmptyException(string message, Exception innerException) : base(message, innerException){}

        public QualaraStackEmptyException(string message) : base(message){}

        public QualaraStackEmptyException() : base("Stack is empty"){}

    }
}
