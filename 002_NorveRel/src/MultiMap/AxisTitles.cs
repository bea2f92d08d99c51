namespace NorveRel.MultiMap
{
    /// <summary>
    /// The titles of the X and Y axes of a synteny matrix; null for no title.
    /// </summary>
    public struct AxisTitles
    {
        public readonly string XAxisTitle;
        public readonly string YAxisTitle;

        public AxisTitles(string xAxisTitle, string yAxisTitle)
        {
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
        }
    }
}
