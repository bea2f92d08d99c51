/*
 * Holds the dense marker data for one nucleotide range and answers range queries over its markers.
 * The data is cloned from a prototype at construction, or taken on Load from the track model's
 * in-memory markers or its DAO, and it is left decompressed once loaded. GetMarkersInRange walks
 * the marker list forward or backward from a binary-search start and stops at the first marker
 * beyond the range.
 */
#region

using System.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.CommonModels;
using JetBrains.Annotations;

#endregion

namespace Garvanor.Tiles.Marker
{
    public class MarkerTrackTile : TrackTile
    {
        private DenseBpMarkerTile tileData;

        public MarkerTrackTile([NotNull] Interval nucRange, [CanBeNull] TrackTile prototype, TileStatus status)
            : base(nucRange, prototype, status)
        {
            var mProto = prototype as MarkerTrackTile;

            if (mProto != null)
            {
                // The prototype's data is cloned rather than referenced, so compressing it here
                // works on this tile's own copy; a DISCARDED tile gets no data.
                if (status != TileStatus.DISCARDED && mProto.tileData != null)
                    tileData = (DenseBpMarkerTile) mProto.tileData.Clone();

                if (status == TileStatus.COMPRESSED && tileData != null)
                    tileData.Compress(true);
            }
        }

        public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
        {
            if (tileData == null)
            {
                var prov = (MarkerTileProvider) (object) provider;
                if (prov.TrackModel.LightMarkers != null)
                {
                    var sublist = new List<LightMarkerIntervalModel>();
                    // Relies on LightMarkers being sorted by Left, because the scan stops at the
                    // first marker that starts past the range. A marker is kept if it overlaps the
                    // range: for range 100–200, markers 50–120 and 150–300 are kept, and the loop
                    // ends at a marker starting at 250.
                    foreach (LightMarkerIntervalModel m in prov.TrackModel.LightMarkers)
                    {
                        if (m.Left > NucRange.Right)
                            break;
                        if (m.Right >= NucRange.Left)
                            sublist.Add(m);
                    }

                    tileData = new DenseBpMarkerTile
                               {
                                   StartPos = NucRange.Left, EndPos = NucRange.End, Markers = sublist
                               };
                }
                else
                {
                    tileData =
                        prov.TrackModel.MarkerDao.LoadDenseBpMarkerTile(prov.TrackId, NucRange);
                }
            }

            // A missing DAO result becomes an empty tile that spans the range, so later marker
            // queries find data.
            if (tileData == null)
                tileData = new DenseBpMarkerTile {StartPos = NucRange.Left, EndPos = NucRange.End};

            // A tile cloned as COMPRESSED keeps its data and is decompressed here instead of
            // refetched.
            if (tileData.IsCompressed)
                tileData.Decompress(false);


            Status = TileStatus.READY;
        }

        public IEnumerable<LightMarkerIntervalModel> GetMarkersInRange(Interval nucRange, bool reverse)
        {
            IList<LightMarkerIntervalModel> markers = tileData.Markers;
            if (markers != null)
            {
                if (!reverse)
                {
                    // Starting one index before the search result, floored at 0, lets the walk
                    // include the marker just ahead of that position. Markers are then yielded
                    // until one starts past nucRange.Right.
                    int start = markers.Count > 0
                                    ? (markers.BinarySearch(nucRange.Left, iv => iv.Left) - 1)
                                    : -1;
                    if (start < 0)
                        start = 0;
                    int until = nucRange.Right;
                    for (int i = start; i < markers.Count; i++)
                    {
                        LightMarkerIntervalModel m = markers[i];
                        if (m.Left > until) yield break;
                        yield return m;
                    }
                }
                else
                {
                    // The backward walk mirrors the forward one on Right. With an empty list,
                    // start becomes 0 and then clamps to -1, so nothing is yielded.
                    int start = (markers.Count > 0
                                     ? (markers.BinarySearch(nucRange.Right, iv => iv.Right))
                                     : -1) + 1;
                    if (start >= markers.Count)
                        start = markers.Count - 1;
                    int until = nucRange.Left;
                    for (int i = start; i >= 0; i--)
                    {
                        LightMarkerIntervalModel m = markers[i];

                        if (m.Right < until) yield break;
                        yield return m;
                    }
                }
            }
        }

        public IEnumerable<LightMarkerIntervalModel> GetMarkers()
        {
            return tileData.Markers;
        }
    }
}
