namespace Qualara.IO.Block {
    /// <summary>
    /// How the body of a block is compressed; written in block headers as a 16-bit number.
    /// </summary>
    public enum CompressionFormat : short {
        None = 0,
        GZip = 1,
        LZ4 = 2,
        LZ4_HC = 3
    }
}
