/*
 * Subtype of MultiRecordFileException that passes a message and wrapped cause to its base.
 */
using System;

namespace NorveRel.Files
{
    public class MultiRecordFileIOException : MultiRecordFileException
    {
        public MultiRecordFileIOException(string message, Exception innerException) : base(message, innerException) { }
    }
}
