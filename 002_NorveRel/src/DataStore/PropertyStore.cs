/*
 * Caches annotation, qualifier, ortholog, organism configuration, map, version and BLAST data in
 * front of a set of DAOs and other stores. Most public methods look in the inherited DataStore
 * first, call a DAO or store only for what is missing, and write loaded values back, often indexed
 * by map or map set. The main path is LoadAnnotProperties. It widens the requested option flags to
 * their dependencies and lets GetCachedAnnotProperties fill and clear, through ref masks, what the
 * cache holds. It then sends the rest to LoadAnnotPropertiesFromDao, which runs the DAO call,
 * loads orthologs on parallel tasks, derives unspliced, spliced and protein sequences locally and
 * caches the parts. Flanked unspliced sequences and flanked overlaps are returned but never
 * cached, and spliced and protein sequences are always rebuilt rather than stored. Assigning
 * DiskBackedCache hooks a data-version refresh into that cache's initialization.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using EvvoLia;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.Annot;
using NorveRel.Blast;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Expression;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Orth;
using NorveRel.Plate;
using NorveRel.Qtl;
using NorveRel.Qualifier;
using NorveRel.QtlModels;
using NorveRel.Search;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Tracks;
using NorveRel.Tree;
using NorveRel;
using NorveRel.Version;
using JetBrains.Annotations;
using log4net;

namespace NorveRel.DataStore
{
    /// <summary>
    /// Builds on CacheBackedStore, whose DataStore, LoadIfNeeded, LoadAndIndexByMapIfNeeded and
    /// Index helpers it uses throughout. DataStore entries are looked up by key together with the
    /// value type, so one annotation id holds separate entries for details, qualifier models,
    /// names, exons, unspliced sequences, overlaps, OCDNA info and track names.
    /// </summary>
    public class PropertyStore : CacheBackedStore
    {
        /// <summary>
        /// Backing field for DiskBackedCache; it is assigned only through that setter, so every
        /// newly assigned cache gets the init handler registered.
        /// </summary>
        private DiskBackedCache _diskBackedCache; 

        #region properties for injection

        /// <summary>
        /// Collaborators are assigned from outside through these setters. Most methods dereference
        /// them without a null check, so each must be set before the methods that use it run.
        /// RequestManager and MultiMapDao are read with the null-conditional operator and may stay
        /// unset.
        /// </summary>
        [UsedImplicitly]
        public IAnnotDao AnnotDao { get; set; }
        
        [UsedImplicitly]
        public IMapDao MapDao { get; set; }
        
        [UsedImplicitly]
        public IPlateDao PlateDao { get; set; }
        
        [UsedImplicitly]
        public IBlastRunTrackDaoInternal BlastRunTrackDao { get; set; }
        
        [UsedImplicitly]
        public TreeStore TreeStore { get; set; }
        
        [UsedImplicitly]
        public PlateStore PlateStore { get; set; }
        
        [UsedImplicitly]
        public SequenceStore SequenceStore { get; set; }
        
        [UsedImplicitly]
        public ITrackDao TrackDao { get; set; }
        
        [UsedImplicitly]
        public IQtlDao QtlDao { get; set; }
        
        [UsedImplicitly]
        public IVersionDao VersionDao { get; set; }
        
        [UsedImplicitly]
        public ISessionLogger Logger { get; set; }
        
        [UsedImplicitly]
        public IQualifierDao QualifierDao { get; set; }
        
        [UsedImplicitly]
        public MultiMapStore MultiMapStore { get; set; }
        
        [UsedImplicitly]
        public IMultiMapDao MultiMapDao { get; set; }
        
        [UsedImplicitly]
        public IRequestManager RequestManager { get; set; }

        /// <summary>
        /// Assigning a different cache instance registers an init handler on it that calls
        /// GetLatestDataVersion(true). That call's indexing callback either disables the disk cache
        /// or hands it per-category modification ticks, so categories can be matched against the
        /// current data version.
        /// </summary>
        [UsedImplicitly]
        public DiskBackedCache DiskBackedCache
        {
            get { return _diskBackedCache; }
            set
            {
                // Re-assigning the instance already held skips registering the handler a second
                // time.
                if (_diskBackedCache != value)
                {
                    _diskBackedCache = value;
                    // The handler ignores its argument and only triggers the data version load
                    // with disk cache updating turned on.
                    _diskBackedCache.SetInitHandler(c => { GetLatestDataVersion(true); });
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Loads QTL details for a mapping id once and files them through IndexByMap under the map
        /// id carried by the details themselves, not under a map the caller supplies.
        /// </summary>
        public QtlDetails GetQtlDetails(NumId mappingId)
        {
            return LoadIfNeeded(mappingId, 
                                mId => QtlDao.GetQtlDetails(mId),
                                (mId, details) => {
                                                    IndexByMap(details.MapId, mId, details);
                                                });
        }

	    /// <summary>
	    /// Reads track type descriptions from cache only, from the dictionary stored under the
	    /// boolean key true that GetTrackTypeDescriptions fills. Returns null when that dictionary
	    /// was never loaded or has no entry for the type, and never calls TrackDao.
	    /// </summary>
	    public string GetCachedTrackTypeDescription(TrackType trackType)
	    {
		    string description = null;
		    IDictionary<TrackType, string> dict;
		    if (DataStore.TryGetValue(true, out dict))
		    {
			    dict.TryGetValue(trackType, out description);
		    }

		    return description;
	    }

		/// <summary>
		/// Returns the cached dictionary when present; otherwise loads all descriptions from
		/// TrackDao once and stores them under the key true, the slot GetCachedTrackTypeDescription
		/// reads.
		/// </summary>
		public IDictionary<TrackType, string> GetTrackTypeDescriptions()
		{
			IDictionary<TrackType, string> dict;
			if (DataStore.TryGetValue(true, out dict))
			{
				return dict;
			}

			dict = TrackDao.GetTrackTypeDescriptions();
			DataStore.Set(true, dict);
			return dict;
		}

        public struct QtlDictionaryKey
        {
            public NumId MappingId { get; set; }
            public NumId QtlId { get; set; }
        }
        
        /// <summary>
        /// Returns selection info for the ids, taking cached entries first and loading the rest in
        /// one AnnotDao batch; loaded entries are indexed under their own MapId. The result lists
        /// cached entries in input order, then loaded ones in DAO order, e.g. ids 5, 7, 5 with only
        /// 7 cached give info 7 followed by a single info 5.
        /// </summary>
        public ICollection<SelectedAnnotInfo> GetSelectedAnnots(IEnumerable<NumId> annotIds)
        {
            List<SelectedAnnotInfo> result = new List<SelectedAnnotInfo>();
            // The HashSet collapses repeated missing ids so each is requested once, while a
            // repeated cached id is added once per occurrence.
            var idsToLoad = new HashSet<NumId>();
            foreach (NumId id in annotIds)
            {
                SelectedAnnotInfo  info;
                if (DataStore.TryGetValue(id, out info))
                {
                    result.Add(info);
                }
                else
                {
                    idsToLoad.Add(id);
                }
            }

            // When every id was cached the DAO is not called at all.
            if (idsToLoad.Count > 0)
            {
                ICollection<SelectedAnnotInfo> loadedAnnots = AnnotDao.GetSelectedAnnots(idsToLoad);
                foreach (SelectedAnnotInfo loadedAnnot in loadedAnnots)
                {
                    result.Add(loadedAnnot);
                    IndexByMap(loadedAnnot.MapId, loadedAnnot.AnnotId, loadedAnnot);
                }
            }

            return result;
        }

        /// <summary>
        /// Cache key for a formatted annotation name; its key string is the literal prefix gn
        /// followed by the annotation id.
        /// </summary>
        public struct FormattedNameKey: IItemKey
        {
            public readonly NumId AnnotId;

            public FormattedNameKey(NumId annotId)
            {
                AnnotId = annotId;
            }

            public string ToKeyString()
            {
                return "gn" + AnnotId;
            }
        }

        /// <summary>
        /// Returns the requested annotation properties, serving what it can from cache and loading
        /// the rest. Flags are first widened to what each derived property needs; then
        /// GetCachedAnnotProperties clears each flag it satisfied, and only a remaining required
        /// flag causes a DAO round, while leftover optional flags alone never do. extra5 and extra3
        /// are flank lengths added around the unspliced sequence.
        /// </summary>
        public AnnotProperties LoadAnnotProperties(LoadAnnotOptions requiredProperties, 
                                                   LoadAnnotOptions optionalProperties, 
                                                   NumId annotId,
                                                   NumId? mapId, 
                                                   NumId? mapSetId, 
                                                   bool addGeneName = false, int extra5 = 0, int extra3 = 0)
        {
            // Either signal turns on both, e.g. GeneName required with addGeneName false ends with
            // addGeneName true and the flag kept.
            addGeneName = addGeneName || (requiredProperties & LoadAnnotOptions.GeneName) != LoadAnnotOptions.None;
            if (addGeneName)
            {
                requiredProperties |= LoadAnnotOptions.GeneName;
            }

            // Protein is translated from the spliced sequence, so the spliced sequence is asked
            // for as optional here; LoadAnnotPropertiesFromDao makes it required once a load
            // happens.
            if ((requiredProperties & LoadAnnotOptions.Protein) != 0)
            {
                optionalProperties |= LoadAnnotOptions.SplicedSeq;
            }

            // Splicing locally needs the unspliced DNA, the exons and the annotation details
            // (translation code and CDS), so these become optional extras for both the cache pass
            // and the DAO.
            if ((requiredProperties & LoadAnnotOptions.SplicedSeq) != 0)
            {
                optionalProperties |= LoadAnnotOptions.UnsplicedSequence |
                                       LoadAnnotOptions.Exons |
                                       LoadAnnotOptions.AnnotDetails;
            }

            // Building the unspliced sequence needs the exon span plus the genomic DNA id and
            // positions held in annotation details.
            if ((requiredProperties & LoadAnnotOptions.UnsplicedSequence) != 0)
            {
                optionalProperties |= LoadAnnotOptions.Exons |
                                      LoadAnnotOptions.AnnotDetails;
            }
            // Qualifier links at the end are looked up with the map set, organism and genome
            // version from AnnotDetails, so requested qualifier details bring annotation details
            // along with the same strength, required or optional.
            if ((requiredProperties & LoadAnnotOptions.QualifierDetails) != 0)
            {
                requiredProperties |= LoadAnnotOptions.AnnotDetails;
            }
            if ((optionalProperties & LoadAnnotOptions.QualifierDetails) != 0)
            {
                optionalProperties |= LoadAnnotOptions.AnnotDetails;
            }
            // The OCDNA reference sequence is cut from the genomic DNA that AnnotDetails names, so
            // OCDNA makes the details required.
            if ((requiredProperties & LoadAnnotOptions.OcdnaInfo) != 0)
            {
                requiredProperties |= LoadAnnotOptions.AnnotDetails;
            }

            // Both masks go by ref; on return they hold only what the cache could not supply, and
            // the returned object holds what it could.
            AnnotProperties setProperties = GetCachedAnnotProperties(ref requiredProperties, ref optionalProperties, annotId, mapId, addGeneName, extra5, extra3);

            // E.g. asking only for GeneName when a name is cached leaves requiredProperties at
            // zero and the DAO is skipped entirely.
            if (requiredProperties != 0)
            {
                // get what needs to be computed
                setProperties = LoadAnnotPropertiesFromDao(setProperties, 
                                                           requiredProperties, 
                                                           optionalProperties, 
                                                           annotId,
                                                           mapId, mapSetId, addGeneName, extra5, extra3);
            }

            // Links are looked up on every call, whether the qualifiers came from cache or from
            // the DAO, through GetQualifiersLinks with the map set, organism and genome version of
            // AnnotDetails.
            if(setProperties.AnnotQualifiers != null)
            {
				OrganismConfigKey key = new OrganismConfigKey(setProperties.AnnotDetails.MapSetId, 
																setProperties.AnnotDetails.OrganismId, 
																setProperties.AnnotDetails.GenomeVersion);
                setProperties.AnnotQualifiers.QualifierLinks = GetQualifiersLinks(key);
            }
            return  setProperties;
        }

        /// <summary>
        /// Tries to load missing properties from DAO. Returns merged results
        /// After called, at the property store will have loaded any missing properties
        /// AnnotProperties then passed in and returned
        /// </summary>
        private AnnotProperties LoadAnnotPropertiesFromDao(AnnotProperties annotProperties,
                                                              LoadAnnotOptions requiredProperties,
                                                              LoadAnnotOptions optionalProperties,
                                                              NumId annotId,
                                                              NumId? mapId, 
                                                              NumId? mapSetId, 
                                                              bool addGeneName = false, 
                                                              int extra5 = 0, 
                                                              int extra3 = 0)
        {
            // get any missing parameters
            if (!mapSetId.HasValue && mapId.HasValue && mapId.Value.IsValid)
            {
                // When only a valid map id is known, a cached map entry supplies both the map and
                // the map set ids for the DAO; without a cached entry mapSetId stays null.
                MapGridViewItem mapItem;
                if (DataStore.TryGetValue(mapId.Value, out mapItem))
                {
                    mapId = mapItem.MapId;
                    mapSetId = mapItem.MapSetId;
                }
            }

            // try to get organism id and genome version
            NumId? organismId = null;
            // Organism and genome version are forwarded to the DAO only when the cache pass
            // already returned details with a valid organism id; otherwise both stay null.
            int? genomeVersion = null;
            if (annotProperties.AnnotDetails != null)
            {
                if (annotProperties.AnnotDetails.OrganismId.IsValid)
                {
                    organismId = annotProperties.AnnotDetails.OrganismId;
                    genomeVersion = annotProperties.AnnotDetails.GenomeVersion;
                }
            }

            // load from DAO
            AnnotProperties setProperties;
            // All loads of this call share one request scope; a null RequestManager makes the
            // using statement dispose nothing, which C# allows.
            using (RequestManager?.BeginRequest())
            {
                // Orthologs load on a separate long-running task in parallel with the main DAO
                // call, with DenyChildAttach keeping tasks started inside it detached; the result
                // is joined near the end of this scope.
                Task<IList<Ortholog>> orthologTask = null;
                if((requiredProperties & LoadAnnotOptions.Orthologs) != LoadAnnotOptions.None)
                {
                    orthologTask = new Task<IList<Ortholog>>(a => GetAnnotOrthologs((NumId)a), annotId, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach);
                    orthologTask.Start();
                }

                Task<IList<VarietyLineOrtholog>> multiMapOrthologTask = null;
                if ((requiredProperties & LoadAnnotOptions.MultiMapOrthologs) != LoadAnnotOptions.None)
                {
                    // When MultiMapDao is missing or reports unavailable, no task starts and
                    // MultiMapOrthologs stays absent from the result.
                    if(MultiMapDao?.IsAvailable ?? false)
                    {
                        multiMapOrthologTask = new Task<IList<VarietyLineOrtholog>>(a => LoadVarietyLineOrthologs((NumId)a, true), annotId, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach);
                        multiMapOrthologTask.Start();
                    }
                }

                // Second widening, now as required: Protein needs SplicedSeq, SplicedSeq needs
                // UnsplicedSequence, and that needs AnnotDetails and Exons, but these two only
                // when the cache pass did not supply them. E.g. Protein alone with nothing cached
                // ends as Protein, SplicedSeq, UnsplicedSequence, AnnotDetails and Exons.
                if ((requiredProperties & LoadAnnotOptions.Protein) != 0)
                {
                    requiredProperties |= LoadAnnotOptions.SplicedSeq;
                }
                
                if ((requiredProperties & LoadAnnotOptions.SplicedSeq) != 0)
                {
                    requiredProperties |= LoadAnnotOptions.UnsplicedSequence;
                    if (annotProperties.AnnotDetails == null)
                    {
                        requiredProperties |= LoadAnnotOptions.AnnotDetails;
                    }
                }

                if ((requiredProperties & LoadAnnotOptions.UnsplicedSequence) != 0)
                {
                    if (annotProperties.Exons == null)
                    {
                        requiredProperties |= LoadAnnotOptions.Exons;
                    }
                }

                // A null answer from the DAO becomes an empty object so the merge code below can
                // read its members without checks.
                setProperties = AnnotDao.LoadAnnotProperties(requiredProperties, 
                                                optionalProperties, 
                                                annotId, 
                                                mapId, mapSetId, 
                                                addGeneName,
                                                organismId,
                                                genomeVersion,
                                                extra5, extra3) ?? 
                       new AnnotProperties();

                // remove spliced and unspliced sequences, from the load, if they exist, 
                // we need to reconcile all of them together when we have all attributes
                // only reconcile for unspliced, if spliced is in properties it will take care of it.
                
                if (setProperties.UnsplicedSequence?.UnsplicedDna != null)
                {
                    // Sequences the DAO already returned are not rebuilt locally; clearing their
                    // flags makes the derivation blocks below skip them.
                    requiredProperties &= ~LoadAnnotOptions.UnsplicedSequence;
                }

                if (setProperties.SplicedSeq != null)
                {
                    requiredProperties &= ~LoadAnnotOptions.SplicedSeq;
                }

                if (setProperties.Protein != null)
                {
                    requiredProperties &= ~LoadAnnotOptions.Protein;
                }

                // merge the results, favoring any 
                var exons = setProperties.Exons ?? annotProperties.Exons;

                var annotDetails = setProperties.AnnotDetails ?? annotProperties.AnnotDetails;

                var geneName = annotProperties?.GeneName ?? setProperties?.GeneName;

                // With OCDNA requested and a SAM record present, the genomic DNA is fetched over
                // the record's span and kept as the reference sequence; a fetch that reports an
                // exception leaves ReferenceSeq unset instead of failing the load.
                if ((requiredProperties & LoadAnnotOptions.OcdnaInfo) != LoadAnnotOptions.None &&
                    setProperties.OcdnaInfo != null && setProperties.OcdnaInfo.SamRecord != null )
                {
                    if (annotDetails == null)
                    {
                        // The genomic DNA id comes from AnnotDetails, so a load without details
                        // cannot continue.
                        throw new ArgumentException("AnnotDetails");
                    }

                    var gDnaId = annotDetails.gDnaId;

                    var gDnaFragment = SequenceStore.GetSequenceFragment(gDnaId, 
                        setProperties.OcdnaInfo.SamRecord.GetSequenceSpan());
                        
                    if (gDnaFragment.Exception == null)
                    {
                        setProperties.OcdnaInfo.ReferenceSeq = gDnaFragment.Sequence;
                    }
                }

                // Starts from the loaded or the cached unspliced details; the block below replaces
                // them when a full sequence has to be built.
                var unsplicedSeqDetails = setProperties.UnsplicedSequence ?? annotProperties.UnsplicedSequence;

                // workout the unspliced sequence if we don't have a complete unspliced sequence
                // only load if a full unspliced sequence is needed, not that if 
                // a partial request is made unspliced sequence is null unless a dna sequence already exists
                // because spliced at this point
                if ((requiredProperties & LoadAnnotOptions.UnsplicedSequence) != 0)
                {
                    if (SequenceStore == null)
                    {
                        throw new ArgumentNullException("SequenceStore");
                    }

                    if (annotDetails == null)
                    {
                        throw new ArgumentException("AnnotDetails");
                    }

                    if (exons == null)
                    {
                        throw new ArgumentException("Exons");
                    }

                    var gDnaId = annotDetails.gDnaId;

                    // The gene span runs from the first exon's Start to the last exon's End,
                    // falling back to the annotation's StartPos and EndPos when the exon list is
                    // empty; Start greater than End is treated below as the reverse strand.
                    var refSequenceSpan = exons != null && exons.Count > 0
                        ? new Interval(exons[0].Start, exons[exons.Count - 1].End)
                        : annotDetails != null
                            ? new Interval(annotDetails.StartPos, annotDetails.EndPos)
                            : null;

                    // align exons to genome dna;

                    if (refSequenceSpan != null)
                    {
                        // Extend genomic sequence span if it is too small for upstream/downstream translation offsets
                        var gdnaLength = SequenceStore.GetGenomeDnaLength(gDnaId).Length;
                        // CalculateSeqSpan clamps extra5 and extra3 through ref to the bases the
                        // genomic DNA can supply; the clamped values go into the result and drive
                        // the flank trimming and the cache decisions below.
                        var span = CalculateSeqSpan(refSequenceSpan, gdnaLength, ref extra5, ref extra3);
                        var gDnaFragment = SequenceStore.GetSequenceFragment(gDnaId, span);
                        Interval unsplicedCds = null;
                        // CDS coordinates become offsets from the gene span start, counted
                        // downward on the reverse strand. E.g. forward span 1000..2000 with CDS
                        // 1100..1900 gives 100..900, and reverse span 2000..1000 with CDS
                        // 1900..1100 gives 100..900 too. The offsets exclude the flanks, which the
                        // trimming before splicing also removes.
                        if (annotDetails != null && annotDetails.CdsStart != null)
                        {
                            if (annotDetails.CdsEnd != null)
                            {
                                unsplicedCds = new Interval(
                                    refSequenceSpan.Start > refSequenceSpan.End ?  (refSequenceSpan.Start - annotDetails.CdsStart).Value :
                                        annotDetails.CdsStart.Value - refSequenceSpan.Start,
                                    refSequenceSpan.Start > refSequenceSpan.End ? (refSequenceSpan.Start - annotDetails.CdsEnd).Value :
                                        annotDetails.CdsEnd.Value - refSequenceSpan.Start);
                            }
                        }

                        unsplicedSeqDetails = new UnsplicedSeqDetails
                                                {
                                                    Extra3 = extra3,
                                                    Extra5 = extra5,
                                                    UnsplicedCds = unsplicedCds
                                                };

                        // A failed fetch is recorded as message and filtered stack trace rather
                        // than thrown; such details carry no DNA and are not cached further down.
                        if (gDnaFragment.Exception != null)
                        {
                            unsplicedSeqDetails.ExceptionMessage = gDnaFragment.Exception.FullMessage();
                            unsplicedSeqDetails.ExceptionStackTrace =
                                gDnaFragment.Exception.FullStackTrace().FilterStackTrace();
                        }
                        else
                        {
                            var sequenceString = gDnaFragment.Sequence;
                            if (sequenceString != null)
                            {
                                // GeneCoords.CapitalizeExons receives the exons and the fetched
                                // span to mark the exon positions in the fetched text before it is
                                // wrapped as Dna named after the annotation.
                                sequenceString = GeneCoords.CapitalizeExons(sequenceString, exons, 0, span);
                                
                                unsplicedSeqDetails.UnsplicedDna =
                                    new Dna(setProperties.GetName(), sequenceString);
                            }
                        }

                        // Stored even after a failed fetch, so callers see the error fields in the
                        // result.
                        setProperties.UnsplicedSequence = unsplicedSeqDetails;
                    }
                }

                // Splicing uses whatever unspliced DNA is at hand, built above, loaded by the DAO
                // or taken from cache, and runs only while SplicedSeq is still required.
                if ((requiredProperties & LoadAnnotOptions.SplicedSeq) != 0 && unsplicedSeqDetails != null && 
                    unsplicedSeqDetails?.UnsplicedDna?.SeqBuf != null)
                {
                    var sequenceString = unsplicedSeqDetails.UnsplicedDna.SeqBuf;
                    var extra5Interior = 0;
                    var workLength = sequenceString.Length;
                    var extraAny = false;

                    // Flanks are cut off so the spliced input covers only the gene span that the
                    // CDS offsets refer to, e.g. 1200 bases with extra5 100 and extra3 50 give
                    // Substring(100, 1050).
                    if (extra5 > 0)
                    {
                        extraAny = true;
                        extra5Interior = extra5;
                        workLength -= extra5;
                    }

                    if (extra3 > 0)
                    {
                        extraAny = true;

                        workLength -= extra3;
                    }

                    if (extraAny)
                    {
                        sequenceString = sequenceString.Substring(extra5Interior, workLength);
                    }

                    // Exons prefer the freshly loaded list over the cached one, matching the
                    // preference used for the merged exons above.
                    setProperties.SplicedSeq = GenerateSplicedSequence(annotDetails.MapTranslationCode,
                        setProperties.Exons ?? annotProperties.Exons,
                        sequenceString, 
                        unsplicedSeqDetails.UnsplicedCds?.Start, 
                        unsplicedSeqDetails.UnsplicedCds?.End, geneName);
                }
                // Protein is made for non-cDNA annotations, and for cDNA ones only when both CDS
                // ends are known.
                if ((requiredProperties & LoadAnnotOptions.Protein) != LoadAnnotOptions.None &&
                    (!annotDetails.CdnaFlag || (annotDetails.CdsStart != null && annotDetails.CdsEnd != null)))
                {
                    // A spliced sequence from the cache pass is preferred over the one just built.
                    var sequence = annotProperties.SplicedSeq ?? setProperties.SplicedSeq;
                    if (sequence != null)
                    {
                        // A missing CDS start counts as 0 and a missing end as the last base, e.g.
                        // a 300-base sequence without CDS is translated over 0..299.
                        var cdsStart = sequence.SplicedCdsStart.GetValueOrDefault();
                        var cdsEnd =  sequence.SplicedCdsEnd ?? (sequence.Length - 1);

                        setProperties.Protein = new Protein() {Alphabet = SeqAlphabet.Protein,
                            TranslationTableCode = sequence.TranslationTableCode,
                            SeqBuf = sequence.ToProtein(true, cdsStart, cdsEnd), Name = geneName
                        };
                    }
                }

                // Reading Result blocks until the task finishes and rethrows its failure wrapped
                // in an AggregateException.
                if (orthologTask != null && orthologTask.Result != null)
                {
                    setProperties.Orthologs = orthologTask.Result;
                }

                if (multiMapOrthologTask != null && multiMapOrthologTask.Result != null)
                {
                    setProperties.MultiMapOrthologs = multiMapOrthologTask.Result;
                }
            }

            // update options that were updated with returned results

            // update the map details and store in cache
            if (setProperties.AnnotDetails != null)
            {
                // Loaded details without a valid map id take the fields of the requested map
                // through SetAnnotMapDetails, which may load the map item from MapDao; the details
                // are then cached per annotation.
                var mId = setProperties.AnnotDetails.MapId;
                if (!mId.IsValid && mapId.HasValue && mapId.Value.IsValid)
                {
                    SetAnnotMapDetails(setProperties.AnnotDetails, mapId.Value);
                }
                DataStore.Set(annotId, setProperties.AnnotDetails);
                annotProperties.AnnotDetails = setProperties.AnnotDetails;
            }


            // A cached unspliced entry that lacks a CDS gains the CDS just computed.
            if (annotProperties.UnsplicedSequence != null)
            {
                if (setProperties.UnsplicedSequence?.UnsplicedCds != null &&
                    annotProperties.UnsplicedSequence.UnsplicedCds == null)
                {
                    annotProperties.UnsplicedSequence.UnsplicedCds = setProperties.UnsplicedSequence.UnsplicedCds;
                }
            }

            // From here on, each part the DAO or the local derivation produced is cached and
            // copied into the cache-pass object, which is what the method returns.
            if (setProperties.AnnotQualifiers != null)
            {
                DataStore.Set<QualifierFormattingModel>(annotId, setProperties.AnnotQualifiers);
                annotProperties.AnnotQualifiers = setProperties.AnnotQualifiers;
            }

            if (setProperties.Orthologs != null)
            {
                IndexMisc(annotId, setProperties.Orthologs);
                annotProperties.Orthologs = setProperties.Orthologs;
            }

            if (setProperties.MultiMapOrthologs != null)
            {
                IndexMisc(annotId, setProperties.MultiMapOrthologs);
                annotProperties.MultiMapOrthologs = setProperties.MultiMapOrthologs;
            } 

            if (setProperties.RelatedMarkers != null)
            {
                IndexMisc(annotId, setProperties.RelatedMarkers);
                annotProperties.RelatedMarkers = setProperties.RelatedMarkers;
            }

            if (setProperties.ExpressionData != null)
            {
                DataStore.Set<ExpressionData>(annotId, setProperties.ExpressionData);
                annotProperties.ExpressionData = setProperties.ExpressionData;
            }

            // Spliced and protein sequences are returned but never cached;
            // GetCachedAnnotProperties rebuilds them from cached unspliced DNA, exons and details.
            if (setProperties.SplicedSeq != null)
            {
                annotProperties.SplicedSeq = setProperties.SplicedSeq;
            }

            if (setProperties.Protein != null)
            {
                annotProperties.Protein = setProperties.Protein;
            }

            // Names are stored as AnnotName; a null one, stored in the else branch, reads back as
            // an empty string, which GetCachedGeneName reports as a found name.
            if (setProperties.GeneName != null)
            {
                DataStore.Set<AnnotName>(annotId, new AnnotName(setProperties.GeneName));
                annotProperties.GeneName = setProperties.GeneName;
            }
            else if ((requiredProperties & LoadAnnotOptions.GeneName) != 0)
            {
                // We tried loading gene name but got null, so cache this null result, so we don't
                // have to load again from the DB for this annotation.
                DataStore.Set<AnnotName>(annotId, new AnnotName(null));
            }

            if (setProperties.OcdnaInfo != null)
            {
                DataStore.Set(annotId, setProperties.OcdnaInfo);
                annotProperties.OcdnaInfo = setProperties.OcdnaInfo;
            }

            // Overlaps loaded with flanks are returned but only flank-free ones are cached, the
            // same condition under which the cache pass reads them.
            if (setProperties.OverlappingGenes != null)
            {
                if (extra3 == 0 && extra5 == 0)
                {
                    DataStore.Set(annotId, setProperties.OverlappingGenes);
                }

                annotProperties.OverlappingGenes = setProperties.OverlappingGenes;
            }

            if (setProperties.AnnotTrackNames != null)
            {
                DataStore.Set(annotId, new AnnotTrackNames(setProperties.AnnotTrackNames));
                annotProperties.AnnotTrackNames = setProperties.AnnotTrackNames;
            }

            // Exons are cached only when the cache pass had none, so an existing exon entry is
            // never overwritten here.
            if(annotProperties.Exons == null && setProperties.Exons != null)
            {
                DataStore.Set<ExonData>(annotId, new ExonData() {Exons = setProperties.Exons});
                annotProperties.Exons = setProperties.Exons;
            }

            // Only complete, flank-free sequences without an error are cached; flanked or failed
            // ones are returned and rebuilt on the next request.
            if (setProperties.UnsplicedSequence != null)
            {
                if (extra3 == 0 && extra5 == 0 && setProperties.UnsplicedSequence.ExceptionMessage == null &&
                    setProperties.UnsplicedSequence.UnsplicedDna != null)
                {
                    DataStore.Set(annotId, setProperties.UnsplicedSequence);
                }

                annotProperties.UnsplicedSequence = setProperties.UnsplicedSequence;
            }

            if (setProperties.RawMethod != null)
            {
                annotProperties.RawMethod = setProperties?.RawMethod;
            }

            // RawGenomeDnaId is copied from the DAO result even when unset, unlike the fields
            // above that are copied only when present.
            annotProperties.RawGenomeDnaId = setProperties.RawGenomeDnaId;
            if (setProperties.RawCdsSpan != null)
            {
                annotProperties.RawCdsSpan = setProperties.RawCdsSpan;
            }
            return annotProperties;
        }
                
        /// <summary>
        /// Basic info for a group is loaded once per group id; a null DAO answer becomes an empty
        /// list, which is cached too, and the entry is indexed under the caller's map id.
        /// </summary>
        public IList<AnnotProperties> LoadAnnotBasicInfoList(NumId mapId, NumId groupId)
        {
            return LoadIfNeeded(groupId, 
                    id =>
                    {
                        var result = AnnotDao.LoadAnnotBasicInfoList(id);
                        return (result ?? new List<AnnotProperties>());
                    },
                    (id, props) => IndexByMap(mapId, id, props)
                );
        }

        /// <summary>
        /// High-resolution annotation track data is loaded through PlateStore once per track and
        /// indexed under the given map.
        /// </summary>
        public ITrackData GetAnnotTrackData(NumId mapId, NumId trackId)
        {
            return LoadIfNeeded(trackId,
                id => PlateStore.LoadHighResTrack<AnnotTrackData>(id),
                (id, data) => IndexByMap(mapId, id, data)
            );
        }

        /// <summary>
        /// Passes straight through to PlateStore without caching in this class.
        /// </summary>
        public TrackInfo LoadTrackInfo(NumId trackId)
        {
            return PlateStore.LoadTrackInfo(trackId);
        }

        /// <summary>
        /// Stores overlaps the caller computed, but only for flank-free requests, the same rule
        /// LoadAnnotPropertiesFromDao applies when it caches overlaps.
        /// </summary>
        public void CacheOverlappingGenes(NumId annotId, AnnotOverlapDto annotOverlaps, int extra5, int extra3)
        {
            if (extra3 == 0 && extra5 == 0)
            {
                DataStore.Set(annotId, annotOverlaps);
            }

        }

        /// <summary>
        /// Builds a spliced sequence from cache-pass pieces; the caller checks first that the
        /// unspliced text, the exons and AnnotDetails are present.
        /// </summary>
        private static SplicedSeq GenerateSplicedSequence(AnnotProperties annotProperties, UnsplicedSeqDetails unsplicedSeq)
        {
            return GenerateSplicedSequence(annotProperties.AnnotDetails.MapTranslationCode, annotProperties.Exons, unsplicedSeq.UnsplicedDna.SeqBuf,
                unsplicedSeq.UnsplicedCds?.Start, unsplicedSeq.UnsplicedCds?.End);
        }

        /// <summary>
        /// Splices the unspliced text along the exons and lowercases it, returning null when there
        /// are no exons. CDS offsets in unspliced coordinates are mapped to spliced ones through
        /// the stranded exon coordinates built by ExonUtils.TranslateExonCoords.
        /// </summary>
        private static SplicedSeq GenerateSplicedSequence(int translationCode, IList<Interval> exons, string unsplicedSequence, int? cdsStart = null, int? cdsEnd = null, string geneName = null)
        {
            if (exons == null || exons.Count == 0)
            {
                return null;
            }
            
            IList<Interval> stranded = ExonUtils.TranslateExonCoords(exons, null);

            return new SplicedSeq()
            {
                Alphabet = SeqAlphabet.DNA,
                TranslationTableCode = translationCode, 
                SeqBuf = GeneCoords.SpliceSequence(exons, unsplicedSequence).ToLowerInvariant(),
                SplicedCdsStart = ExonUtils.SplicedCdsFromUnsplicedCds(cdsStart, stranded),
                SplicedCdsEnd = ExonUtils.SplicedCdsFromUnsplicedCds(cdsEnd, stranded),
                Name = geneName
            };
        }

        /// <summary>
        /// Builds multimap ortholog entries for an annotation. Returns null when the annotation has
        /// no group, when the controller configuration excludes the group's track or organism, or
        /// when no connector sets come back. It runs on a worker task, so it opens its own request
        /// scope.
        /// </summary>
        private IList<VarietyLineOrtholog> LoadVarietyLineOrthologs(NumId annotId, bool mockUpReference)
        {
            using (RequestManager?.BeginRequest()) 
            {
                // Load group name
                AnnotGroupItem groupItem = MultiMapStore.LoadAnnotGroup(annotId);

                if (groupItem == null)
                {
                    return null;
                }
                
                // Check group against the controller configuration, if we can access it
                IMultiMapControllerConfig config = MultiMapStore.LoadMultiMapConfig();

                if (config != null)
                {
                    // Without a configuration the group is not filtered at all.
                    if (!config.LineTrackNames.Contains(groupItem.TrackName) || !config.LineOrganismNames.Contains(groupItem.OrganismName))
                    {
                        return null;
                    }
                }
    
                // Load connections
                var connectorSets = MultiMapStore.LoadRawRelatedLines(
                    new VarietyLineKey(groupItem.TrackId, groupItem.TrackType, DistanceUnitTypes.BP_DU),
                    DistanceUnitTypes.BP_DU, null, null, null,
                    new AnnotInfo[] 
                    {
                        // The primary one is important for configuring reference tracks
                        new AnnotInfo(annotId, groupItem.MapId),
                        new AnnotInfo(groupItem.PrimaryAnnotId, groupItem.MapId)
                    }, false, true);
                // LoadRawRelatedLines asks in base pairs for relations of the annotation and of
                // its group's primary annotation; a null answer ends the method with null.
                if (connectorSets == null) 
                {
                    return null;
                }

                // Compile potential orthologs
                var orthologDict = new Dictionary<NumId, RelatedLinePair>();

                // Each linked feature id maps to its connector set's pair; a feature linked from
                // several sets keeps the pair of the last set.
                foreach(var cs in connectorSets)
                {
                    var linkedFeatureIds = cs.LinkedFeatureIds;
                    if(linkedFeatureIds != null)
                    {
                        foreach(var n in linkedFeatureIds)
                        {
                            orthologDict[n] = cs.Pair;
                        }
                    }
                }
                
                // Load descriptions
                var featureIdToLoad = new List<NumId>();
                var annotLineFeatures = new List<AnnotLineFeature>();

                // Descriptions come from three places in order: a cached line feature; else an
                // approximation from cached details and name spanning StartPos..EndPos with an
                // invalid first id; else a batch load of the remaining ids.
                foreach (var annotId2 in orthologDict.Keys)
                {
                    AnnotLineFeature annotLineFeature;
                    if (DataStore.TryGetValue(annotId2, out annotLineFeature))
                    {
                        annotLineFeatures.Add(annotLineFeature);
                    }
                    else
                    {
                        AnnotDetails annotDetails;
                        AnnotName annotName;
                        if (DataStore.TryGetValue(annotId2, out annotDetails) &&
                            DataStore.TryGetValue(annotId2, out annotName))
                        {
                            // Use roughly approximated mRNA
                            annotLineFeatures.Add(new AnnotLineFeature(NumId.INVALID_ID, annotId2, annotName.Name,
                                annotDetails.StartPos, annotDetails.EndPos));
                        }
                        else
                        {
                            featureIdToLoad.Add(annotId2);
                        }
                    }
                }
                // Only AnnotLineFeature results are kept from the batch load.
                if (featureIdToLoad.Count > 0)
                {
                    annotLineFeatures.AddRange(MultiMapStore.LoadLineFeaturesByGlobalId(featureIdToLoad, TrackType.ANNOT_TRACK)
                                                    .OfType<AnnotLineFeature>());
                }
                // Produce result
                var result = new List<VarietyLineOrtholog>();

                // Features without an entry in the pair dictionary are dropped from the result.
                foreach (var f in annotLineFeatures)
                {
                    RelatedLinePair pair;
                    if (orthologDict.TryGetValue(f.GlobalId, out pair))
                    {
                        result.Add(new VarietyLineOrtholog()
                        {
                            Pair = pair,
                            Annot = f
                        });
                    }
                }
                            
                // mockUp extra variety line for the reference annotation. Desirable when loading from multimap controls.
                if (mockUpReference && result.Count > 0 && !result.Any(r => r.AnnotId == annotId)) 
                {
                    // The reference entry is added only when other orthologs exist and none is the
                    // annotation itself. Its line spans the map's Start..End, defaulting to 0..1,
                    // and its feature has an empty name and a zero span.
                    MapGridViewItem map = TreeStore.GetMapsById(new[] { groupItem.MapId })?.FirstOrDefault();
                    if (map != null)
                    {
                        result.Add(new VarietyLineOrtholog()
                        {
                            Pair = new RelatedLinePair()
                            {
                                Line = new VarietyLine(groupItem.TrackId, map.MapSetId, map.MapSetName,
                                    groupItem.OrganismName, map.MapName, groupItem.TrackName, map.Start ?? 0, map.End ?? 1)
                                {
                                    TrackType = TrackType.ANNOT_TRACK,
                                    MapId = map.MapId,
                                    DistanceUnit = DistanceUnitTypes.BP_DU
                                }
                            },
                            Annot = new AnnotLineFeature(NumId.INVALID_ID, annotId, string.Empty, 0, 0)
                        });
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Collects ortholog ids from two sources: ranked orthologs up to maxRank, loaded on a task
        /// with ids only, and multimap connectors of the group's primary annotation. Returns null
        /// when the annotation has no group, in which case the task's result goes unused. The
        /// HashSet removes ids found by both sources.
        /// </summary>
        public ISet<NumId> LoadVarietyLineOrthologIds(NumId annotId, int maxRank = 1)
        {
            var annotOrthologs = new HashSet<NumId>();
            
            // Primary orthologs
            var annotOrthologsTask = new Task<IEnumerable<NumId>>(() =>
            {
                // GetAnnotOrthologs consults its own cache first, and the task maps the list to
                // annotation ids.
                var r = GetAnnotOrthologs(annotId, maxRank, true);
                return r?.Select(x => x.AnnotId);
            });
            annotOrthologsTask.Start();

            // More orthologs based on multimap connections
            var groupItem = MultiMapStore.LoadAnnotGroup(annotId);
            if (groupItem == null)
            {
                return null;
            }

            // Connectors are searched from the group's primary annotation, not from annotId
            // itself.
            NumId primaryGroupAnnotId = groupItem.PrimaryAnnotId;
        
            // Multimap orthologs
            var arguments = new MultiMapLoadRelationArguments()
            {
                FromMapSetTrack = new MapSetTrackKey(groupItem.MapSetId, groupItem.TrackName),
                FromTrackId = groupItem.TrackId,
                FromFeatureIdHash = OrthCompression.ComputeHash(new []{primaryGroupAnnotId})
            };

            // The second argument is passed as false.
            ICollection<MultiMapRelationResult> connectors =
                MultiMapStore.LoadMapSetAnnotConnectors(arguments, false);
            
            if (connectors != null)
            {
                foreach (var connector in connectors)
                {
                    foreach (var trackConnectors in connector.ExtractAllSets())
                    {
                        // Each connected pair touching the primary annotation contributes its
                        // other end, whichever direction the pair points.
                        foreach (var pair in trackConnectors.DecompressSet().GetConnectedPairs())
                        {
                            if (pair.FromFeatureId == primaryGroupAnnotId)
                            {
                                annotOrthologs.Add(pair.ToFeatureId);
                            }
                            else if (pair.ToFeatureId == primaryGroupAnnotId)
                            {
                                annotOrthologs.Add(pair.FromFeatureId);
                            }
                        }
                    }
                }
            }

            // merge
            annotOrthologs.AddRange(annotOrthologsTask.Result);

            return annotOrthologs;
        }

		/// <summary>
		/// Returns ranked and multimap orthologs merged, with the queried annotation first; an
		/// invalid id gives null. Both kinds come through LoadAnnotProperties, so cached lists are
		/// reused.
		/// </summary>
		public ICollection<IOrtholog> LoadAllOrthologs(NumId annotId)
		{
			if (!annotId.IsValid)
			{
				return null;
			}

			AnnotProperties props = LoadAnnotProperties(
				LoadAnnotOptions.Orthologs | LoadAnnotOptions.MultiMapOrthologs, LoadAnnotOptions.None,
				annotId, null, null);

			// load from DAO
			IList<IOrtholog> merged = MergeMultiMapOrthologs(
				                          props.Orthologs, props.MultiMapOrthologs);
			// The queried annotation sorts before everything else and ties only with itself, and
			// the rest follow Ortholog.Compare, e.g. ids B, A, Q for query Q come out as Q first,
			// then A and B in Compare order.
			merged?.Sort((o1, o2) =>
			{
				if (o1.AnnotId == annotId)
				{
					return o2.AnnotId == annotId ? 0 : -1;
				}
				else
				{
					return o2.AnnotId == annotId ? 1 : Ortholog.Compare(o1, o2);
				}
			});

			return merged;
		}

        /// <summary>
        /// Orthologs are cached under a string key made of id, rank and flag. The result is copied
        /// with ToList, so callers cannot change the cached list.
        /// </summary>
        public IList<Ortholog> GetAnnotOrthologs(NumId annotId, int maxRank = 10, bool onlyAnnotIds = false)
        {
            var key = $"AnnotOrthologs:{annotId}:{maxRank}:{onlyAnnotIds}";
            var retVal = DataStore.Get<IList<Ortholog>>(key);
            // A miss on the id-only key falls back to the full entry at the same rank; what it
            // finds is returned without being stored under the id-only key.
            if (retVal == null & onlyAnnotIds) 
            {
                // maybe we already have them in non-filtered mode, saving a request...
                var fetchKey = $"AnnotOrthologs:{annotId}:{maxRank}:{false}";
                retVal = DataStore.Get<IList<Ortholog>>(fetchKey);
            }

            // Only a non-null DAO answer is cached, so a null one is requested again on the next
            // call.
            if (retVal == null)
            {
                retVal = AnnotDao.GetOrthologs(annotId, maxRank, onlyAnnotIds);
                if (retVal != null)
                {
                    DataStore.Set(key, retVal);
                }
            }

            return retVal?.ToList();
        }

        /// <summary>
        /// Merges two ortholog lists by AnnotId. If either side is null or empty the other is
        /// returned as cast; otherwise old entries fill a dictionary and each loaded entry either
        /// merges into the one with its id through MergeWith or is added. The result is sorted with
        /// Ortholog.Compare.
        /// </summary>
        public static IList<IOrtholog> MergeMultiMapOrthologs<T1, T2>(IList<T1> oldOrthologs, IList<T2> loadedOrthologs)
            where T1: IOrtholog where T2: IOrtholog
        {
            IList<IOrtholog> result;
            if (oldOrthologs == null || oldOrthologs.Count == 0) {
                result = loadedOrthologs.CastList<IOrtholog>();
            }
            else if (loadedOrthologs == null || loadedOrthologs.Count == 0) {
                result = oldOrthologs.CastList<IOrtholog>();
            }
            else 
            {
                // Within one list a repeated id keeps its last entry.
                var orthologIdDict = new Dictionary<NumId, IOrtholog>();

                foreach (var g in oldOrthologs)
                {
                    orthologIdDict[g.AnnotId] = g;
                }

                foreach (var g in loadedOrthologs)
                {
                    IOrtholog g2;
                    if (orthologIdDict.TryGetValue(g.AnnotId, out g2))
                    {
                        orthologIdDict[g.AnnotId] = g.MergeWith(g2);
                    }
                    else
                    {
                        orthologIdDict[g.AnnotId] = g;
                    }
                }
				result = orthologIdDict.Values.ToList();
            }
            result?.Sort(Ortholog.Compare);
            return result;
        }

        /// <summary>
        /// Returns one qualifier's values keyed by annotation id; a null or blank name or an empty
        /// id list gives an empty dictionary. Per id the lookup goes: cached per-id value, then
        /// first matching entry in the cached full qualifier model, then one batch DB query for all
        /// remaining ids.
        /// </summary>
        public IDictionary<NumId, string> GetQualifierValuesByAnnotIds(string qualifierName, IEnumerable<NumId> annotIds)
        {
            var result = new Dictionary<NumId, string>();

            // Normalize name
            if (qualifierName == null) 
            { 
                return result; 
            }
            // The trimmed name is used for every lookup and key, so surrounding spaces do not
            // split the cache.
            string qualNameFilter = qualifierName.Trim();
            if (string.IsNullOrEmpty(qualNameFilter)) 
            { 
                return result; 
            }
            if (annotIds == null || !annotIds.Any()) 
            { 
                return result; 
            }
            
            // Load data from cache by annot id
            // Seach "name=value" in cached AnnotQualifierValues. Should also work for dynamically generated
            // qualifiers. Up to 50 percent faster for initial loads. Note that it is likely that AnnotQualifierValues
            // was loaded before GetQualifierValuesByAnnotIds() is required.
            var needToLoad = new List<NumId>();
            
            foreach(var id in annotIds)
            {
                string val;
                if (DataStore.TryGetValue(new IdNameKey(id, qualNameFilter), out val))
                {
                    result[id] = val;
                }
                else// first qualifier values is sufficient
                {
                    QualifierFormattingModel qualifierFormatValues;
                    if (DataStore.TryGetValue(id, out qualifierFormatValues))
                    {
                        // Names are compared with string.Equals, which is case-sensitive.
                        val = qualifierFormatValues.Qualifiers
                                .Where(qc => qualNameFilter.Equals(qc.Name))
                                .Select(qc => qc.Value)
                                .FirstOrDefault();
                        // A null value in the model counts as missing and sends the id to the DB.
                        if (val != null)
                        {
                            result[id] = val;
                            continue;
                        }
                    }

                    // Missing annot ids to load from DB
                    needToLoad.Add(id);
                }
            }

            if (needToLoad.Count <= 0) 
            { 
                return result; 
            }

            // Load single qualifier from DB
            IDictionary<NumId, string> loadedValues = AnnotDao.GetQualifierValuesByAnnotIds(qualNameFilter, needToLoad);
            // Ids the DB returns nothing for are absent from the result and stay uncached, so they
            // are queried again next time; values found in the model are not copied into per-id
            // keys.
            if (loadedValues != null)
            {
                foreach (var pair in loadedValues)
                {
                    result[pair.Key] = pair.Value;
                    // Cache in case of repeated requests
                    IndexMisc(new IdNameKey(pair.Key, qualNameFilter), pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns qualifier values for a whole track, optionally limited to a nucleotide range; a
        /// blank name throws. Results are clones, so callers cannot change the cached copy.
        /// </summary>
        public AnnotQualifierValues GetQualifierValuesByTrackId(string qualifierName, NumId trackId, [CanBeNull] Interval nucRange)
        {
            var qualNameFilter = qualifierName?.Trim();
            if (string.IsNullOrEmpty(qualNameFilter))
            {
                throw new ArgumentException("Qualifier name cannot be null or empty");
            }

            // Try to load from cache
            CachebleAnnotationIdToQualifierData data;
            var cacheKey = new TrackQualifierKey(qualifierName, trackId, nucRange);
            if (DataStore.TryGetValue(cacheKey, out data))
            {
                return (AnnotQualifierValues)data.AnnotQualifierValues.Clone();
            }

            // Load from DB
            AnnotQualifierValues qualValues = AnnotDao.GetQualifierValuesByTrackId(qualNameFilter, trackId, nucRange);
            // An empty answer is cached like any other, so the DB is not asked again for this key.
            if (qualValues == null)
            {
                qualValues = new AnnotQualifierValues() {QualifierValues = new Dictionary<NumId, string>()};
            }
            
            // Load track info and caching category
            TrackInfo info = PlateStore.LoadTrackInfo(trackId);
            // A valid map set is needed for indexing; without it the method throws after the DB
            // load and nothing is cached.
            if (info == null || !info.MapSetId.IsValid)
            {
                throw new QualaraException($"Can't go on without valid track info and mapset id, track id is {trackId}");
            }

            // The wrapper carries the track's cache category, the unit by which the disk cache
            // versions its entries.
            data = new CachebleAnnotationIdToQualifierData(qualValues, info.MapSetId, info.ToCacheCategory());
            IndexByMapSet(info.MapSetId, cacheKey, data);

            return (AnnotQualifierValues) qualValues.Clone();
        }

        /// <summary>
        /// Looks for a name in three cached entries in turn: AnnotName, gene label, then the name
        /// of cached unspliced DNA. An AnnotName cached from null yields an empty string, which
        /// ends the search as found; null means no cache entry knows a name.
        /// </summary>
        private string GetCachedGeneName(NumId annotId)
        {
            AnnotName geneName;
            if (DataStore.TryGetValue(annotId, out geneName))
            {
                return geneName.Name;
            }

            // Sometimes we only need the gene label to find gene name
            AnnotLabelDetails label;
            if (DataStore.TryGetValue(annotId, out label))
            {
                if (label.GeneName != null)
                {
                    return label.GeneName;
                }
            }

            UnsplicedSeqDetails uDna;
            if (DataStore.TryGetValue(annotId, out uDna))
            {
                if (uDna.UnsplicedDna != null)
                {
                    if (uDna.UnsplicedDna.Name != null)
                    {
                        return uDna.UnsplicedDna.Name;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads a formatted name once per annotation; a null name is cached and comes back as an
        /// empty string.
        /// </summary>
        public string LoadGeneName(NumId annotId)
        {
            var geneName = LoadIfNeeded(annotId, k => new AnnotName(AnnotDao.FormatAnnotName(k)));
            return geneName.Name;
        }

        /// <summary>
        /// Batch form: cached names first, then one AnnotDao call for the rest. Each uncached id
        /// gets an AnnotName entry, even with a null name, so it is not requested again.
        /// </summary>
        public IDictionary<NumId, string> LoadGeneNames(ICollection<NumId> annotIds)
        {
            var retVal = new Dictionary<NumId, string>();

            var notCached = new List<NumId>();
            foreach (var id in annotIds)
            {
                var name = GetCachedGeneName(id);
                if (name == null)
                {
                    notCached.Add(id);
                }
                else
                {
                    retVal[id] = name;
                }
            }

            if (notCached.Any())
            {
                var geneNames = AnnotDao.FormatAnnotNames(notCached);
                foreach (var id in notCached)
                {
                    var name = geneNames[id];

                    retVal[id] = name;
                    DataStore.Set(id, new AnnotName(name));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Batch load of qualifier models following the same pattern, reading and writing the
        /// per-annotation slot that LoadAnnotProperties uses for QualifierDetails.
        /// </summary>
        public IDictionary<NumId, QualifierFormattingModel> GetAnnotQualifierDetails(IList<NumId> annotIds)
        {
            var retVal = new Dictionary<NumId, QualifierFormattingModel>();

            var notCached = new List<NumId>();

            foreach (var id in annotIds)
            {
                QualifierFormattingModel qualifier;

                if (DataStore.TryGetValue(id, out qualifier))
                {
                    retVal[id] = qualifier;
                }
                else
                {
                    notCached.Add(id);
                }
            }

            if (notCached.Any())
            {
                var qualifiers = AnnotDao.GetQualifierDetailsDict(notCached);

                foreach (var id in notCached)
                {
                    var qualifier = qualifiers[id];
                    retVal[id] = qualifier;
                    DataStore.Set(id, qualifier);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Qualifier link rows for an organism config key; null when the key has neither map set
        /// nor organism.
        /// </summary>
        public IList<OrganismConfigRow> GetQualifiersLinks(OrganismConfigKey ocKey)
        {
            if(ocKey == null || (!ocKey.MapSetId.HasValue && !ocKey.OrganismId.HasValue))
            {
                return null;
            }

            // GetOrganismConfigItems returns null only for a null key, which is excluded above.
            var qualifierLinks = GetOrganismConfigItems("QUALIFIER_LINK", ocKey);
            return qualifierLinks.ToList();
        }

        /// <summary>
        /// Builds the config key from a map item's map set and returns null when there is no map
        /// set.
        /// </summary>
        public IList<OrganismConfigRow> GetQualifiersLinks(IMapItem mapItem)
        {
            if(mapItem?.MapSet == null)
            {
                return null;
            }

            OrganismConfigKey ocKey = null;
            var mapSet = mapItem.MapSet;
            if (mapSet.MapSetId.IsValid)
            {
                // Note that we do a blank mapset lookup if fields are missing because a map item from blast
                // alignment may not have all fields
                if (string.IsNullOrEmpty(mapSet.DisplayName) && string.IsNullOrEmpty(mapSet.Accession))
                {
                    // If the reload returns null the sparse map set is kept as it is.
                    mapSet = TreeStore.LoadMapSet(mapSet.MapSetId) ?? mapSet; 
                }
                // Invalid organism ids become null, so the key then matches by map set and version
                // only.
                ocKey = new OrganismConfigKey(mapSet.MapSetId,
                                mapSet.OrganismId.IsValid ? mapSet.OrganismId : null,
                                mapSet.ChromVersion);
            }
            else
            {
                ocKey = new OrganismConfigKey(null,
                    mapSet.OrganismId.IsValid ? mapSet.OrganismId : null,
                    mapSet.ChromVersion);
            }
              
            
            return GetQualifiersLinks(ocKey);
        }

        /// <summary>
        /// Returns global rows plus rows matching the map set and the organism or genome version.
        /// The result is cached under the feature with the map set key, or with the organism key
        /// when there is no map set.
        /// </summary>
        public ICollection<OrganismConfigRow> GetOrganismConfigItems([NotNull]string feature, OrganismConfigKey ocKey)
        {
            if(ocKey == null)
            {
                return null;
            }

            // The summary describes the result; rows come from the whole organism config table,
            // which is cached once, so a miss here still avoids the DB after the first load.
            NumId? mapSetId = ocKey.MapSetId;
            NumId? organismId = ocKey.OrganismId;
            int? genomeVersion = ocKey.GenomeVersion;

            ICollection<OrganismConfigRow> retVal = null;

            OrganismConfigKey mapSetKey = null;
            OrganismConfigKey organismKey = null;
            // A missing organism id is looked up from the map set through TreeStore and may remain
            // null.
            if (mapSetId.HasValue && mapSetId.Value.IsValid)
            {
                if (!organismId.HasValue)
                {
                    var mapSetItem = TreeStore.LoadMapSet(mapSetId.Value);
                    organismId = mapSetItem?.OrganismId;
                }
                mapSetKey = new OrganismConfigKey(mapSetId.Value, organismId, genomeVersion);
            }

            if (organismId.HasValue && organismId.Value.IsValid)
            {
                organismKey = new OrganismConfigKey(organismId.Value, genomeVersion);
            }

            // The cache is read under the map set key when a map set is known, otherwise under the
            // organism key; these are the same keys the write at the end uses.
            if (mapSetKey != null)
            {
                // Try current cache : first try mapset filtered by organism and genome version, then only mapset
                if (DataStore.TryGetValue(feature + mapSetKey.ToKeyString(), out retVal))
                {
                    return retVal;
                }
            }

            if (mapSetKey == null && organismKey != null)
            {
                // Without a map set, try current cache : organims filtered by organism and version
                if (DataStore.TryGetValue(feature + organismKey.ToKeyString(), out retVal))
                {
                    return retVal;
                }
            }

            // Nothing in cache, hard fetch from DAO
            var configRows = GetOrganismConfigRow(feature);
            // Reuses the filtered rows as a list when they already are one, so they are enumerated
            // once.
            IList<OrganismConfigRow> organismConfigRows =
                     configRows as IList<OrganismConfigRow> ?? configRows.ToList();

            retVal =
                organismConfigRows.Where(oc =>
                                            oc.MapSetId == null &&
                                            oc.OrganismId == null &&
                                            oc.GenomeVersion == null
                                        ).ToList(); // need a new list

            // Append mapset filtered by organismId & genomeVersion
            if (mapSetKey != null)
            {
                // Map-set rows are added whatever organism or version they carry.
                retVal.AddRange(organismConfigRows.Where(oc => oc.MapSetId != null && oc.MapSetId.Value == mapSetId.Value));
            }

            // Seek for: organism matched by organims id and genome version, or any organism if version is null
            if (organismKey != null)
            {
                // With a genome version, organism rows match when their version equals it or is
                // null, e.g. version 3 takes rows with 3 or null but not 2; without one, only rows
                // without a version match.
                if (genomeVersion != null)
                {
                    foreach (var oc in organismConfigRows)
                    {
                        if (oc.MapSetId == null && oc.OrganismId == organismId.Value)
                        {
                            if (oc.GenomeVersion != null)
                            {
                                if (oc.GenomeVersion.Value != genomeVersion.Value)
                                {
                                    continue;
                                }
                            }
                            retVal.Add(oc);
                        }
                    }
                }
                else
                {
                    foreach (var oc in organismConfigRows)
                    {
                        if (oc.MapSetId == null && oc.OrganismId == organismId.Value)
                        {
                            if (oc.GenomeVersion == null)
                            {
                                retVal.Add(oc);
                            }
                        }
                    }
                }
            }

            // Cache partial resultswith mapSetKey or organismKey
            if (retVal != null && retVal.Count > 0)
            {
                // Only non-empty results are cached, so an empty answer is recomputed from the
                // table on each call.
                if (mapSetKey != null || organismKey != null) 
                {
                    IndexMisc(feature + (mapSetKey ?? organismKey).ToKeyString(), retVal);
                }
                return retVal;
            }
            return retVal ?? new List<OrganismConfigRow>();
        }

        /// <summary>
        /// The whole organism config table is loaded once and cached under a fixed key.
        /// </summary>
        public IEnumerable<OrganismConfigRow> LoadAllOrganismConfigRow()
        {
            return LoadIfNeeded(ORGANISM_CONFIG_CACHE_KEY,
                                key=> QualifierDao.LoadOrganismConfig(),
                                (key, value) => IndexMisc(key,value));
        }

        /// <summary>
        /// Qualifier tab configuration is loaded once and cached under its own fixed key.
        /// </summary>
        public QualifierTabConfig LoadQualifierTabsInfo()
        {
            return LoadIfNeeded(QUALIFIER_TABS_INFO_CACHE_KEY,
                key => QualifierDao.LoadQualifierTabsInfo(),
                (key, value) => IndexMisc(key, value));
        }

        private const string ORGANISM_CONFIG_CACHE_KEY = "OrganismConfigCacheKey";
        private const string QUALIFIER_TABS_INFO_CACHE_KEY = "QualifierTabsInfoCacheKey";

        /// <summary>
        /// Filters the cached table by feature with object.Equals, which also matches a null
        /// feature; a new list is built each call.
        /// </summary>
        public IEnumerable<OrganismConfigRow> GetOrganismConfigRow(string feature)
        {
            return LoadAllOrganismConfigRow().Where(oc => object.Equals(oc.Feature, feature)).ToList();
        }

        /// <summary>
        /// Map qualifiers are cached per map and indexed under that same map.
        /// </summary>
        public IList<QualifierContent> LoadMapQualifiers(NumId mapId)
        {
            return LoadIfNeeded(mapId,
                                k => QualifierDao.GetMapQualifiers(k),
                                (k, v) => IndexByMap(k, k, v));
        }

        /// <summary>
        /// Returns qualifier infos by name for an optional table filter. Cached entries are cloned
        /// on the way out and new ones are cloned into the cache, so callers never hold a cached
        /// object. Names the DAO does not return are missing from the result and stay uncached.
        /// </summary>
        public IDictionary<string, QualifierInfo> GetQualifierInfos(IList<string> qualNames, QualifierTables? filterType)
        {
            var retVal = new Dictionary<string, QualifierInfo>(qualNames.Count);

            var notCached = new HashSet<string>();
            foreach (var qualName in qualNames)
            {
                var info = DataStore.Get<QualifierInfo>(new QualifierInfoKey(qualName, filterType).ToKeyString());
                if (info == null)
                {
                    notCached.Add(qualName);
                }
                else
                {
                    retVal[qualName] = (QualifierInfo)info.Clone();
                }
            }

            if (notCached.Count > 0)
            {
                // Only the names missing from cache are sent, as one list.
                var newData = QualifierDao.GetQualifierInfos(notCached.ToList(), filterType);
                if (newData != null)
                {
                    foreach (var info in newData)
                    {
                        var qualName = info.Key;
                        var data = info.Value;

                        retVal[qualName] = data;
                        IndexMisc(new QualifierInfoKey(qualName, filterType).ToKeyString(), data.Clone());
                        // If a restricted search returned no qualifier type, cache it as a not restricted search too
                        if ( filterType != null &&  data.QualifierType == null)
                        {
                            IndexMisc(new QualifierInfoKey(qualName, null).ToKeyString(), data.Clone());
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion
        #region private methods

        /// <summary>
        /// Cache pass for LoadAnnotProperties: each requested part found in cache is put into a new
        /// AnnotProperties and its flag cleared from both masks. Spliced and protein sequences are
        /// never cached and are derived here from cached parts instead.
        /// </summary>
        private AnnotProperties GetCachedAnnotProperties(
            ref LoadAnnotOptions requiredProperties, ref LoadAnnotOptions optionalProperties,
            NumId annotId, NumId? mapId, bool addGeneName = false, int extra5 = 0, int extra3 = 0)
        {

            // Taken once, so flags that AddCachedGeneName adds later do not trigger further
            // lookups in this method.
            var actualOptions = requiredProperties | optionalProperties;
            var returnProperties = new AnnotProperties();

            // A found name clears GeneName, including the empty string that stands for a cached
            // null name.
            if ((actualOptions & LoadAnnotOptions.GeneName) != LoadAnnotOptions.None || addGeneName)
            {
                addGeneName = true;
                var geneName = GetCachedGeneName(annotId);

                if (geneName != null)
                {
                    requiredProperties &= ~LoadAnnotOptions.GeneName;
                    optionalProperties &= ~LoadAnnotOptions.GeneName;
                    returnProperties.GeneName = geneName;
                }
            }

            // now try to get from cache
            AnnotDetails annotDetails;

            if ((actualOptions & LoadAnnotOptions.AnnotDetails) != 0 &&
                DataStore.TryGetValue(annotId, out annotDetails))
            {
                 requiredProperties &= ~LoadAnnotOptions.AnnotDetails;
                 optionalProperties &= ~LoadAnnotOptions.AnnotDetails;
                 returnProperties.AnnotDetails = annotDetails;
            }

            QualifierFormattingModel annotQualifierDetails;

            if ((actualOptions & LoadAnnotOptions.QualifierDetails) != 0 &&
                DataStore.TryGetValue(annotId, out annotQualifierDetails))
            {
                requiredProperties &= ~LoadAnnotOptions.QualifierDetails;
                optionalProperties &= ~LoadAnnotOptions.QualifierDetails;
                returnProperties.AnnotQualifiers = annotQualifierDetails;
            }

            IList<Ortholog> orthologs;
            if ((actualOptions & LoadAnnotOptions.Orthologs) != 0 &&
                DataStore.TryGetValue(annotId, out orthologs))
            {
                requiredProperties &= ~LoadAnnotOptions.Orthologs;
                optionalProperties &= ~LoadAnnotOptions.Orthologs;
                returnProperties.Orthologs = orthologs;
            }
            
            IList<VarietyLineOrtholog> varietyline_orthologs;
            if ((actualOptions & LoadAnnotOptions.MultiMapOrthologs) != 0 &&
                DataStore.TryGetValue(annotId, out varietyline_orthologs))
            {
                requiredProperties &= ~LoadAnnotOptions.MultiMapOrthologs;
                optionalProperties &= ~LoadAnnotOptions.MultiMapOrthologs;
                returnProperties.MultiMapOrthologs = varietyline_orthologs;
            }

            IList<RelatedMarker> relMarkers;
            if ((actualOptions & LoadAnnotOptions.RelatedMarkers) != 0 &&
                DataStore.TryGetValue(annotId, out relMarkers))
            {
                requiredProperties &= ~LoadAnnotOptions.RelatedMarkers;
                optionalProperties &= ~LoadAnnotOptions.RelatedMarkers;
                returnProperties.RelatedMarkers = relMarkers;
            }

            ExpressionData expression;
            if ((actualOptions & LoadAnnotOptions.ExpressionData) != 0 &&
                DataStore.TryGetValue(annotId, out expression))
            {
                requiredProperties &= ~LoadAnnotOptions.ExpressionData;
                optionalProperties &= ~LoadAnnotOptions.ExpressionData;
                returnProperties.ExpressionData = expression;
            }

            AnnotOverlapDto overlaps;
            // Overlaps and unspliced DNA are read only for flank-free requests, because only
            // flank-free values are ever cached.
            if ((actualOptions & LoadAnnotOptions.OverlappingGenes) != 0 && extra3 == 0 && extra5 == 0 &&
                DataStore.TryGetValue(annotId, out overlaps))
            {
                requiredProperties &= ~LoadAnnotOptions.OverlappingGenes;
                optionalProperties &= ~LoadAnnotOptions.OverlappingGenes;
                returnProperties.OverlappingGenes = overlaps;
            }

            ExonData exons;
            if ((actualOptions & LoadAnnotOptions.Exons) != 0 && DataStore.TryGetValue(annotId, out exons))
            {
                requiredProperties &= ~LoadAnnotOptions.Exons;
                optionalProperties &= ~LoadAnnotOptions.Exons;
                returnProperties.Exons = exons.Exons;
            }

            UnsplicedSeqDetails unsplicedSeqDetails = null;
            if ((actualOptions & LoadAnnotOptions.UnsplicedSequence) != LoadAnnotOptions.None &&
                extra3 == 0 && extra5 == 0)
            {
                DataStore.TryGetValue(annotId, out unsplicedSeqDetails);
                // An entry without DNA counts as a miss and leaves the flag set.
                if (unsplicedSeqDetails?.UnsplicedDna != null)
                {
                    AddCachedGeneName(unsplicedSeqDetails.UnsplicedDna, addGeneName, annotId, 
                        LoadAnnotOptions.UnsplicedSequence, 
                        ref requiredProperties, ref optionalProperties);
                    requiredProperties &= ~LoadAnnotOptions.UnsplicedSequence;
                    optionalProperties &= ~LoadAnnotOptions.UnsplicedSequence;
                    returnProperties.UnsplicedSequence = unsplicedSeqDetails;
                }
            }

            //always return spliced seq if available; produce one if needed
            var splicedSeq = returnProperties.SplicedSeq;
            // Rebuilds the spliced sequence from cached unspliced DNA, read here even for flanked
            // requests since cached DNA never has flanks. It also needs exons and details to have
            // come from cache in this pass.
            if ((actualOptions & LoadAnnotOptions.SplicedSeq) != 0)
            {
                if (unsplicedSeqDetails == null) 
                {
                    DataStore.TryGetValue(annotId, out unsplicedSeqDetails);
                }
                if(unsplicedSeqDetails != null)
                {
                        // Tries to generate result if it were not loaded from database
                        if (unsplicedSeqDetails.UnsplicedDna?.SeqBuf != null)
                        {
                            if (returnProperties.Exons != null && returnProperties.Exons.Count > 0 && returnProperties.AnnotDetails != null)
                            {
                                splicedSeq = GenerateSplicedSequence(returnProperties, unsplicedSeqDetails);
                            }
                        }
                }
                if (splicedSeq != null)
                {
                    AddCachedGeneName(splicedSeq, addGeneName, annotId, LoadAnnotOptions.SplicedSeq,
                        ref requiredProperties, ref optionalProperties);
                    requiredProperties &= ~LoadAnnotOptions.SplicedSeq;
                    optionalProperties &= ~LoadAnnotOptions.SplicedSeq;
                    returnProperties.SplicedSeq = splicedSeq;
                }
            }

            //always return protein seq if available; produce one if needed
            if ((actualOptions & LoadAnnotOptions.Protein) != 0)
            {
                Protein protein = null;
                // Protein needs a valid spliced CDS or details marking a non-cDNA annotation; its
                // name is filled afterwards by AddCachedGeneName.
                if (splicedSeq != null)
                {
                    // If gene name was missing at this point, create result with null GeneName, so it'll been added
                    // later. If note, skip, it will be produced by SplicedSeq loading
                    if (splicedSeq.IsSplicedCdsValid 
                        || returnProperties.AnnotDetails != null && !returnProperties.AnnotDetails.CdnaFlag)
                    {
                        var cdsStart = splicedSeq.SplicedCdsStart.GetValueOrDefault();
                        var cdsEnd = splicedSeq.SplicedCdsEnd ?? splicedSeq.Length - 1;
                        protein = new Protein()
                        { Alphabet = SeqAlphabet.Protein, TranslationTableCode = splicedSeq.TranslationTableCode,
                          SeqBuf = splicedSeq.ToProtein(true, cdsStart, cdsEnd)
                        };
                    }
                }

                // Return result if exists
                if (protein != null)
                {
                    AddCachedGeneName(protein, addGeneName, annotId, LoadAnnotOptions.Protein, 
                                      ref requiredProperties, ref optionalProperties);
                    requiredProperties &= ~LoadAnnotOptions.Protein;
                    optionalProperties &= ~LoadAnnotOptions.Protein;
                    returnProperties.Protein = protein;

                }
            }

            OcdnaInfo ocdnaInfo;
            if ((actualOptions & LoadAnnotOptions.OcdnaInfo) != 0 && DataStore.TryGetValue(annotId, out ocdnaInfo))
            {
                requiredProperties &= ~LoadAnnotOptions.OcdnaInfo;
                optionalProperties &= ~LoadAnnotOptions.OcdnaInfo;
                returnProperties.OcdnaInfo = ocdnaInfo;
            }

            if ((actualOptions & LoadAnnotOptions.AnnotTrackNames) != 0)
            {
                AnnotTrackNames trackNames;
                IList<TrackInfo> mapTracks;

                // Without cached names, the map's cached track list supplies the names of its
                // annotation tracks; this derived list is not stored back.
                if (!DataStore.TryGetValue(annotId, out trackNames) && mapId != null &&
                    DataStore.TryGetValue(mapId.Value, out mapTracks))
                {
                    trackNames = new AnnotTrackNames(FilterAnnotTrackNames(mapTracks));
                }

                // A default AnnotTrackNames has null names, so the flag stays set when neither
                // source exists.
                if (trackNames.TrackNames != null)
                {
                    requiredProperties &= ~LoadAnnotOptions.AnnotTrackNames;
                    optionalProperties &= ~LoadAnnotOptions.AnnotTrackNames;
                    returnProperties.AnnotTrackNames = trackNames.TrackNames;
                }
            }
            return returnProperties;
        }

        /// <summary>
        /// Keeps the names of tracks whose type string maps to ANNOT_TRACK; null tracks give null.
        /// </summary>
        private static IList<string> FilterAnnotTrackNames(IList<TrackInfo> tracks)
        {
            if (tracks == null)
            {
                return null;
            }

            return tracks.Where(t => TrackTypeFromString(t.TrackType) == TrackType.ANNOT_TRACK)
                        .Select(t => t.Name).ToList();
        }

        /// <summary>
        /// Gives a sequence found in cache the cached gene name. If none is cached, GeneName is
        /// added to whichever mask requested this sequence type, so the DAO round loads the name.
        /// Does nothing unless a name was asked for or when the sequence already has one.
        /// </summary>
        private void AddCachedGeneName(EvvoLia.Sequence.Seq seq, bool addGeneName, NumId annotId, 
                                       LoadAnnotOptions seqType,
                                       ref LoadAnnotOptions requiredProperties, 
                                       ref LoadAnnotOptions optionalProperties)
        {
            if (!addGeneName || seq == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(seq.Name))
            {
                seq.Name = GetCachedGeneName(annotId);

                // Adding GeneName to the required mask makes a DAO round happen even when the
                // sequence itself was fully served from cache.
                if (seq.Name == null)
                {
                    if ((requiredProperties & seqType) != 0)
                    {
                        requiredProperties |= LoadAnnotOptions.GeneName;
                    }

                    if ((optionalProperties & seqType) != 0)
                    {
                        optionalProperties |= LoadAnnotOptions.GeneName;
                    }
                }
            }
        }

        /// <summary>
        /// Copies map id, names, map set id and translation code from the map item onto the
        /// details.
        /// </summary>
        private void SetAnnotMapDetails(AnnotDetails annotDetails, NumId mapId)
        {               
            var mapItem = GetMapItem(mapId);

            // now try to get from cache
            annotDetails.MapId = mapId;
            annotDetails.MapName = mapItem.MapName;
            annotDetails.MapSetName = mapItem.MapSetName;
            annotDetails.MapSetId = mapItem.MapSetId;
            annotDetails.MapTranslationCode = mapItem.MapTranslationCode;
        }

        /// <summary>
        /// Translates the spliced CDS and returns 0 when the CDS length is a multiple of three,
        /// otherwise the CDS length itself. E.g. CDS 0..99 returns 100, and a non-lenient call then
        /// gives a protein with name and code but no sequence. Throws when no spliced sequence can
        /// be had.
        /// </summary>
        public int GetAnnotProtein(out Protein protein, NumId annotId, bool addGeneName = false, bool lenient = false)
        {
            var seq = GetSplicedSeq(annotId, addGeneName);
            if (seq == null)
            {
                throw new InvalidOperationException("Unable to retrieve spliced sequence.");
            }

            var cdsStart = seq.SplicedCdsStart.GetValueOrDefault();
            var cdsEnd = seq.SplicedCdsEnd ?? seq.Length - 1;
            int remainder = 0;
            // A lenient call still reports the length but goes on to translate.
            if ((cdsEnd - cdsStart + 1) % 3 != 0)
            {
                remainder = cdsEnd - cdsStart + 1;
                if (!lenient)
                {
                    protein = new Protein() { Name = seq.Name, TranslationTableCode = seq.TranslationTableCode };
                    return remainder;
                }
            }
                    
            var translatedSequence = seq.ToProtein(lenient, cdsStart, cdsEnd);
            protein = new Protein()
            {
                SeqBuf = translatedSequence,
                Name = seq.Name,
                TranslationTableCode = seq.TranslationTableCode
            };
            return remainder;
        }

        /// <summary>
        /// Loads only the spliced sequence, plus the name when asked; the derivation happens inside
        /// LoadAnnotProperties.
        /// </summary>
        public SplicedSeq GetSplicedSeq(NumId annotId, bool addGeneName = false)
        {
            return LoadAnnotProperties(LoadAnnotOptions.SplicedSeq | (addGeneName ? LoadAnnotOptions.GeneName : 0), 
                                       LoadAnnotOptions.None, 
                                       annotId, null, null, addGeneName)?.SplicedSeq;
        }

        /// <summary>
        /// Extends a gene span by flanks, clamping each flank to the bases available on its side
        /// and returning the clamped sizes through ref. E.g. forward with Left 10, Right 500 and
        /// length 1000, extra5 50 becomes 10 and extra3 600 becomes 499, giving Start - 10 to End +
        /// 499.
        /// </summary>
        private static Interval CalculateSeqSpan(Interval geneSpan, int gdnaLength, ref int extra5, ref int extra3)
        {
            if (geneSpan.IsDir)
            {
                extra5 = Math.Min(extra5, geneSpan.Left);
                extra3 = Math.Min(extra3, gdnaLength - geneSpan.Right - 1);
                return new Interval(geneSpan.Start - extra5, geneSpan.End + extra3);
            }
            // On the reverse strand the sides swap: extra3 is limited by Left and extra5 by the
            // bases after Right, and the span grows from Start upward and from End downward.
            extra3 = Math.Min(extra3, geneSpan.Left);
            extra5 = Math.Min(extra5, gdnaLength - geneSpan.Right - 1);
            return new Interval(geneSpan.Start + extra5, geneSpan.End - extra3);
        }

        /// <summary>
        /// OCDNA info is cached per annotation in the slot the cache pass of LoadAnnotProperties
        /// reads.
        /// </summary>
        public OcdnaInfo GetOcdnaInfo(NumId annotId)
        {
            return LoadIfNeeded(annotId, aid => AnnotDao.GetOcdnaInfo(aid));
        }

         /// <summary>
         /// Gene labels are cached per annotation; GetCachedGeneName and BuildCachedGeneLabel read
         /// this slot.
         /// </summary>
         public AnnotLabelDetails GetGeneLabel(NumId annotId)
        {
            return LoadIfNeeded(annotId, aid => AnnotDao.GetGeneLabel(aid));
        }

        /// <summary>
        /// Build cached gene label using already cached annot details
        /// </summary>
        public string BuildCachedGeneLabel(GeneCoords gene)
        {
            // Gives Gene alone when no label or an empty name is cached, otherwise Gene, a space
            // and the name; it never loads.
            string geneName = "";
            AnnotLabelDetails cachedLabel;
            if (DataStore.TryGetValue(gene.GeneNo, out cachedLabel))      // gene name from cache
            {
                if (!string.IsNullOrEmpty(cachedLabel.GeneName))
                {
                    geneName = " " + cachedLabel.GeneName;
                }
            }
            return "Gene" + geneName;
        }

        /// <summary>
        /// ORF results are cached per track and range and indexed under the map.
        /// </summary>
        public IDictionary<NumId, OrfInfo> GetOrfs(NumId mapId, NumId trackId, Interval nucRange)
        {
            return LoadAndIndexByMapIfNeeded(mapId, new AnnotOrfsKey(trackId, nucRange), id=> AnnotDao.GetOrfs(mapId, trackId, nucRange));
        }

        /// <summary>
        /// Invalid map ids give null without a lookup; loaded items are indexed only when the item
        /// and its map and map set ids are valid.
        /// </summary>
        public MapGridViewItem GetMapItem(NumId mapId)
        {
            if (!mapId.IsValid)
            {
                return null;
            }
            return LoadIfNeeded(mapId,
                                id => MapDao.GetMapItem(id),
                                (id, map) => {
                                    if (map != null && map.MapSetId.IsValid && map.MapId.IsValid)
                                    {
                                        IndexMapItem(map);
                                    }
                                });
        }

        /// <summary>
        /// Tries to set the query's organism id: an existing id wins, then a cached organism under
        /// the trimmed lowercase name, then a cached map set under the trimmed accession, which
        /// also fills a missing organism name. False leaves the query unchanged.
        /// </summary>
        public bool FillInOrganismId(SearchQuery query)
        {
            if (query.OrganismId.HasValue)
            {
                return true;
            }

            var matchOrganism = !string.IsNullOrEmpty(query.OrganismName);

            if (matchOrganism)
            {
                var organismName = query.OrganismName.Trim().ToLowerInvariant();
                OrganismItem organism;
                if (!string.IsNullOrEmpty(organismName) && DataStore.TryGetValue(organismName, out organism))
                {
                    query.OrganismId = organism.OrganismId;
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(query.MapSetAccession))
            {
                var accession = query.MapSetAccession.Trim();
                MapSetItem mapSet;
                if (!string.IsNullOrEmpty(accession) && DataStore.TryGetValue(accession, out mapSet))
                {
                    query.OrganismId = mapSet.OrganismId;
                    if (!matchOrganism) query.OrganismName = mapSet.OrganismName; // We are lucky adding this!
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the name entry that FillInOrganismId reads, keyed by the trimmed lowercase name
        /// while storing the name as the query gives it.
        /// </summary>
        public void CacheOrganismId(SearchQuery query)
        {
            if (!query.OrganismId.HasValue)
            {
                return;
            }
            if (!string.IsNullOrEmpty(query.OrganismName))
            {
                var organismName = query.OrganismName.Trim().ToLowerInvariant();
                if (!string.IsNullOrEmpty(organismName))
                {
                    DataStore.Set(organismName, new OrganismItem { OrganismId = query.OrganismId.Value, OrganismName = query.OrganismName });
                }
            }
        }

        /// <summary>
        /// Cache key for BLAST hit details: three ids compared field by field and hashed with the
        /// usual multiply-by-397 mix.
        /// </summary>
        private struct BlastHitDetailsKey : IItemKey, IEquatable<BlastHitDetailsKey>
        {
            public readonly NumId BlastRunId;
            public readonly NumId MapSetId;
            public readonly NumId AlignedSequenceId;

            public BlastHitDetailsKey(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId)
            {
                BlastRunId = blastRunId;
                MapSetId = mapSetId;
                AlignedSequenceId = alignedSequenceId;
            }

            public string ToKeyString()
            {
                return "b" + BlastRunId + ";m" + MapSetId + ";a" + AlignedSequenceId;
            }

            public bool Equals(BlastHitDetailsKey other)
            {
                return BlastRunId.Equals(other.BlastRunId) && MapSetId.Equals(other.MapSetId) && AlignedSequenceId.Equals(other.AlignedSequenceId);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return obj is BlastHitDetailsKey && Equals((BlastHitDetailsKey)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = BlastRunId.GetHashCode();
                    hashCode = (hashCode * 397) ^ MapSetId.GetHashCode();
                    hashCode = (hashCode * 397) ^ AlignedSequenceId.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Returns BLAST hit details, combining a cached copy, individually cached parts and one
        /// DAO call for what remains. Hits are always requested; run, maps, aligned sequence and
        /// qualifiers only when their id is valid and the caller requires them. The result is a
        /// clone or a new object, indexed under the map set.
        /// </summary>
        public BlastHitDetails GetBlastHitDetails(NumId blastRunId, 
                                                  NumId mapSetId, 
                                                  NumId alignedSequenceId,
                                                  BlastHitDetails.Items requiredItems = BlastHitDetails.Items.All,
                                                  BlastHitDetails.Items optionalItems = BlastHitDetails.Items.All
                                                  )
        {
            var surrogateKey = new BlastHitDetailsKey(blastRunId, mapSetId, alignedSequenceId);
            var retVal = DataStore.Get<BlastHitDetailsKey, BlastHitDetails>(surrogateKey);
            var requestItems = BlastHitDetails.Items.Hits;
            if (blastRunId.IsValid) requestItems |= (requiredItems & BlastHitDetails.Items.BlastRun);
            if (mapSetId.IsValid) requestItems |= (requiredItems & BlastHitDetails.Items.Maps);
            if (alignedSequenceId.IsValid) requestItems |= (requiredItems & (BlastHitDetails.Items.AlignedSequence | BlastHitDetails.Items.Qualifiers));

            // Optional items are fixed before cache hits are subtracted, so they reflect the full
            // request.
            var requestOptional = requestItems & optionalItems;

            if (retVal != null)
            {
                if (retVal.AlignedSequence != null) 
                    requestItems &= ~BlastHitDetails.Items.AlignedSequence;
                if (retVal.AlignedSequenceQualifiers != null)
                    requestItems &= ~BlastHitDetails.Items.Qualifiers;
                if (retVal.BlastRun != null) 
                    requestItems &= ~BlastHitDetails.Items.BlastRun;
                // Maps count as present only when every cached hit has a map item with both map
                // and map set names.
                if (retVal.Hits != null)
                {
                    requestItems &= ~BlastHitDetails.Items.Hits;
                    if (!retVal.Hits.Any(
                        h => h.MapItem == null || string.IsNullOrEmpty(h.MapItem.MapName) ||
                             string.IsNullOrEmpty(h.MapItem.MapSetName)))
                    {
                        requestItems &= ~BlastHitDetails.Items.Maps;
                    }
                }
                // Cloned so that the filling below does not change the cached entry.
                retVal = (BlastHitDetails) retVal.Clone();
            }
            else
            {
                retVal = new BlastHitDetails() { MapSetId = mapSetId, AlignedSequenceQualifiers = new Dictionary<string, string>() };
            }

            // A complete cached copy is returned without being indexed again.
            if (requestItems == 0)
            {
                return retVal;
            }

            // Run and aligned sequence may be cached on their own under their ids, which the DAO
            // branch below writes.
            if ((requestItems & BlastHitDetails.Items.BlastRun) != 0)
            {
                retVal.BlastRun = DataStore.Get<BlastRun>(blastRunId);
                if (retVal.BlastRun != null)
                {
                    requestItems &= ~BlastHitDetails.Items.BlastRun;
                }
            }

            if ((requestItems & BlastHitDetails.Items.AlignedSequence) != 0)
            {
                retVal.AlignedSequence = DataStore.Get<BlastAlignedSequence>(alignedSequenceId);
                if (retVal.AlignedSequence != null)
                {
                    requestItems &= ~BlastHitDetails.Items.AlignedSequence;
                }
            }

            // Despite its name the dictionary holds the map set's cached map items keyed by map
            // id.
            var missingMapIds = new Dictionary<NumId, IMapItem>();
            if ((requestItems & BlastHitDetails.Items.Maps) != 0)
            {
                var list = DataStore.Get<MapItemList>(mapSetId);
                if (list != null)
                {
                    foreach (var item in list.Maps)
                    {
                        missingMapIds[item.MapId] = item;
                    }
                    // A cached map list means the map part is not sent to the DAO. Hits held
                    // already take their maps from the list; hits loaded below look theirs up.
                    if (retVal.Hits != null)
                    {
                        // Cached hits take the map items from the cached list.
                        foreach (var hit in retVal.Hits)
                        {
                            IMapItem mapItem;
                            if (hit.MapItem != null && missingMapIds.TryGetValue(hit.MapItem.MapId, out mapItem))
                            {
                                hit.MapItem = mapItem;
                            }
                        }
                    }
                    requestItems &= ~BlastHitDetails.Items.Maps; // Remove map result, since it will be loaded
                }
            }

            if (requestItems != 0)
            {
                // Only the parts still missing are sent to the DAO, together with the optional
                // items.
                var dao = BlastRunTrackDao.GetBlastHitDetails(blastRunId,
                    mapSetId, alignedSequenceId, requestItems, requestOptional);

                if (dao.BlastRun != null)
                {
                    retVal.BlastRun = dao.BlastRun;
                    DataStore.Set(dao.BlastRun.Id, dao.BlastRun);
                }

                if (dao.AlignedSequence != null)
                {
                    retVal.AlignedSequence = dao.AlignedSequence;
                    DataStore.Set(dao.AlignedSequence.Id, dao.AlignedSequence);
                }

                if(dao.AlignedSequenceQualifiers != null)
                {
                    retVal.AlignedSequenceQualifiers = dao.AlignedSequenceQualifiers;
                }

                // Loaded hits with incomplete map items take a cached map item when there is one;
                // the other map ids are gathered for one TreeStore batch.
                if (dao.Hits != null)
                {
                    var missingMaps = new List<NumId>();
                    retVal.Hits = dao.Hits;
                    if (retVal.Hits != null)
                    {
                        foreach (var hit in retVal.Hits)
                        {
                            var mapItem = hit.MapItem;
                            if (mapItem != null && mapItem.MapId.IsValid)
                            {
                                if (string.IsNullOrEmpty(mapItem.MapName) ||
                                    string.IsNullOrEmpty(mapItem.MapSetName))
                                {
                                    mapItem = DataStore.Get<MapGridViewItem>(mapItem.MapId);
                                    if (mapItem == null)
                                    {
                                        missingMaps.Add(hit.MapItem.MapId);
                                    }
                                    else
                                    {
                                        hit.MapItem = mapItem;
                                    }
                                }
                            }
                        }
                    }

                    if (missingMaps.Count > 0)
                    {
                        var missingMapItems = TreeStore.GetMapsById(missingMaps);
                        if (missingMapItems != null)
                        {
                            var missingMapDict = new Dictionary<NumId, MapGridViewItem>(missingMapItems.Count);
                            foreach (var mapItem in missingMapItems)
                            {
                                missingMapDict[mapItem.MapId] = mapItem;
                            }
                            // Only hits still lacking a map set name are replaced.
                            foreach (var hit in retVal.Hits) {
                                MapGridViewItem mapItem;
                                if (hit.MapItem != null && string.IsNullOrEmpty(hit.MapItem.MapSetName) && missingMapDict.TryGetValue(hit.MapItem.MapId, out mapItem))
                                {
                                    hit.MapItem = mapItem;
                                }
                            }
                        }
                    }
                }
            }

            // Stored with whatever parts were filled, including parts that stayed empty after the
            // DAO call.
            IndexByMapSet(mapSetId, surrogateKey, retVal);

            return retVal;
        }

        /// <summary>
        /// Cache key for aligned sequence text; equality and hash treat null strings safely, and
        /// the key string lists accession, URL and view name with empty text for null.
        /// </summary>
        public struct BlastAlignedSeqTextKey : IItemKey, IEquatable<BlastAlignedSeqTextKey>
        {
            public readonly string AlignedSeqUrl;
            public readonly string AlignedSeqViewName;
            public readonly string AlignedSeqAccession;

            public BlastAlignedSeqTextKey(string alignedSeqUrl, string alignedSeqViewName, string alignedSeqAccession)
            {
                AlignedSeqUrl = alignedSeqUrl;
                AlignedSeqViewName = alignedSeqViewName;
                AlignedSeqAccession = alignedSeqAccession;
            }

            public bool Equals(BlastAlignedSeqTextKey other)
            {
                return string.Equals(AlignedSeqUrl, other.AlignedSeqUrl) && string.Equals(AlignedSeqViewName, other.AlignedSeqViewName) && string.Equals(AlignedSeqAccession, other.AlignedSeqAccession);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return obj is BlastAlignedSeqTextKey && Equals((BlastAlignedSeqTextKey)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = (AlignedSeqUrl != null ? AlignedSeqUrl.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (AlignedSeqViewName != null ? AlignedSeqViewName.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (AlignedSeqAccession != null ? AlignedSeqAccession.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public string ToKeyString()
            {
                return $"a{AlignedSeqAccession ?? ""},u:{AlignedSeqUrl ?? ""},v:{AlignedSeqViewName ?? ""}";
            }
        }

        /// <summary>
        /// Fetches aligned sequence text once per URL, view and accession. An empty accession gives
        /// null. With a URL the DAO is tried with it, then the URL is downloaded; otherwise the
        /// view name is used through the DAO, and with neither an empty string is returned.
        /// </summary>
        public string GetBlastAlignedSequenceText([NotNull]BlastRun blastRun, [NotNull] string alignedSequenceAccession)
        {
            return LoadIfNeeded(
                                new BlastAlignedSeqTextKey(blastRun.AlignedSeqUrl, blastRun.AlignedSeqViewName, alignedSequenceAccession),
                                key =>
                                {
                                    if (String.IsNullOrEmpty(key.AlignedSeqAccession))
                                    {
                                        return null;
                                    }
                                    if (!String.IsNullOrEmpty(key.AlignedSeqUrl))
                                    {
                                        // First try to get it from internal view (faster)
                                        string seq = BlastRunTrackDao.GetAlignedSequenceText(key.AlignedSeqUrl, null,
                                            key.AlignedSeqAccession);
                                        if (seq != null)
                                        {
                                            return seq;
                                        }
                                        // The alternative is to download it from external URL
                                        return DownloadExternalSeqUrl(key.AlignedSeqUrl, key.AlignedSeqAccession);
                                    }
                                    return !String.IsNullOrEmpty(key.AlignedSeqViewName)
                                        ? BlastRunTrackDao.GetAlignedSequenceText(null, key.AlignedSeqViewName,
                                            key.AlignedSeqAccession)
                                        : String.Empty;
                                });
        }

        /// <summary>
        /// The literal %s in the URL template is replaced by the accession and the text is
        /// downloaded synchronously; network failures propagate as WebException.
        /// </summary>
        public static string DownloadExternalSeqUrl(string alignedSeqUrl, string alignedSeqAccession)
        {
            var URL = alignedSeqUrl.Replace("%s", alignedSeqAccession);
            var client = new WebClient();
            var text = client.DownloadString(URL);
            return text;
        }

        /// <summary>
        /// Wraps alignment bytes in their own type, giving them a cache slot apart from other
        /// values stored under the same HSP id.
        /// </summary>
        private struct CompressedHspAlignment
        {
            public readonly byte[] Bytes;

            public CompressedHspAlignment(byte[] bytes)
            {
                Bytes = bytes;
            }
        }

        public byte[] GetCompressedHspAlignment(NumId hspId)
        {
            return LoadIfNeeded(hspId, key => new CompressedHspAlignment(BlastRunTrackDao.GetCompressedHspAlignment(key))).Bytes;
        }

        /// <summary>
        /// Key for ORF results; equality and hash use the track id and the full range.
        /// </summary>
        private struct AnnotOrfsKey : IEquatable<AnnotOrfsKey>, IItemKey
        {
            private readonly NumId trackId;
            private readonly Interval nucRange;

            public AnnotOrfsKey(NumId trackId, [NotNull] Interval nucRange)
            {
                this.trackId = trackId;
                this.nucRange = nucRange;
            }

            public bool Equals(AnnotOrfsKey other)
            {
                return trackId.Equals(other.trackId) && nucRange.Equals(other.nucRange);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return obj is AnnotOrfsKey && Equals((AnnotOrfsKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return (trackId.GetHashCode()*397) ^ nucRange.GetHashCode();
                }
            }

            public string ToKeyString()
            {
                return trackId + ":" + nucRange.Left;
            }
        }

        /// <summary>
        /// The key string joins name, track id and the range's Left-Right, with empty bounds when
        /// there is no range.
        /// </summary>
        private struct TrackQualifierKey : IItemKey
        {
            private readonly string qualifierName;
            private readonly NumId trackId;
            private readonly Interval nucRange;

            public TrackQualifierKey([NotNull] string qualifierName, NumId trackId, [CanBeNull] Interval nucRange)
            {
                this.qualifierName = qualifierName;
                this.trackId = trackId;
                this.nucRange = nucRange;
            }

            public string ToKeyString()
            {
                return $"{qualifierName}:{trackId}:{nucRange?.Left}-{nucRange?.Right}";
            }

        }

        /// <summary>
        /// Cache wrapper for track qualifier values that carries the map set and cache category
        /// used for indexing and disk versioning. Clone deep-copies the values.
        /// </summary>
        private class CachebleAnnotationIdToQualifierData : IDiskCacheCompatible, ICloneable, IStreamSerializable, IHasCacheCategory
        {
            public AnnotQualifierValues AnnotQualifierValues { get; set; }

            public NumId MapSetId { get; }

            public string CacheCategory { get; set; }

            public CachebleAnnotationIdToQualifierData()
            {
            }

            public CachebleAnnotationIdToQualifierData(AnnotQualifierValues annotQualValues, NumId mapSetId,
                string category)
            {
                AnnotQualifierValues = annotQualValues;
                MapSetId = mapSetId;
                CacheCategory = category;
            }

            public object Clone()
            {
                return new CachebleAnnotationIdToQualifierData((AnnotQualifierValues) AnnotQualifierValues.Clone(), MapSetId, CacheCategory);
            }

            public void Compress()
            {
                AnnotQualifierValues.Compress();
            }

            public void Decompress()
            {
                AnnotQualifierValues.Decompress();
            }

            /// <summary>
            /// The values are compressed and only the compressed dictionary is written,
            /// length-prefixed; ReadBytes restores only that dictionary into a new value object.
            /// </summary>
            public void WriteBytes(Stream outputStream)
            {
                Compress();
                SerializationUtils.WriteBytesWithLengthPrefix(outputStream, AnnotQualifierValues.CompressedDictionary);
            }

            public void ReadBytes(Stream inputStream)
            {
                AnnotQualifierValues = new AnnotQualifierValues();
                byte[] compressedData = SerializationUtils.ReadBytesWithLengthPrefix(inputStream);

                AnnotQualifierValues.CompressedDictionary = compressedData;
            }
        }

        /// <summary>
        /// Key over map set, organism and genome version, compared field by field.
        /// </summary>
        private struct AnnotQualifierLinksKey : IEquatable<AnnotQualifierLinksKey>, IItemKey
        {
            public readonly NumId? MapSetId;
            public readonly NumId? OrganismId;
            public readonly int? GenomeVersion;

            public AnnotQualifierLinksKey(NumId? mapSetId, NumId? organismId, int? genomeVersion)
            {
                MapSetId = mapSetId;
                OrganismId = organismId;
                GenomeVersion = genomeVersion;
            }

            public bool Equals(AnnotQualifierLinksKey other)
            {
                return MapSetId.Equals(other.MapSetId) && OrganismId.Equals(other.OrganismId)
                                                       && GenomeVersion == other.GenomeVersion;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return obj is AnnotQualifierLinksKey && Equals((AnnotQualifierLinksKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = MapSetId.GetHashCode();
                    hashCode = (hashCode*397) ^ OrganismId.GetHashCode();
                    hashCode = (hashCode*397) ^ GenomeVersion.GetHashCode();
                    return hashCode;
                }
            }

            /// <summary>
            /// Writes m, o and v, each followed by the value or a dash when missing or invalid.
            /// </summary>
            public string ToKeyString()
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("m").Append((MapSetId != null && MapSetId.Value.IsValid) ? MapSetId.Value.ToString() : "-");
                builder.Append("o").Append((OrganismId != null && OrganismId.Value.IsValid) ? OrganismId.Value.ToString() : "-");
                builder.Append("v").Append((GenomeVersion == null) ? "-" : GenomeVersion.Value.ToString(CultureInfo.InvariantCulture));
                return builder.ToString();
            }
        }

	    /// <summary>
	    /// The key string is the name, a colon and the table filter, or the word null when there is
	    /// no filter.
	    /// </summary>
	    private struct QualifierInfoKey : IItemKey
	    {
		    private readonly string qualifierName;
		    private readonly QualifierTables? qualifierType;

		    public QualifierInfoKey([NotNull] string qualifierName, [CanBeNull] QualifierTables? qualifierType)
		    {
			    this.qualifierName = qualifierName;
			    this.qualifierType = qualifierType;
		    }

		    public string ToKeyString()
		    {
			    return qualifierName + ":" + (qualifierType?.ToString() ?? "null");
		    }
	    }

        /// <summary>
        /// Splits a gene's protein by exon: exons come through LoadAnnotProperties, the genomic
        /// fragment over the gene span through SequenceStore, and GeneCoords does the split;
        /// without sequence text an empty result is returned.
        /// </summary>
        public SplitProteinResult SplitProtein(NumId annotId)
        {
            AnnotProperties result = LoadAnnotProperties(LoadAnnotOptions.Exons, LoadAnnotOptions.None, 
                                                         annotId, null, null);
            if (result != null)
            {
                var geneAnnot = new GeneCoords(result.Exons, annotId, result.RawGenomeDnaId, result.RawMethod, result.RawCdsSpan);
                string sequenceString = SequenceStore.GetSequenceFragment(geneAnnot.GenomeDnaId, geneAnnot.Span).Sequence;
                if (sequenceString != null)
                {
                    var exonDict = geneAnnot.SplitProtein(sequenceString);
                    return new SplitProteinResult(geneAnnot, exonDict);
                }
            }
            return new SplitProteinResult();
        }

        /// <summary>
        /// Name wrapper that keeps a cached null or empty name distinct from a missing entry: such
        /// names are stored as an underscore placeholder and read back as an empty string. A real
        /// name equal to the placeholder also reads back empty.
        /// </summary>
        public struct AnnotName
        {
            private static readonly string EMPTY_NAME = "_";

            private readonly string encodedName;

            public string Name => Equals(EMPTY_NAME, encodedName) ? string.Empty : encodedName;

            public AnnotName(string name)
            {
                encodedName = string.IsNullOrEmpty(name) ? EMPTY_NAME : name;
            }
        }

        /// <summary>
        /// Struct wrapper for cached track names; its default has null names, which the cache pass
        /// treats as absent.
        /// </summary>
        private struct AnnotTrackNames 
        {
            public readonly IList<string> TrackNames;

            public AnnotTrackNames(IList<string> trackNames)
            {
                TrackNames = trackNames;
            }
        }

        /// <summary>
        /// The latest version is cached under a fixed key and indexed as a miscellaneous entry.
        /// </summary>
        [CanBeNull]
        public VersionInfo GetLatestVersion()
        {
            return LoadIfNeeded("version", 
                k => VersionDao.GetLatestVersion(),
                (k, v) => IndexMisc(k, v));
        }

		/// <summary>
		/// Gets the latest data version.
		/// </summary>
		/// <returns>The latest data version.</returns>
		/// <param name="updateDiskCache">If set to <c>true</c> update disk cache.</param>
	    [CanBeNull]
	    public DataVersionInfo GetLatestDataVersion(bool updateDiskCache = false)
	    {
		    // Loaded once under its own fixed key; the disk cache update runs inside the indexing
		    // callback.
		    return LoadIfNeeded("data_version", k => VersionDao.GetLatestDataVersion(),
			    (k, v) =>
			    {
				    IndexMisc(k, v);
				    // Update disk cache version data if non-null
				    if (updateDiskCache && DiskBackedCache != null)
				    {
					    // When asked and a disk cache is set, a null or unsupported version
					    // disables the disk cache; otherwise each data version's category string
					    // is paired with its DateModified ticks and sent to the disk cache.
					    if (v is null || !v.Supported)
					    {
						    DiskBackedCache.Disable();
						    return;
					    }
					    if (v.DataVersions != null)
					    {
						    DiskBackedCache.UpdateVersionByCategory(v.DataVersions
							    .Select(dv => new KeyValuePair<string, long>(dv.ToCacheCategoryString(), dv.DateModified.Ticks)));
					    }
				    }
			    });
	    }
		
		/// <summary>
		/// Map properties are cached per map and indexed under that map.
		/// </summary>
		public MapPropertiesInfo LoadMapProperties(NumId mapId)
	    {
		    return LoadIfNeeded(mapId, 
                                k => MapDao.LoadMapProperties(k),
                                (k, v) => IndexByMap(k, k, v));
	    }

	    /// <summary>
	    /// The translation code is cached per map as its own int slot, apart from other values
	    /// under the map id.
	    /// </summary>
	    public int GetMapTranslationCode(NumId mapId)
	    {
		    return LoadIfNeeded(mapId,
			    k => MapDao.GetMapTranslationCode(k),
			    (k, v) => IndexByMap(k, k, v)
		    );
	    }

	    /// <summary>
	    /// Loads translation code for multiple annotations. Bypasses caching.
	    /// </summary>
	    public IDictionary<NumId, int> GetMapTranslationCodeDict(ICollection<NumId> annotIds)
	    {
		    return AnnotDao.GetMapTranslationCodeDict(annotIds);
	    }

        #endregion

        /// <summary>
        /// Returns cached connector details when present, ignoring the details argument and
        /// skipping the DAO. Otherwise a clone of the argument, with an empty connector filled from
        /// the cached ribbon, goes to PlateDao, and the DAO's answer is cached.
        /// </summary>
        public TrackConnectorRibbonDetails UpdateTrackConnectorDetails(NumId trackConnectorId,
            [CanBeNull] TrackConnectorRibbonDetails details)
        {
            TrackConnectorRibbonDetails retVal;
            // With no cached entry and null details, the DAO receives null.
            if (!DataStore.TryGetValue(trackConnectorId, out retVal))
            {
                if (details != null)
                {
                    retVal = (TrackConnectorRibbonDetails)details.Clone();
                    if (retVal.Connector.IsEmpty)
                    {
                        retVal.Connector = DataStore.Get<TrackConnectorRibbon>(trackConnectorId);
                    }
                }

                retVal = PlateDao.UpdateTrackConnectorDetails(trackConnectorId, retVal);
                DataStore.Set(trackConnectorId, retVal);
            }
            return retVal;
        }
    }
}
