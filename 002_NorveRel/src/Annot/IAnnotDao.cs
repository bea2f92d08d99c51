using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using NorveRel.Search;
using JetBrains.Annotations;

namespace NorveRel.Annot {
    /// <summary>
    /// Methods that take a list of annotation ids return dictionaries keyed by NumId rather than
    /// lists in input order.
    /// </summary>
    public interface IAnnotDao : IDao {
        /// <summary>
        /// Only annotId will assign into AnnotProperties, all other fields will be null. Giving too much, or incorrect LoadAnnotOptions, will throw exception 
        /// MapId and MapSetId are required for Protein or UnsplicedSequenceDna options
        /// addGeneName is required for Protein or UnsplicedSequenceDna or UnsplicedSequence options
        /// organismId and genomeVersion are required for UnsplicedSequence or UnsplicedSequenceDna options
        /// extra5 and extra3 are used to extend length of (5' and 3') the requested sequence to the left and to the right
        /// </summary>
        AnnotProperties LoadAnnotProperties(LoadAnnotOptions requiredProperties, LoadAnnotOptions optionalProperties, NumId annotId, NumId? mapId = null, NumId? mapSetId = null, bool addGeneName = false, NumId? organismId = null, int? genomeVersion = null, int extra5 = 0, int extra3 = 0);

        /// <summary>
        /// Loads basic info about GENBANK_ANNOT and optionally relationship to genes
        /// </summary>
        IList<AnnotProperties> LoadAnnotBasicInfoList(NumId groupId);

        IDictionary<NumId, QualifierFormattingModel> GetQualifierDetailsDict(IList<NumId> annotIds);

        IDictionary<NumId, OrfInfo> GetOrfs(NumId mapId, NumId trackId, Interval nucRange);

        IList<Ortholog> GetOrthologs(NumId annotId, int maxRank = 10, bool onlyAnnotIds = false);

        IList<RelatedMarker> GetRelatedMarkers(NumId annotId);

        SplicedSeq GetSplicedSeq(NumId annotId, bool addGeneName);

        string FormatAnnotName(NumId annotId);

        IDictionary<NumId, string> FormatAnnotNames(IList<NumId> annotIds);

        OcdnaInfo GetOcdnaInfo(NumId annotId);

        /// <summary>
        /// Returns short SeqDescription and Name if it exists, or ORGANISM.common_name
        /// </summary>
        AnnotLabelDetails GetGeneLabel(NumId annotId);

        IList<ScaffoldBpMapping> GetMappedBpScaffolds(NumId trackId);

        ICollection<SelectedAnnotInfo> GetSelectedAnnots(IEnumerable<NumId> annotIds);

        IDictionary<string, bool> LoadCdnaMethods();

        IDictionary<string, NumId> GetAnnotIdsByMapSetAndProteinNames(NumId mapSetId, IList<string> proteinName);

        IDictionary<NumId, string> GetQualifierValuesByAnnotIds(string qualifierName, IEnumerable<NumId> annotIds);

        /// <summary>
        /// nucRange is CanBeNull here, unlike in GetOrfs, GetLocusNames and LoadAnnotLabelsBlock,
        /// so implementations must accept a null range.
        /// </summary>
        AnnotQualifierValues GetQualifierValuesByTrackId(string qualifierName, NumId trackId, [CanBeNull] Interval nucRange);

        byte[] LoadAnnotLabelsBlock(NumId genomeDnaId, string method, Interval nucRange, NumId trackId);

        IDictionary<NumId, string> GetLocusNames(NumId trackId, Interval nucRange);

        CompressedOrthologCount LoadCompressedOrthologCount(NumId trackId);

        IDictionary<NumId, int> GetMapTranslationCodeDict(ICollection<NumId> annotIds);
    }
    [Flags]
    public enum LoadAnnotOptions : short {
        None = 0,

        AnnotDetails = 1,

        QualifierDetails = 2,

        Orthologs = 4,

        RelatedMarkers = 8,

        ExpressionData = 16,

        GeneName = 32,

        SplicedSeq = 64,

        OcdnaInfo = 128,

        MultiMapOrthologs = 256,

        Exons = 512,

        UnsplicedSequence = 1024,

        OverlappingGenes = 2048,

        Protein = 4096,

        UnsplicedSequenceDna = 8192,

        AnnotTrackNames = 16384,

        /// <summary>
        /// All is 255, which covers only the eight low bits, AnnotDetails through OcdnaInfo.
        /// MultiMapOrthologs and every later flag must be ORed in explicitly.
        /// </summary>
        All = 255,
    }
}
