namespace NorveRel.Genome
{
    /// <summary>
    /// Represents an arm on a chromosome.
    /// </summary>
    public enum ChromosomeArm
    {
        /// <summary>
        /// Represents the short arm of a chromosome.
        /// </summary>
        // Note: This corresponds to the value stored in Genome.Bin.SourceChromName for
        // this arm.  Be careful when changing this.
        P, 
        
        /// <summary>
        /// Represents the long arm of a chromosome.
        /// </summary>
        Q, 
        
        /// <summary>
        /// Represents an unknown arm type.
        /// </summary>
        Unknown
    }
}
