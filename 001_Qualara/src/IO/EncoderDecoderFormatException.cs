using System.IO;

namespace Qualara.IO
{
    /// <summary>
    /// A stream that EncoderDecoderLight cannot read: no known header, or an instance that its
    /// validator rejects.
    /// </summary>
    public class EncoderDecoderFormatException : IOException
    {
        public EncoderDecoderFormatException(string message) : base(message) { }
    }

    /// <summary>
    /// A stream whose header names a version that no reader is registered for.
    /// </summary>
    public class EncoderDecoderWrongVersionException : EncoderDecoderFormatException
    {
        public int Version { get; }

        public EncoderDecoderWrongVersionException(int version, string message) : base(message)
        {
            Version = version;
        }
    }
}
