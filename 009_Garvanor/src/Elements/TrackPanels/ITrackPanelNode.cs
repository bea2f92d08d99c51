using Qualara.Db;
using System.Windows.Forms;

namespace Garvanor.Elements.TrackPanels {
    /// <summary>
    /// One entry of the track panel tree, placed by ParentNodeId and OrderNo.
    /// </summary>
    public interface ITrackPanelNode {
        NumId NodeId { get; set; }
        NumId? ParentNodeId { get; set; }
        int OrderNo { get; set; }
        string DisplayName { get; set; }
        NumId? TrackId { get; set; }
        string TrackName { get; set; }
        string TrackTypeLabel { get; set; }
        string Description { get; set; }
        /// <summary>
        /// CheckState can also be Indeterminate, not only Checked or Unchecked.
        /// </summary>
        CheckState CheckState { get; set; }
        bool IsBlinking { get; set; }
        bool IsHighlighted { get; set; }
        bool IsGroup { get; set; }
        bool? IsShownFirst { get; set; }
    } // public interface ITrackPanelNode
}
