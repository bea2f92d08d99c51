namespace NorveRel.Genome
{
    /// <summary>
    /// Classifies common chromosome types.
    /// </summary>
    public enum ChromosomeType
    {
        /// <summary>
        /// Represents an autosome.
        /// </summary>
        Autosome, 
        
        /// <summary>
        /// Represents a sex chromosome.
        /// </summary>
        Sex,
        
        /// <summary>
        /// Represents a mitochondrial chromosome.
        /// </summary>
        Mitochondrial, 
        
        /// <summary>
        /// Represents an unknown chromosome type.
        /// </summary>
        Unknown
    }
}
