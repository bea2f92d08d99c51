using System.Collections.Generic;

namespace NorveRel
{
    /// <summary>
    /// The reads of an experiment aligned to a map, with the map's bounds.
    /// </summary>
    public class Coverage
    {
        private readonly List<ReadAlignment> reads = new List<ReadAlignment>();

        public int MapId { get; }
        public int MapStartCoord { get; set; }
        public int MapEndCoord { get; set; }
        public int ReadCount => reads.Count;

        public Coverage(int mapId)
        {
            MapId = mapId;
        }

        public void Add(ReadAlignment read)
        {
            reads.Add(read);
        }
    }

    /// <summary>
    /// One read aligned to a map: where it starts on the map, its aligned range and strand.
    /// </summary>
    public class ReadAlignment
    {
        public int MapStartPos { get; set; }
        public int AlignStartPos { get; set; }
        public int AlignEndPos { get; set; }
        public bool IsComplemented { get; set; }
    }
}
