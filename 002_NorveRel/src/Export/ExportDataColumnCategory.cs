namespace NorveRel.Export
{
    public enum ExportDataColumnCategory
    {
        /// <summary>
        /// BASIC starts at 1, so the default value 0 matches no category.
        /// </summary>
        BASIC = 1,
        SEQUENCE,
        ANALYSIS,
        QUALIFIER,
        /// <summary>
        /// List of value 
        /// </summary>
        VALUE_LIST
    }
}
