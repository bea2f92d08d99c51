/*
 * Request and response contracts for fetching compressed bed graph tiles of a quant track, one for
 * each requested start nucleotide. A track is named either directly by TrackId or indirectly by
 * QuantRunId together with a map or file name. The ApiMember descriptions state that TrackId wins
 * when both are given.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Bed;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Request mapping and response mapping classes for web LoadQuantBlocks service.
    /// </summary>
    [Route("/quant/tiles")]
    [Route("/quant/tiles/{TrackId}/{TileStartNucs}")]
    [DataContract]
    [Api("Loads a single compressed block for a QUANT_TRACK track.")]
    public class LoadQuantBlocks
    {
        [DataMember(Order = 1, IsRequired = false)]
        [ApiMember(IsRequired = false, Description = "If present, QuantRunId/OriginalMapName are ignored")]
        public NumId TrackId { get; set; }

        /// <summary>
        /// TileStartNucs is the only required member, and the second route binds it from the path.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public IList<int> TileStartNucs { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        [ApiMember(IsRequired = false, Description = "If present, OriginalMapName should be present as well")]
        public NumId QuantRunId { get; set; }

        /// <summary>
        /// Data member orders skip from 3 to 5 here. Existing numbers should stay unchanged because
        /// they set the serialized layout.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        [ApiMember(IsRequired = false, Description = "If present, QuantRunId should be present as well")]
        public string OriginalFileName { get; set; }

        [DataMember(Order = 6, IsRequired = false)]
        [ApiMember(IsRequired = false, Description = "If present, QuantRunId should be present as well")]
        public string OriginalMapName { get; set; }
    }

    [DataContract]
    public class LoadQuantBlocksResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Tiles use CompressedBedGraphTile, whose protobuf field layout is set up in
        /// BedGraphTileProto.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<CompressedBedGraphTile> Tiles { get; set; }
    }
}
