/*
 * Exception for inconsistent annotation records, which only this assembly can create.
 */
using System;

namespace NorveRel.DataParsers
{
    public class AnnotationException : Exception
    {
        internal AnnotationException(string message) : base(message)
        {
        }
    }
}
