/*
 * Turns each bedGraph call into one request to the API server and returns the matching field of
 * its response. Single-tile loads go through LoadBlocks with a one-element list of tile starts, so
 * track-based and run-based lookups share one request type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Bed;
using Qualara.Db;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Quantitative (bedGraph) track access that sends each call to the API server as its quant
    /// request and returns the typed response's data.
    /// </summary>
    public class WebBedGraphDao : QualaraWebDao, IBedGraphDao
    {
        public CompressedBedGraphTile LoadBlock(NumId trackId, int tileStartNucs)
        {
            // Looks up by track only: the run id is default(NumId) and both names are null; when
            // no tile comes back, FirstOrDefault gives the default value.
            return LoadBlocks(trackId, default(NumId), null, null, new[] { tileStartNucs }).FirstOrDefault();
        }

        public ICollection<CompressedBedGraphTile> LoadBlocks(NumId trackId, NumId quantRunId, string originalFileName,
                                                               string originalMapName, ICollection<int> tileStartNucs)
        {
            // A response without Tiles gives an empty list, so callers never get null here; a null
            // tileStartNucs throws from ToList before any request is sent.
            return Send<LoadQuantBlocksResponse, LoadQuantBlocks>(new LoadQuantBlocks {
                TrackId = trackId,
                QuantRunId = quantRunId,
                OriginalFileName = originalFileName,
                OriginalMapName = originalMapName,
                TileStartNucs = tileStartNucs.ToList()
            }).Tiles ?? new List<CompressedBedGraphTile>();
        }

        public CompressedBedGraphTile LoadBlock(NumId quantRunId, string originalFileName, string originalMapName, int tileStartNucs)
        {
            // The run-based form: the track id is default(NumId), and the run id with the file and
            // map names carry the lookup.
            return LoadBlocks(default(NumId), quantRunId, originalFileName, originalMapName, new[] { tileStartNucs }).FirstOrDefault();
        }

        public byte[] LoadBedGraphIntermediateData(NumId trackId)
        {
            return Send<LoadQuantMiddleDataResponse, LoadQuantMiddleData>(new LoadQuantMiddleData { TrackId = trackId }).MiddleData;
        }

        public NumId GetPairId(NumId quantRunId, NumId trackId, string originalMapName)
        {
            return Send<GetQuantPairIdResponse, GetQuantPairId>(new GetQuantPairId {
                QuantRunId = quantRunId,
                TrackId = trackId,
                OriginalMapName = originalMapName
            }).PairId;
        }

        /// <summary>
        /// Both max-value calls share one response type, and the tuple is returned as the server
        /// sent it.
        /// </summary>
        public Tuple<double, double> GetMaxValueOnMapSet(NumId mapSetId, string trackName)
        {
            return Send<LoadQuantMaxValuesResponse, LoadQuantMaxValuesOnMapSet>(new LoadQuantMaxValuesOnMapSet {
                MapSetId = mapSetId,
                TrackName = trackName
            }).MaxNegativePositiveValues;
        }

        public Tuple<double, double> GetMaxValueOnTrack(NumId trackId)
        {
            return Send<LoadQuantMaxValuesResponse, LoadQuantMaxValues>(new LoadQuantMaxValues { TrackId = trackId }).MaxNegativePositiveValues;
        }
    }
}
