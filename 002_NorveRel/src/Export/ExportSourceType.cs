namespace NorveRel.Export
{
    /// <summary>
    /// An enumeration of valid CMap export source types.  These values are used
    /// by the Export Wizard to determine which wizard page to display first when
    /// the user launches the Export Wizard.
    /// </summary>
    public enum ExportSourceType
    {
        /// <summary>
        /// A single map set is selected as the source of the export data.
        /// </summary>
        MAP_SET,

        /// <summary>
        /// A single track is selected as the source of the export data. 
        /// </summary>
        SINGLE_TRACK,

        /// <summary>
        /// A list of IDs are selected as the source of the export data.
        /// </summary>
        ID_LIST,

        /// <summary>
        /// A list of Blast HSPs are selected as the source of the export data.
        /// </summary>
        BLAST_HSPS,
        /// <summary>
        /// A single map is selected as the source of the export data.
        /// </summary>
        MAP
    }
}
