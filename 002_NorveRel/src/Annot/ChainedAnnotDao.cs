/*
 * Implements IAnnotDao by handing every call to the Execute method of the ChainedDao base class,
 * built over the IAnnotDao instances given to the constructor. Each method wraps a call to the
 * method of the same name on one IAnnotDao in a lambda and returns whatever Execute returns. The
 * lambda passes every argument on unchanged, so how the wrapped daos are picked or combined is
 * decided entirely in the base class.
 */
using System.Collections.Generic;
using System.Data.Common;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using NorveRel.Search;

namespace NorveRel.Annot
{
    // ReSharper disable once InconsistentNaming
    public class ChainedAnnotDao : ChainedDao <IAnnotDao>, IAnnotDao
    {
        /// <summary>
        /// The daos are passed to the base class in the order the caller lists them.
        /// </summary>
        public ChainedAnnotDao(params IAnnotDao[] daos) : base(daos)
        { }

        public AnnotProperties LoadAnnotProperties(LoadAnnotOptions requiredProperties, LoadAnnotOptions optionalProperties, NumId annotId, NumId? mapId = null, NumId? mapSetId = null, bool addGeneName = false, NumId? organismId = null, int? genomeVersion = null, int extra5 = 0, int extra3 = 0)
        {
            // Default values for mapId, mapSetId, addGeneName, organismId, genomeVersion, extra5
            // and extra3 are applied at this level, so the wrapped dao always gets explicit values
            // and its own defaults never take effect. extra5 and extra3 are the values that later
            // show up as UnsplicedSequence.Extra5 and Extra3 in the validator.
            return Execute(d => d.LoadAnnotProperties(requiredProperties, optionalProperties, annotId,  mapId, mapSetId, addGeneName, organismId, genomeVersion, extra5, extra3));
        }

        public IList <AnnotProperties> LoadAnnotBasicInfoList(NumId groupId)
        {
            return Execute(d => d.LoadAnnotBasicInfoList(groupId));
        }

        public IDictionary<NumId, QualifierFormattingModel> GetQualifierDetailsDict(IList <NumId> annotIds)
        {
            return Execute(d => d.GetQualifierDetailsDict(annotIds));
        }

        public IDictionary<NumId, OrfInfo> GetOrfs(NumId mapId, NumId trackId, Interval nucRange)
        {
            return Execute(d => d.GetOrfs(mapId, trackId, nucRange));
        }

        public IList <Ortholog> GetOrthologs(NumId annotId, int maxRank, bool onlyAnnotIds)
        {
            return Execute(d => d.GetOrthologs(annotId, maxRank, onlyAnnotIds));
        }

        public IList <RelatedMarker> GetRelatedMarkers(NumId annotId)
        {
            return Execute(d => d.GetRelatedMarkers(annotId));
        }


        public SplicedSeq GetSplicedSeq(NumId annotId, bool addGeneName)
        {
            return Execute(d => d.GetSplicedSeq(annotId, addGeneName));
        }

        public string FormatAnnotName(NumId annotId)
        {
            return Execute(d => d.FormatAnnotName(annotId));
        }

        public IDictionary<NumId, string> FormatAnnotNames(IList<NumId> annotIds)
        {
            return Execute(d => d.FormatAnnotNames(annotIds));
        }

        public OcdnaInfo GetOcdnaInfo(NumId annotId)
        {
            return Execute(d => d.GetOcdnaInfo(annotId));
        }

        public AnnotLabelDetails GetGeneLabel(NumId annotId)
        {
            return Execute(d => d.GetGeneLabel(annotId));
        }

        public IList<ScaffoldBpMapping> GetMappedBpScaffolds(NumId trackId)
        {
            return Execute(d => d.GetMappedBpScaffolds(trackId));
        }

        public ICollection<SelectedAnnotInfo> GetSelectedAnnots(IEnumerable<NumId> annotIds)
        {
            // annotIds goes on as the same IEnumerable; if it is a lazy sequence, each wrapped
            // call that enumerates it evaluates it again.
            return Execute(d => d.GetSelectedAnnots(annotIds));
        }

        public IDictionary<string, bool> LoadCdnaMethods()
        {
            return Execute(d => d.LoadCdnaMethods());
        }

        public IDictionary<string, NumId> GetAnnotIdsByMapSetAndProteinNames(NumId mapSetId, IList<string> proteinNames)
        {
            return Execute(d=>d.GetAnnotIdsByMapSetAndProteinNames(mapSetId, proteinNames));
        }

        public IDictionary<NumId, string> GetQualifierValuesByAnnotIds(string qualifierName, IEnumerable<NumId> annotIds)
        {
            // As with GetSelectedAnnots, annotIds is passed on without being materialized, so a
            // lazy sequence is evaluated again by each call that reads it.
            return Execute(d=>d.GetQualifierValuesByAnnotIds(qualifierName, annotIds));
        }

        public byte[] LoadAnnotLabelsBlock(NumId genomeDnaId, string method, Interval nucRange, NumId trackId)
        {
            // Returns the byte array exactly as the wrapped call gives it; this class does not
            // parse it.
            return Execute(d => d.LoadAnnotLabelsBlock(genomeDnaId, method, nucRange, trackId));
        }

        public IDictionary<NumId, string> GetLocusNames(NumId trackId, Interval nucRange)
        {
            return Execute(d => d.GetLocusNames(trackId, nucRange));
        }

        public AnnotQualifierValues GetQualifierValuesByTrackId(string qualifierName, NumId trackId, Interval nucRange)
        {
            return Execute(d => d.GetQualifierValuesByTrackId(qualifierName, trackId, nucRange));
        }

        public CompressedOrthologCount LoadCompressedOrthologCount(NumId trackId)
        {
            return Execute(d => d.LoadCompressedOrthologCount(trackId));
        }

        public IDictionary<NumId, int> GetMapTranslationCodeDict(ICollection<NumId> annotIds)
        {
            // The ICollection of ids is passed by reference, so anything the wrapped dao does to
            // it is visible to the caller.
            return Execute(d=> d.GetMapTranslationCodeDict(annotIds));
        }
    }
}
