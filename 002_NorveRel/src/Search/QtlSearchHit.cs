namespace NorveRel.Search
{
    /// <summary>
    /// Search Hit for Qtl tables
    /// </summary>
    public class QtlSearchHit : MarkerSearchHit
    {
        /// <summary>
        /// QTL hits inherit marker equality, so duplicates are found by Id and MappingId.
        /// </summary>
        public string TraitName { get; set; }

        public string StudyName { get; set; }

        public string Description { get; set; }
    }
}
