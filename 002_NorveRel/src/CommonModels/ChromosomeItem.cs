using Qualara.Db;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// The chromosome that a map stands for: its id and name, its genome DNA, the map, and the
    /// centromere position where one is known.
    /// </summary>
    public class ChromosomeItem
    {
        public NumId ChromosomeId { get; set; }
        public string Name { get; set; }
        public NumId GenomeDnaId { get; set; }
        public NumId MapId { get; set; }
        public double? CentroPos { get; set; }
    }
}
