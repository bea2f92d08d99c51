/*
 * Holds one track panel node's data in plain settable properties. Equality and hashing depend only
 * on TrackName, so two nodes with the same track name but different ids count as equal, including
 * in hashed collections.
 */
using System;
using System.Windows.Forms;
using Qualara.Db;

namespace Garvanor.Elements.TrackPanels {
    public class TrackPanelNodeInfo : ITrackPanelNode, IEquatable<TrackPanelNodeInfo> {
        public NumId NodeId { get; set; }
        public NumId? ParentNodeId { get; set; }
        public int OrderNo { get; set; }
        public string DisplayName { get; set; }
        public NumId? TrackId { get; set; }
        public string TrackName { get; set; }
        public string TrackTypeLabel { get; set; }
        public string Description { get; set; }
        public CheckState CheckState { get; set; }
        public bool IsBlinking { get; set; }
        public bool IsHighlighted { get; set; }
        public bool IsGroup { get; set; }
        public bool? IsShownFirst { get; set; }

        public bool Equals(TrackPanelNodeInfo other) {
            // A null TrackName on this node makes it unequal to any other instance, even one whose
            // TrackName is also null.
            if (other == null || TrackName == null)  { return false; }
            // String.Equals compares ordinally here, which matches the ordinal hash below.
            return TrackName.Equals(other.TrackName);
        }

        public override bool Equals(object obj) {
            if (obj == null) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // The types must match exactly, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType()) { return false; }
            return Equals((TrackPanelNodeInfo)obj);
        }

        public override int GetHashCode() {
            return TrackName == null ? 0 : StringComparer.Ordinal.GetHashCode(TrackName);
        }

        public override string ToString() {
            // A null ParentNodeId prints as empty text, so the output begins "[ID:/" followed by
            // the node id.
            return $"[ID:{ParentNodeId}/{NodeId} Name: \"{DisplayName}\" Track: \"{TrackName}\" Chk={CheckState} ISF={IsShownFirst}]";
        }
    } // public class TrackPanelNodeInfo
}
