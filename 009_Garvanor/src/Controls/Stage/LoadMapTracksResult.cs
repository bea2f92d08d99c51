/*
 * Carries the tree nodes of the from and to map tracks together with the track link preference
 * matrix.
 */
using System.Collections.Generic;
using NorveRel.Plate.Link;
using Garvanor.Forms.ShowHideTracks;

namespace Garvanor.Controls.Stage
{
    internal class LoadMapTracksResult
    {
        public IList<TrackMapTreeNode> FromTracks { get; set; }

        public IList<TrackMapTreeNode> ToTracks { get; set; }

        public TrackLinkMatrix LinkPrefsMatrix { get; set; }
    }
}
