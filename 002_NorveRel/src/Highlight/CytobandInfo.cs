using Qualara.Db;

namespace NorveRel.Highlight
{
    /// <summary>
    /// Highlight entry for a cytoband, which is kept as a marker; its identity is MarkerId only.
    /// </summary>
    public class CytobandInfo : MarkerInfo
    {
        public CytobandInfo()
        {
        }

        public CytobandInfo(NumId markerId) : base(markerId)
        {
        }
    }
}
