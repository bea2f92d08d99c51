namespace Qualara.IO.Compression
{
    /// <summary>
    /// How DNA text is stored: SingleByte (zero) keeps one byte per base, the others go through
    /// the DNA codec, CodecV1 in its first version.
    /// </summary>
    public enum DnaCompressionType
    {
        SingleByte = 0,
        Default = 1,
        CodecV1 = 2
    }
}
