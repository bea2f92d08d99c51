/*
 * Declares the request and response contracts of the export web service; each request carries a
 * route and an API description, and DataMember order numbers fix the field order for
 * serialization. Rows are fetched in three steps: BeginRetrieveRows returns a StreamId,
 * GetRowsStreamChunk loads the stream piece by piece by index, and CancelRetrieveRows ends the
 * run. CountRows, RetrieveDynamicColumns and ResolveIds are single calls, and ResolveIds carries a
 * serializer version so that both sides agree on the response format.
 */
using System.Collections.Generic;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using ServiceStack;
using EvtaTo.Rest;
using System.Runtime.Serialization;
using NorveRel.Export;

namespace EvtaTo.ExportEngine.Web
{
    #region Marker

    [Api("Counts the rows that would be returned for the given export request.")]
    [Route("/exportnew/rowexporter/countrows")]
    [DataContract]
    public class CountRows
    {
        /// <summary>
        /// The Order values determine how fields are laid out when serialized, so renumbering or
        /// reusing one can change the wire format that both sides rely on.
        /// </summary>
        [DataMember(Order = 1)]
        public TrackType TrackType { get; set; }
        [DataMember(Order = 2)]
        public ExportRequestWebWrapper ExportRequest { get; set; }
    }

    #endregion Marker

    #region Marker


    [Api("Retrieves rows for export based on the track type and export request.")]
    [Route("/exportnew/rowexporter/retrieverows")]
    [DataContract]
    public class RetrieveRows
    {
        [DataMember(Order = 1)]
        public TrackType TrackType { get; set; }
        [DataMember(Order = 2)]
        public ExportRequestWebWrapper ExportRequest { get; set; }
    }

    [Api("Begins retrieving the rows for this request in the background; returns the StreamId that should be used to load pieces of the stream.")]
    [Route("/export/rows/stream")]
    [DataContract]
    public class BeginRetrieveRows
    {
        [DataMember(Order = 1)]
        public TrackType TrackType { get; set; }
        [DataMember(Order = 2)]
        public ExportRequestWebWrapper ExportRequest { get; set; }
    }

    [DataContract]
    public class BeginRetrieveRowsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Identifies the server-side run; the same value must be sent with every chunk request and
        /// with the cancel request.
        /// </summary>
        [DataMember(Order = 2)]
        public NumId StreamId { get; set; }
    }

    [Api("Loads a chunk of the file that is being created by BeginRetrieveRows")]
    [Route("/export/rows/stream/chunk")]
    [DataContract]
    public class GetRowsStreamChunk
    {
        [DataMember(Order = 1)]
        public NumId StreamId { get; set; }
        /// <summary>
        /// The client fills this with the block index its BlockInputStream is reading.
        /// </summary>
        [DataMember(Order = 2)]
        public int ChunkIndex { get; set; }
    }

    [DataContract]
    public class GetRowsStreamChunkResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Chunk payload; IsCompressed tells the reader whether it has to decompress the bytes
        /// before use.
        /// </summary>
        [DataMember(Order = 2)]
        public byte[] Bytes { get; set; }

        [DataMember(Order = 3)]
        public bool IsCompressed { get; set; }

        /// <summary>If no more chunks, zero; otherwise, the last chunk index.</summary>
        [DataMember(Order = 4)]
        public int? MaxChunkIndex { get; set; }
    }

    [Api("Cancels an export run that has been started by BeginRetrieveRows")]
    [Route("/export/rows/stream/cancel")]
    [DataContract]
    public class CancelRetrieveRows
    {
        [DataMember(Order = 1)]
        public NumId StreamId { get; set; }
    }

    [DataContract]
    public class CancelRetrieveRowsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public bool Success { get; set; }
    }

    #endregion Marker

    #region Marker

    [Api("For each name, looks up all objects (markers, QTLs, etc.) that have that name, and returns the results. Ignores any names that were not found.")]
    [Route("/exportnew/rowexporter/resolveids")]
    [DataContract]
    public class ResolveIds
    {
        [DataMember(Order = 1)]
        public TrackType TrackType { get; set; }
        /// <summary>
        /// The client sends at most MAX_WEB_ID_LIST names in one request, splitting longer lists.
        /// </summary>
        [DataMember(Order = 2)]
        public ICollection<string> Names { get; set; }
        /// <summary>
        /// Selects the name-value serializer format of the streamed response; the client builds its
        /// decoder from the same number.
        /// </summary>
        [DataMember(Order = 3)]
        public int NamevalueSerializerVersion { get; set; }

        /// <summary>
        /// Public static and not readonly, so reassigning it changes the version of every
        /// ResolveIds constructed afterwards.
        /// </summary>
        public static int DEFAULT_NAME_VALUE_SERIALIZER_VERSION = 1;

        /// <summary>
        /// Callers that never set a version therefore send the default one.
        /// </summary>
        public ResolveIds()
        {
            NamevalueSerializerVersion = DEFAULT_NAME_VALUE_SERIALIZER_VERSION;
        }
    }

    #endregion Marker

    #region Marker

    [Api("Returns the list of dynamic columns based on the given track type and export request.")]
    [Route("/exportnew/rowexporter/retrievedynamiccolumns")]
    [DataContract]
    public class RetrieveDynamicColumns
    {
        [DataMember(Order = 1)]
        public TrackType TrackType { get; set; }
        [DataMember(Order = 2)]
        public ExportRequestWebWrapper ExportRequest { get; set; }
    }
    [DataContract]
    public class RetrieveDynamicColumnsResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The client adds these columns to one set across all sub-requests.
        /// </summary>
        [DataMember(Order = 2)]
        public ICollection<ExportDataColumnWrapper> Result { get; set; }
    }

    #endregion Marker
}
