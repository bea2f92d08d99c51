namespace NorveRel.Annot
{
    /// <summary>
    /// Contains table types for annotation group database.
    /// This table is a fixed name table.
    /// </summary>
    public enum AnnotGroupTable
    {
        /// <summary>
        /// Table names used for annotation group storage.
        /// </summary>
        TABLE_GDNA_ANNOT_GROUP,
        TABLE_GDNA_ANNOT_GROUP_NAME
    }
}
