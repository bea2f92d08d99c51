using EvvoLia;
using Qualara.BrowserExtensibleData.BigBinaryIndexed;
using Qualara.Common;
using Qualara.Common.SearchTree;
using Qualara.DataStore;
using Qualara.Db;

namespace Qualara.BrowserExtensibleData
{
    /// <summary>
    /// Encodings a wiggle track can use; Unknown is the default value. The numbers are the section
    /// types of BigWig files.
    /// </summary>
    public enum WigFormat : byte
    {
        Unknown, BedGraph = 1, FixedStep = 3, VariableStep = 2
    }


    /// <summary>
    /// How much detail a track is drawn with, from hidden to full.
    /// </summary>
    public enum TrackDisplayMode
    {
        Hide, Dense, Pack, Squish, Full
    }
}
