using NorveRel.Tree;

namespace NorveRel.Synteny {
    /// <summary>
    /// Describes a map with match count in relation to a source track.
    /// </summary>
    public class SyntenyMapItem {
        /// <summary>
        /// The matching map.
        /// </summary>
        public MapGridViewItem MapItem { get; set; }
        /// <summary>
        /// The number of matches.
        /// </summary>
        public int MatchCount { get; set; }
    }
}
