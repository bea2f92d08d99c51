namespace NorveRel.Export
{
    /// <summary>
    /// Backed by byte with implicit values 0 to 4, so reordering members changes the stored
    /// numbers.
    /// </summary>
    public enum ColumnCompressionMethod : byte
    {
        NONE,
        AUTO,
        DNA,
        DELTA,
        /// <summary>
        /// Use for low-to-medium cardinality attributes
        /// </summary>
        DICTIONARY
    }

}
