namespace Qualara.IO.Compression
{
    /// <summary>
    /// How DNA text is stored: SingleByte (zero) keeps one byte per base, the others go through
    /// the DNA codec, CodecV1 in its first version. Gzip6Compression, as the compression a
    /// sequence cache chunk is written with, stands for the type that the cache is configured to
    /// save with.
    /// </summary>
    public enum DnaCompressionType
    {
        SingleByte = 0,
        Default = 1,
        CodecV1 = 2,
        Gzip6Compression = 3
    }
}
