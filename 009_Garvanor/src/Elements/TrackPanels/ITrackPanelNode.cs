using Qualara.Db;
using System.Windows.Forms;

namespace Garvanor.Elements.TrackPanels {
    /// <summary>
    /// One entry of the track panel tree, placed by ParentNodeId and OrderNo.
    /// </summary>
    public interface ITrackPanelNode {
        NumId NodeId { get; set; }
        /// <summary>
        /// Nullable, so a node can have no parent; otherwise this is the parent's NodeId.
        /// </summary>
        NumId? ParentNodeId { get; set; }
        /// <summary>
        /// Order of sibling nodes. The less the node is, the lower it will be in the panel.
        /// In searches nodes with the lower OrderNo will be selected.
        /// </summary>
        int OrderNo { get; set; }
        string DisplayName { get; set; }
        /// <summary>
        /// Nullable, so a node need not stand for a track.
        /// </summary>
        NumId? TrackId { get; set; }
        string TrackName { get; set; }
        string TrackTypeLabel { get; set; }
        string Description { get; set; }
        /// <summary>
        /// CheckState can also be Indeterminate, not only Checked or Unchecked.
        /// CheckState instead of bool, so Indeterminate is available as a third state.
        /// </summary>
        CheckState CheckState { get; set; }
        bool IsBlinking { get; set; }
        bool IsHighlighted { get; set; }
        bool IsGroup { get; set; }
        /// <summary>
        /// Tracks and groups with the corresponding EntityUiInfo.ShowTracksFirst flag.
        /// </summary>
        bool? IsShownFirst { get; set; }
    } // public interface ITrackPanelNode
}
