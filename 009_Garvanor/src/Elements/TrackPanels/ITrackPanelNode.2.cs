using System.Windows.Forms;
using Qualara.Db;

namespace Garvanor.Elements.TrackPanels
{
    public interface ITrackPanelNode
    {
        NumId NodeId { get; }
        /// <summary>
        /// Nullable, so a node can have no parent; otherwise this is the parent's NodeId.
        /// </summary>
        NumId? ParentNodeId { get; }

        /// <summary>
        /// Order of sibling nodes. The less the node is, the lower it will be in the panel.
        /// In searches nodes with the lower OrderNo will be selected.
        /// </summary>
        int OrderNo { get; set; }

        string DisplayName { get; }

        /// <summary>
        /// Nullable, so a node need not stand for a track.
        /// </summary>
        NumId? TrackId { get; }
        string TrackName { get; }

        string TrackTypeLabel { get; }

        string Description { get; }

        /// <summary>
        /// CheckState instead of bool, so Indeterminate is available as a third state.
        /// </summary>
        CheckState CheckState { get; set; }
        bool IsBlinking { get; set; }
        bool IsHighlighted { get; set; }

        bool IsGroup { get; }
        /// <summary>
        /// Tracks and groups with the corresponding EntityUiInfo.ShowTracksFirst flag.
        /// </summary>
        bool? IsShownFirst { get; }
    }

}
