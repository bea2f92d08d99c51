/*
 * Client-side IAnnotDao that turns each annotation query into a request object, sends it through
 * the inherited Send, and unwraps the reply. Every method builds one request and makes one Send
 * call, and the class keeps no fields of its own. Most methods replace a null Results with an
 * empty list or dictionary, or with a default-constructed model, so callers can iterate without
 * checks. The name, protein-name, qualifier-value, label-block, locus, ortholog-count and
 * translation-code methods return what the response holds without that substitution. The rest of
 * the file declares the routed request and response contracts, each response carrying a
 * ResponseStatus beside its result member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel;
using NorveRel.Annot;
using NorveRel.CommonModels;
using NorveRel.Search;
using EvtaTo.Rest;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.Annot
{
    /// <summary>
    /// The (partial) Annot API is related to detailed annotation features 
    /// required to display contextual reads which require per-qualifier handling.
    /// </summary>
    public class WebAnnotDao : QualaraWebDao, IAnnotDao
    {
        public AnnotProperties LoadAnnotProperties(LoadAnnotOptions requiredProperties, LoadAnnotOptions optionalProperties,
                                                   NumId annotId, NumId? mapId = null, NumId? mapSetId = null, bool addGeneName = false,
                                                   NumId? organismId = null, int? genomeVersion = null, int extra5 = 0, int extra3 = 0)
        {
            // Copies the option sets, IDs, gene-name flag and the Extra5/Extra3 values into the
            // request; MapId and MapSetId stay null when the caller omits them.
            var request = new FetchAnnotProperties()
            {
                RequiredProperties = requiredProperties,
                OptionalProperties = optionalProperties,
                AnnotId = annotId,
                MapId = mapId,
                MapSetId = mapSetId,
                AddGeneName = addGeneName,
                Extra5 = extra5,
                Extra3 = extra3
            };

            var results = Send<FetchAnnotPropertiesResponse, FetchAnnotProperties>(request).Results;
            // A null Results becomes a fresh AnnotProperties, so the caller always gets an object,
            // possibly with nothing filled in.
            return results ?? new AnnotProperties();
        }

        public IList<AnnotProperties> LoadAnnotBasicInfoList(NumId groupId)
        {
            var request = new FetchAnnotBasicInfoList() { GroupId = groupId };
            var results = Send<FetchAnnotBasicInfoListResponse, FetchAnnotBasicInfoList>(request).Results;
            // An empty list on a null reply lets callers treat it as "no annotations" rather than
            // checking for null.
            return results ?? new List<AnnotProperties>();
        }

        public IDictionary<NumId, NorveRel.Qualifier.QualifierFormattingModel> GetQualifierDetailsDict(IList<NumId> annotIds)
        {
            // The caller's list is assigned to the request as is, with no conversion.
            var request = new FetchAnnotQualifierDetails() { AnnotIds = annotIds };
            var results = Send<FetchAnnotQualifierDetailsResponse, FetchAnnotQualifierDetails>(request).Results;
            return results ?? new Dictionary<NumId, NorveRel.Qualifier.QualifierFormattingModel>();
        }

        public IDictionary<NumId, OrfInfo> GetOrfs(NumId mapId, NumId trackId, Interval nucRange)
        {
            // The interval is flattened into LeftCoord and RightCoord, the fields the request's
            // second route places in the path; MapId is not part of either route.
            var request = new FetchOrfs()
            {
                TrackId = trackId,
                MapId = mapId,
                LeftCoord = nucRange.Left,
                RightCoord = nucRange.Right
            };

            var results = Send<FetchOrfsResponse, FetchOrfs>(request).Results;
            // An empty dictionary stands in for a null reply.
            return results ?? new Dictionary<NumId, OrfInfo>();
        }

        public IList<Ortholog> GetOrthologs(NumId annotId, int maxRank, bool onlyAnnotIds)
        {
            // The onlyAnnotIds argument travels under the request name LoadOnlyAnnotIds; maxRank
            // is passed unchanged.
            var request = new FetchOrthologs()
            {
                AnnotId = annotId,
                MaxRank = maxRank,
                LoadOnlyAnnotIds = onlyAnnotIds
            };
            var results = Send<FetchOrthologsResponse, FetchOrthologs>(request).Results;
            // An empty list stands in for a null reply.
            return results ?? new List<Ortholog>();
        }

        public IList<RelatedMarker> GetRelatedMarkers(NumId annotId)
        {
            var request = new FetchRelatedMarkers() { AnnotId = annotId };
            var results = Send<FetchRelatedMarkersResponse, FetchRelatedMarkers>(request).Results;
            return results ?? new List<RelatedMarker>();
        }

        public SplicedSeq GetSplicedSeq(NumId annotId, bool addGeneName)
        {
            // The gene-name flag passes straight through to the request.
            var request = new FetchSplicedSeq()
            {
                AnnotId = annotId,
                AddGeneName = addGeneName
            };
            var results = Send<FetchSplicedSeqResponse, FetchSplicedSeq>(request).Results;
            // A default SplicedSeq is returned when Results is null.
            return results ?? new SplicedSeq();
        }

        public string FormatAnnotName(NumId annotId)
        {
            // Returns Results as received, with no empty-string substitution.
            var response = Send<FetchAnnotNameResponse, FetchAnnotName>(new FetchAnnotName() { AnnotId = annotId });
            return response.Results;
        }

        public IDictionary<NumId, string> FormatAnnotNames(IList<NumId> annotIds)
        {
            // The dictionary is returned as received; no empty dictionary is substituted.
            var response = Send<FetchAnnotNameListResponse, FetchAnnotNameList>(new FetchAnnotNameList() { AnnotIds = annotIds });
            return response.Results;
        }

        public OcdnaInfo GetOcdnaInfo(NumId annotId)
        {
            var request = new FetchOcdnaInfo() { AnnotId = annotId };
            var results = Send<FetchOcdnaInfoResponse, FetchOcdnaInfo>(request).Results;
            // A default OcdnaInfo is returned when Results is null.
            return results ?? new OcdnaInfo();
        }

        public AnnotLabelDetails GetGeneLabel(NumId annotId)
        {
            var request = new FetchGeneLabel() { AnnotId = annotId };
            var results = Send<FetchGeneLabelResponse, FetchGeneLabel>(request).Results;
            // A default AnnotLabelDetails is returned when Results is null.
            return results ?? new AnnotLabelDetails();
        }

        public IList<ScaffoldBpMapping> GetMappedBpScaffolds(NumId trackId)
        {
            var request = new FetchMappedBpScaffolds { TrackId = trackId };
            var results = Send<FetchMappedBpScaffoldsResponse, FetchMappedBpScaffolds>(request).Results;
            // An empty list stands in for a null reply.
            return results ?? new List<ScaffoldBpMapping>();
        }

        public ICollection<SelectedAnnotInfo> GetSelectedAnnots(IEnumerable<NumId> annotIds)
        {
            // ToList runs the caller's sequence once, here, because the request's AnnotIds is an
            // ICollection rather than an IEnumerable.
            var request = new GetSelectedAnnots() { AnnotIds = annotIds.ToList() };
            var results = Send<GetSelectedAnnotsResponse, GetSelectedAnnots>(request).Results;
            return results ?? new List<SelectedAnnotInfo>();
        }

        public IDictionary<string, bool> LoadCdnaMethods()
        {
            // The request has no members; the reply maps each method name to a boolean flag.
            var request = new LoadCdnaMethods();
            var results = Send<LoadCdnaMethodsResponse, LoadCdnaMethods>(request).Results;
            return results ?? new Dictionary<string, bool>();
        }

        public IDictionary<string, NumId> GetAnnotIdsByMapSetAndProteinNames(NumId mapSetId, IList<string> proteinNames)
        {
            // Results is returned as received; no empty dictionary is substituted.
            var request = new AnnotIdsByMapSetAndProteinNames() { MapSetId = mapSetId, ProteinNames = proteinNames };
            var response = Send<AnnotIdsByMapSetAndProteinNamesResponse, AnnotIdsByMapSetAndProteinNames>(request);
            return response.Results;
        }

        public IDictionary<NumId, string> GetQualifierValuesByAnnotIds(string qualifierName, IEnumerable<NumId> annotIds)
        {
            // The annotation IDs are turned into a list with ToList before they go into the
            // request.
            var request = new FetchQualifierValuesByNameAndAnnotIds()
            {
                QualifierName = qualifierName,
                AnnotIds = annotIds.ToList()
            };
            var response = Send<FetchQualifierValuesByNameAndAnnotIdsResponse, FetchQualifierValuesByNameAndAnnotIds>(request);
            return response.Results;
        }

        public AnnotQualifierValues GetQualifierValuesByTrackId(string qualifierName, NumId trackId, Interval nucRange)
        {
            // The Interval is sent whole here, unlike GetOrfs and GetLocusNames, which split it
            // into coordinates; the request marks NucRange as not required.
            var request = new FetchQualifierValuesByNameAndTrackId()
            {
                QualifierName = qualifierName,
                TrackId = trackId,
                NucRange = nucRange
            };

            var response = Send<FetchQualifierValuesByNameAndTrackIdResponse, FetchQualifierValuesByNameAndTrackId>(request);

            // The compressed bytes are wrapped as received, without being decoded here, and a new
            // AnnotQualifierValues is returned even when CompressedResults is null.
            return new AnnotQualifierValues() {CompressedDictionary = response.CompressedResults};
        }

        public byte[] LoadAnnotLabelsBlock(NumId genomeDnaId, string method, Interval nucRange, NumId trackId)
        {
            // The range is rebuilt as an IntLightInterval from the interval's Left and Right,
            // instead of being sent as an Interval.
            var request = new LoadAnnotLabelsBlock()
            {
                GenomeDnaId = genomeDnaId,
                Method = method,
                NucRange = new IntLightInterval(nucRange.Left, nucRange.Right),
                TrackId = trackId
            };
            var response = Send<LoadAnnotLabelsBlockResponse, LoadAnnotLabelsBlock>(request);
            // The block comes back as raw compressed bytes with no null substitution.
            return response.CompressedBlock;
        }

        public IDictionary<NumId, string> GetLocusNames(NumId trackId, Interval nucRange)
        {
            // As in GetOrfs, the interval is split into LeftCoord and RightCoord.
            var request = new GetLocusNames()
            {
                TrackId = trackId,
                LeftCoord = nucRange.Left,
                RightCoord = nucRange.Right
            };

            var response = Send<GetLocusNamesResponse, GetLocusNames>(request);

            // The dictionary is returned as received, with no empty fallback.
            return response.Results;
        }

        public CompressedOrthologCount LoadCompressedOrthologCount(NumId trackId)
        {
            var request = new LoadCompressedOrthologCount() { TrackId = trackId };
            var response = Send<LoadCompressedOrthologCountResponse, LoadCompressedOrthologCount>(request);

            // Results is returned without a default substitute.
            return response.Results;
        }

        public IDictionary<NumId, int> GetMapTranslationCodeDict(ICollection<NumId> annotIds)
        {
            // The caller's collection is assigned directly to the request.
            var request = new FetchAnnotMapTranslationCode() { AnnotIds = annotIds };

            var response = Send<FetchAnnotMapTranslationCodeResponse, FetchAnnotMapTranslationCode>(request);

            return response.Results;
        }
    }

    #region Annot qualifier values by track and qualifier

    /// <summary>
    /// QualifierName and TrackId are required while NucRange is optional;
    /// GetQualifierValuesByTrackId always sets all three.
    /// </summary>
    [Api("Retrieves the qualifier values with the given qualifier name and a track id")]
    [Route("/annot/track_qual_values")]
    [DataContract]
    public class FetchQualifierValuesByNameAndTrackId
    {
        [DataMember(Order = 1, IsRequired = true)]
        public string QualifierName { get; set; }
        [DataMember(Order = 2, IsRequired = true)]
        public NumId TrackId { get; set; }
        [DataMember(Order = 3, IsRequired = false)]
        public Interval NucRange { get; set; }
    }

    [DataContract]
    public class FetchQualifierValuesByNameAndTrackIdResponse
    {
        [DataMember(Order = 1)] 
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// The results arrive as a compressed byte array rather than as a dictionary.
        /// </summary>
        [DataMember(Order = 2)] 
        public byte[] CompressedResults { get; set; }
    }

    #endregion

    #region Annot locus names by annot range

    /// <summary>
    /// The route has no path placeholders, so TrackId and both coordinates travel outside the path.
    /// </summary>
    [Api("Gets the locus name for all annots from the given range")]
    [Route("/annot/locus_names")]
    [DataContract]
    public class GetLocusNames
    {
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }
        [DataMember(Order = 2)]
        public int LeftCoord { get; set; }
        [DataMember(Order = 3)] 
        public int RightCoord { get; set; }
    }

    [DataContract]
    public class GetLocusNamesResponse
    {
        [DataMember(Order = 1)] 
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)] 
        public IDictionary<NumId, string> Results { get; set; }
    }

    #endregion

    #region Orthologs

    /// <summary>
    /// The response carries its counts in a CompressedOrthologCount rather than as a list.
    /// </summary>
    [Api("Gets ortholog data for annotation track, number of ortholog per each annotation in compressed form")]
    [Route("/annot/orthologs")]
    [DataContract]
    public class LoadCompressedOrthologCount
    {
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; } 
    }

    [DataContract]
    public class LoadCompressedOrthologCountResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)] 
        public CompressedOrthologCount Results { get; set; }
    }
    #endregion

    #region Fetch Map Translation Code

    /// <summary>
    /// Two routes: the plain one carries AnnotIds outside the path, while the second places the
    /// collection in the path.
    /// </summary>
    [Api("Loads map translation code by map id")]
    [Route("/maptranslationcodes")]
    [Route("/maptranslationcodes/{AnnotIds}")]
    [DataContract]
    public class FetchAnnotMapTranslationCode
    {
        [DataMember(Order = 1)]
        public ICollection<NumId> AnnotIds { get; set; }
    }

    [DataContract]
    public class FetchAnnotMapTranslationCodeResponse : IApiResponse
    {
        [DataMember(Order = 1)] 
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)] 
        public IDictionary<NumId, int> Results { get; set; }
    }

    #endregion

    #region Fetch Mapped BP Scaffolds

    /// <summary>
    /// TrackId is bound from the path; the response holds a status and the mapped scaffolds.
    /// </summary>
    [Api("Returns scaffolds mapped to sequence")]
    [Route("/annot/mappedBpScaffolds/{TrackId}")]
    [DataContract]
    public class FetchMappedBpScaffolds
    {
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }
    }

    [DataContract]
    public class FetchMappedBpScaffoldsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<ScaffoldBpMapping> Results { get; set; }
    }

    #endregion

    #region Orfs

    /// <summary>
    /// The second route uses the coordinate fields that GetOrfs fills from an interval; MapId
    /// appears in neither route.
    /// </summary>
    [Api("Returns orfs for requested annot ids.")]
    [Route("/annot/orfs")]
    [Route("/annot/orfs/{TrackId}/{LeftCoord}/{RightCoord}")]
    [DataContract]
    public class FetchOrfs
    {
        [DataMember(Order = 1)]
        public NumId MapId { get; set; }
        [DataMember(Order = 2)]
        public NumId TrackId { get; set; }
        [DataMember(Order = 3)]
        public int LeftCoord { get; set; }
        [DataMember(Order = 4)]
        public int RightCoord { get; set; }
    }

    [DataContract]
    public class FetchOrfsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public IDictionary<NumId, OrfInfo> Results { get; set; }
    }
    #endregion Orlfs

    #region Selected Annot Info

    /// <summary>
    /// AnnotIds is an ICollection, which is why GetSelectedAnnots calls ToList on its enumerable
    /// input.
    /// </summary>
    [Api("Loads a small amount of information for the given annotations by ID, in bulk")]
    [Route("/annot/selected")]
    [DataContract]
    public class GetSelectedAnnots
    {
        [DataMember(Order = 1)]
        public ICollection<NumId> AnnotIds { get; set; }
    }

    [DataContract]
    public class GetSelectedAnnotsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public ICollection<SelectedAnnotInfo> Results { get; set; } 
    }

    #endregion

    #region Cdna Methods

    /// <summary>
    /// The request has no members; the response maps each method name to a boolean flag.
    /// </summary>
    [Api("Loads all annotation methods, along with a flag determining whether the method refers to CDNA annotations")]
    [Route("/annot/methods")]
    [DataContract]
    public class LoadCdnaMethods
    {
    }

    [DataContract]
    public class LoadCdnaMethodsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IDictionary<string, bool> Results { get; set; }
    }

    #endregion

    #region MISC Unused

    #region FetchSplicedSeq
    /// <summary>
    /// Used by GetSplicedSeq, which passes AddGeneName through unchanged.
    /// </summary>
    [Api("Retrieves the spliced sequence bases for the given annot ID")]
    [Route("/annot/spliced")]
    [DataContract]
    [UsedImplicitly]
    public class FetchSplicedSeq
    {
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
        [DataMember(Order = 2)]
        public bool AddGeneName { get; set; }
    }

    [DataContract]
    [UsedImplicitly]
    public class FetchSplicedSeqResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public SplicedSeq Results { get; set; }
    }
    #endregion

    #region FetchRelatedMarkers

    /// <summary>
    /// The second route binds AnnotId from the path; the reply is a list of RelatedMarker.
    /// </summary>
    [Api("Returns related markers for given annot ID")]
    [Route("/annot/relatedmarkers")]
    [Route("/annot/relatedmarkers/{AnnotId}")]
    [DataContract]
    [UsedImplicitly]
    public class FetchRelatedMarkers
    {
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
    }

    [DataContract]
    [UsedImplicitly]
    public class FetchRelatedMarkersResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public IList<RelatedMarker> Results { get; set; }
    }
    #endregion

    #region FetchGeneLocus

    /// <summary>
    /// AnnotId is taken from the path; GetGeneLabel supplies it and falls back to an empty
    /// AnnotLabelDetails.
    /// </summary>
    [Api("Returns gene label for providred annot ID")]
    [Route("/annot/gene/{AnnotId}")]
    [DataContract]
    [UsedImplicitly]
    public class FetchGeneLabel
    {
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
    }

    [DataContract]
    [UsedImplicitly]
    public class FetchGeneLabelResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public AnnotLabelDetails Results { get; set; }
    }

    #endregion

    #region FetchAnnotNameList

    /// <summary>
    /// Marked Obsolete together with its response; FormatAnnotNames builds this request and returns
    /// its dictionary unchanged.
    /// </summary>
    [Api("Returns formatted , blank separated names for requested annot ids.")]
    [Route("/annots/names")]
    [DataContract]
    [UsedImplicitly]
    [Obsolete("This is only used by other obsolete methods")]
    public class FetchAnnotNameList
    {
        [DataMember(Order = 1)]
        public IList<NumId> AnnotIds { get; set; }
    }

    [DataContract]
    [UsedImplicitly]
    [Obsolete("This is only used by other obsolete methods")]
    public class FetchAnnotNameListResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IDictionary<NumId, string> Results { get; set; }
    }

    #endregion

    #region FetchAnnotName

    /// <summary>
    /// Marked Obsolete together with its response; FormatAnnotName builds it and returns the string
    /// result unchanged.
    /// </summary>
    [Api("Returns formatted name for requested annot id.")]
    [Route("/annot/name")]
    [Route("/annot/name/{AnnotId}")]
    [DataContract]
    [UsedImplicitly]
    [Obsolete("This is only used by other obsolete methods")]
    public class FetchAnnotName
    {
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
    }

    [DataContract]
    [UsedImplicitly]
    [Obsolete("This is only used by other obsolete methods")]
    public class FetchAnnotNameResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public string Results { get; set; }
    }

    #endregion

    #region FetchAnnotQualifierDetails

    /// <summary>
    /// Results are keyed by annotation ID, each holding a QualifierFormattingModel;
    /// GetQualifierDetailsDict substitutes an empty dictionary when Results is null.
    /// </summary>
    [Api("Retrieves the qualifier details for the given annotation IDs. Currently, the qualifier details " +
        "include the name,value,boolean value, and html format for each annotation id.")]
    [Route("/annots/qualifiers/details")]
    [DataContract]
    [UsedImplicitly]
    [Obsolete("Used only by obsolete methods")]
    public class FetchAnnotQualifierDetails
    {
        [DataMember(Order = 1)]
        public IList<NumId> AnnotIds { get; set; }
    }

    [DataContract]
    [UsedImplicitly]
    [Obsolete("Used only by obsolete methods")]
    public class FetchAnnotQualifierDetailsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public IDictionary<NumId, NorveRel.Qualifier.QualifierFormattingModel> Results { get; set; }
    }

    #endregion

    #region FetchAnnotBasicInfoList

    /// <summary>
    /// GroupId is bound from the path; LoadAnnotBasicInfoList supplies it and expects a list of
    /// AnnotProperties back.
    /// </summary>
    [Api("Loads basic information on all annot properties for the provided map set")]
    [Route("/annot/all/basicinfo/{GroupId}")]
    [DataContract]
    public class FetchAnnotBasicInfoList
    {
        [DataMember(Order = 1)]
        public NumId GroupId { get; set; }
    }

    [DataContract]
    public class FetchAnnotBasicInfoListResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<AnnotProperties> Results { get; set; }
    }
    #endregion

    #region FetchAnnotProperties

    /// <summary>
    /// The two routes bind the IDs from the path in different orders; neither route carries the
    /// option sets, AddGeneName, Extra5 or Extra3.
    /// </summary>
    [Api("Loads detail for annot with given id, also accepting a significant number of options.")]
    [Route("/annot/{AnnotId}/properties/{MapId}")]
    [Route("/annot/properties/{MapId}/{MapSetId}/{AnnotId}")]
    [DataContract]
    public class FetchAnnotProperties
    {
        [DataMember(Order = 1)]
        public LoadAnnotOptions RequiredProperties { get; set; }
        [DataMember(Order = 2)]
        public LoadAnnotOptions OptionalProperties { get; set; }
        [DataMember(Order = 3)]
        public NumId AnnotId { get; set; }
        /// <summary>
        /// Nullable, so the request can be sent without a map; LoadAnnotProperties leaves it null
        /// when no map is given.
        /// </summary>
        [DataMember(Order = 4)]
        public NumId? MapId { get; set; }
        [DataMember(Order = 5)]
        public NumId? MapSetId { get; set; }
        [DataMember(Order = 6)]
        public bool AddGeneName { get; set; }
        [DataMember(Order = 7)]
        public int Extra5 { get; set; }

        [DataMember(Order = 8)] 
        public int Extra3 { get; set; }
    }

    [DataContract]
    public class FetchAnnotPropertiesResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public AnnotProperties Results { get; set; }
    }

    #endregion

    #region Fetch Ocdna Info
    /// <summary>
    /// Returns information about parent and aligned ocdna methods for given annot id.<br/>
    /// Contains Method, parent annot Id and parent's exons.
    /// </summary>
    [Api("Returns the other cDNA method and the exons that correspond to this one's .")]
    [Route("/annot/ocdna")]
    [Route("/annot/ocdna/{AnnotId}")]
    [DataContract]
    public class FetchOcdnaInfo
    {
        /// <summary>
        /// Bound from the {AnnotId} segment when the second route is used.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
    }

    [DataContract]
    public class FetchOcdnaInfoResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)]
        public OcdnaInfo Results { get; set; }
    }
    #endregion

    #endregion
}
