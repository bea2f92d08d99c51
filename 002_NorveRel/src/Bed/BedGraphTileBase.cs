namespace NorveRel.Bed
{
    /// <summary>
    /// base class of GraphTile
    /// </summary>
    public abstract class BedGraphTileBase
    {
        /// <summary>
        /// bin block start
        /// </summary>
        public int Start { get; set; }
        /// <summary>
        /// bin block end
        /// </summary>
        public int End { get; set; }
        /// <summary>
        /// the min value in this bin
        /// </summary>
        public double MinValue { get; set; }
        /// <summary>
        /// the max value in this bin
        /// </summary>
        public double MaxValue { get; set; }
    }
}
