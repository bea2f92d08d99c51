using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Forms.ShowHideTracks
{
    /// <summary>
    /// A node of a map's track tree: a track, or a group of tracks. Nodes point at their parent by
    /// ParentNodeId; top-level nodes have the invalid id there.
    /// </summary>
    public class TrackMapTreeNode
    {
        public enum NodeType
        {
            Track,
            Group
        }

        public NumId NodeId { get; set; } = NumId.INVALID_ID;
        public NumId ParentNodeId { get; set; } = NumId.INVALID_ID;
        public NodeType ItemType { get; set; }
        public TrackType ItemSubType { get; set; }
        public NumId ItemId { get; set; } = NumId.INVALID_ID;
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    public static class TrackMapTreeNodeExtensions
    {
        /// <summary>The names of the track nodes, in order.</summary>
        public static IEnumerable<string> GetTrackNames(this IEnumerable<TrackMapTreeNode> nodes)
        {
            return nodes?.Where(n => n != null && n.ItemType == TrackMapTreeNode.NodeType.Track).Select(n => n.Name)
                   ?? Enumerable.Empty<string>();
        }
    }
}
