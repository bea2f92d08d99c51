namespace NorveRel.SnpModels
{
    public enum SnpPloidFormat
    {
        /// <summary>
        /// Build format from data values
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// All samples are diploid => old BLAST Ref/Alt format
        /// </summary>
        OldDiploidOnly,
        /// <summary>
        /// Some of samples are mutiploid => new format containing all neccesary data for all allowed ploides (0-8)
        /// </summary>
        Multiploid
    }
}
