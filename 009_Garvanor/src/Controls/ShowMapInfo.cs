#region

using System.Collections.Generic;
using System.Drawing;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using Garvanor.Tracks;

#endregion

namespace Garvanor.Controls
{
    /// <summary>
    /// Describes one request to show a map. The constructor sets defaults so that a request holding
    /// only the map item zooms the view and highlights the tree node.
    /// </summary>
    public class ShowMapInfo
    {
        /// <summary>
        /// Negative values act as position markers and not real indexes; the two must stay
        /// distinct.
        /// </summary>
        public const int AFTER_MAIN_TRACK = -1;
        public const int RIGHTMOST = -1000;

        /// <summary>
        /// Specifies what to show.
        /// Must be a map item (GeneralizedMapSet, HaploMap, HaploLgMap).
        /// For map set, the Map property must be null.
        /// If LinkageGroupID is not null, show a specific LG. If null, show all LGs in the map set.
        /// If Map is not null, show the specified LG in the map set.
        /// </summary>
        public IMapItem MapItem { get; set; }

        public MapType? MapType { get; set; }

        public IList<IItemHighlight> SelectedItems { get; internal set; }

        /// <summary>
        /// If not null, set the autohide filter to only show tracks where: if MapMemberId in this list, hide it
        /// </summary>
        public IList<NumId> QtlsToShow { get; internal set; }

        /// <summary>
        /// The BLAST result to display. If null, no BLAST search will be done.
        /// </summary>
        public BlastResult BlastResult { get; internal set; }

        /// <summary>
        /// Used purely to display in the title bar. If null, no title bar will be changed
        /// </summary>
        public IntervalD ZoomRegion { get; internal set; }

        public IntervalD SelectRegion { get; internal set; }

        public PointF LandingPix { get; internal set; }

        public IList<NumId> TracksToUnhide { get; internal set; }

        public IntervalD SeqRange { get; set; }

        public IList<TrackModel> ExtraTracks { get; internal set; }

        public bool ZoomNeeded { get; set; }

        public PerformanceTracker PerformanceTracker { get; protected internal set; }

        public bool HighlightMapNode { get; set; }

        /// <summary>
        /// If this value is null, the extents should be the entire map. Otherwise, it should be the extents to show when the map
        /// is first showed.
        /// </summary>
        public IntervalD MapExtents { get; set; }

        public bool SuppressAutoArrange { get; set; }

        public bool ForceShowSynteny { get; set; }

        public ShowMapInfo(IMapItem mapItem)
        {
            ZoomNeeded = true;
            ExtraTracks = new List<TrackModel>();
            SelectedItems = new List<IItemHighlight>();
            // Null means no QTL filter is applied. This is different from an empty list.
            QtlsToShow = null;
            HighlightMapNode = true;
            MapItem = mapItem;
            // The extents start as null, so the whole map is shown unless extents are set.
            MapExtents = null;
        }
    }
}
