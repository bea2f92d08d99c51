/*
 * Defines the exceptions raised for the multi-record file, all derived from
 * MultiRecordFileException, so callers can catch that one base type; the subclasses cover edits in
 * read-only mode, malformed encoding and an unknown version byte.
 */
using System;
using Qualara.Exceptions;

namespace NorveRel.Files
{
    public class MultiRecordFileException : QualaraException
    {
        public MultiRecordFileException(string message) : base(message) { }
        public MultiRecordFileException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MultiRecordFileAccessDeniedException : MultiRecordFileException
    {
        public MultiRecordFileAccessDeniedException(string message) : base(message) { }
    }

    public class MultiRecordFileEncodingException : MultiRecordFileException
    {
        public MultiRecordFileEncodingException(string message) : base(message) { }
    }

    /// <summary>
    /// Raised when the version byte is anything other than zero, with that value in the message.
    /// </summary>
    public class MultiRecordFileEncodingWrongVersionException : MultiRecordFileEncodingException
    {
        private const string MESSAGE_FORMAT = "file encoding: version '{0}' is not recognized";

        public MultiRecordFileEncodingWrongVersionException(byte version)
            : base($"file encoding: version '{version}' is not recognized") { }
    }
}
