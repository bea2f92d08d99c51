using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.DataStore;
using NorveRel.Session;
using NorveRel.Storage;
using NorveRel.Tree;
using EvvoLia;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Cache;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Sequence {
   public class SequenceStore : CacheBackedStore {
      private const string GC_AVAILABILITY_KEY = "GcAvailable";

      public TreeStore TreeStore { get; set; }

      public SequenceDaoFactory SequenceDaoFactory { get; set; }

      public ISequenceGcDao SequenceGcDao { get; set; }

      [UsedImplicitly]
      public ISessionLogger Logger { get; set; }

      /// <summary>
      /// Failures are not thrown. They are returned in the Exception field of the result, so
      /// callers must check it.
      /// </summary>
      public SequenceFragments GetSequenceFragments(NumId genomeDnaId, ICollection<Interval> intervals, int overhead = 0) {
         try {
            ISequenceDao seqDao = GetSequenceDao(genomeDnaId);
            if (seqDao == null || !seqDao.IsAvailable) {
               throw new InvalidOperationException(
                  $"Dao for genome dna id {genomeDnaId} is not available.");
            }

            var fragments = seqDao.GetSequenceFragments(genomeDnaId, intervals, overhead);

            return new SequenceFragments(fragments);
         } catch (Exception ex) {
            return new SequenceFragments(ex);
         }
      }

      /// <summary>
      /// Retrieve sequence fragment for a given genome_dna_id and interval.
      /// </summary>
      public virtual SequenceFragment GetSequenceFragment(NumId genomeDnaId, Interval interval) {
         try {
            ISequenceDao seqDao = GetSequenceDao(genomeDnaId);
            if (seqDao == null || !seqDao.IsAvailable) {
               throw new DaoNotAvailableException(
                  $"Unable to retrieve sequence for genome dna id {genomeDnaId}. DAO is not available.");
            }

            var fragment = seqDao.GetSequenceFragment(genomeDnaId, interval);

            return new SequenceFragment(fragment);
         } catch (Exception ex) {
            return new SequenceFragment(ex);
         }
      }

      /// <summary>
      /// Retrieve sequence fragment for a given map_id and interval.
      /// </summary>
      public SequenceFragment GetDnaFragment(NumId mapId, Interval nucSpan) {
         // Only the first map found for the id is used.
         var maps = TreeStore.GetMapsById(new[] { mapId });
         if (maps == null || maps.Count == 0) {
            return new SequenceFragment(new ArgumentException(
               $"No maps found for map id {mapId.Value}"));
         }

         return GetSequenceFragment(maps[0].GenomeDnaId, nucSpan);
      }

      /// <summary>
      /// Retrieve sequence fragment from cache or db. 
      /// Return fragment with the specified bp filler where no sequence data exists,
      /// for example intervals outside chromosome boundaries or involving line spacers.
      /// </summary>
      public string GetPaddedDnaFragment(NumId mapId, Interval nucSpan, [CanBeNull] Interval preloadedNucSpan,
         [CanBeNull] string preloadedDirectSeq, char filler = 'n') {
         if (nucSpan == null) {
            throw new ArgumentNullException(nameof(nucSpan));
         }

         // Offsets below assume forward coordinates, so a reversed span is refused rather than
         // converted.
         if (!nucSpan.IsValid || nucSpan.Ori == ORI.OPP) {
            throw new ArgumentException("nucSpan must be valid and in DIR orientation", nameof(nucSpan));
         }

         IList<Interval> toFetch = null;
         IList<KeyValuePair<Interval, string>> fetched = null;

         // if potentially available, check whether we can satisfy part/whole of request from memory
         if (preloadedNucSpan != null && preloadedNucSpan.IsValid && preloadedDirectSeq != null &&
             preloadedNucSpan.Length == preloadedDirectSeq.Length) {
            // A preloaded sequence whose length differs from its span is ignored, since the
            // offsets into it would not line up.
            if (preloadedNucSpan.Equals(nucSpan)) {
               return preloadedDirectSeq;
            }

            Interval overlap = preloadedNucSpan.Intersection(nucSpan);
            if (overlap != null && overlap.IsValid) {
               // some or all of what we need could be in preloaded seq
               toFetch = nucSpan.Minus(preloadedNucSpan).ToArray();
               // Offset into the preloaded string. Example: preloaded Left 100 and overlap Left
               // 130 give a substring starting at index 30.
               string inMemory = preloadedDirectSeq.Substring(overlap.Left - preloadedNucSpan.Left, overlap.Length);
               if (toFetch.Count == 0) {
                  return inMemory;
               }

               fetched = new List<KeyValuePair<Interval, string>> {
                  new KeyValuePair<Interval, string>(overlap, inMemory)
               };
            } else {
               // no overlap, have to fetch all
               toFetch = new[] { nucSpan };
            }
         } else {
            // no in-memory data, have to fetch all
            toFetch = new[] { nucSpan };
         }


         // Fetched pieces may not cover nucSpan. Gaps are later filled with filler so the result
         // always has nucSpan.Length characters.
         int padding = 0;
         var result = new StringBuilder();
         if (toFetch != null && toFetch.Count > 0) {
            var maps = TreeStore.GetMapsById(new[] { mapId });
            if (maps == null || maps.Count == 0) {
               throw new ArgumentException($"No maps found for map id {mapId}");
            }

            ISequenceDao dao = GetSequenceDao(maps[0].GenomeDnaId);

            if (dao == null) {
               throw new QualaraException(
                  $"Could not find any DAO to load the sequence for map {mapId}");
            }

            if (!dao.IsAvailable) {
               throw new DaoNotAvailableException(
                  $"Found a DAO to load the sequence for map {mapId} but it was offline");
            }

            // The DAO may return nothing, or only some of the requested intervals. Missing pieces
            // become padding.
            var seqFragments = dao.GetDirectSequenceFragments(maps[0].GenomeDnaId, toFetch);
            if (seqFragments != null) {
               if (fetched == null) {
                  fetched = seqFragments.ToList();
               } else {
                  fetched.AddRange(seqFragments);
               }
            }
         }

         // copy sequences in fetched ordered by interval order, padding where missing
         if (fetched != null && fetched.Count > 0) {
            // Sorting by Left is needed because the padding arithmetic assumes pieces are appended
            // left to right.
            fetched.Sort((p1, p2) => p1.Key.Left.CompareTo(p2.Key.Left));
            foreach (var pair in fetched) {
               Interval frag = pair.Key;
               if (frag != null && frag.IsValid) {
                  // The gap is the piece's offset within nucSpan minus what is already written.
                  // Example: nucSpan Left 100, piece Left 120, 10 chars written gives 10 filler
                  // chars.
                  padding = frag.Left - nucSpan.Left - result.Length;
                  if (padding > 0) {
                     result.Append(filler, padding);
                  }

                  result.Append(pair.Value);
               }
            }
         }

         // pad any remaining length
         padding = nucSpan.Length - result.Length;
         if (padding > 0) {
            result.Append(filler, padding);
         }

         return result.ToString();
      }

      /// <summary>
      /// Retrieve genome_dna_id length. Might get it from the sequence info (fast) or 
      /// the underlying sequence source (slower).
      /// </summary>
      public virtual GenomeDnaLength GetGenomeDnaLength(NumId genomeDnaId) {
         // The length from sequence info is used without caching. Only the slower DAO path goes
         // through the cache.
         SequenceInfo info = GetSequenceInfo(genomeDnaId);
         if (info != null) {
            return new GenomeDnaLength(info.SequenceLength);
         }

         var key = new GenomeDnaIdKey(genomeDnaId);
         // GetSequenceDao may return null. The resulting exception is caught here and returned as
         // the length's Exception, with Length set to -1.
         return LoadIfNeeded(key, k => {
            try {
               ISequenceDao seqDao = GetSequenceDao(key.GenomeDnaId);
               return new GenomeDnaLength(seqDao.GetSequenceLength(key.GenomeDnaId));
            } catch (Exception ex) {
               return new GenomeDnaLength(ex);
            }
         }, (k, v) => {
            // Failed lookups are never cached, so a later call retries.
            if (v.Exception != null) {
               // an error, don't cache
               return;
            }

            MapGridViewItem map = DataStore.Get<GenomeDnaIdKey, MapGridViewItem>(k);
            if (map == null) {
               // couldn't find map for this genome - store in misc area
               IndexMisc(key, v);
            } else {
               IndexByMap(map.MapId, k, v);
            }
         });
      }

      public bool CheckIsGcAvailable() {
         // The cached flag stays until it is evicted. IsGcAvailable below returns null until this
         // has run once.
         return LoadIfNeeded(GC_AVAILABILITY_KEY, k => SequenceGcDao.IsGcAvailable);
      }

      public bool? IsGcAvailable() {
         if (DataStore.TryGetValue(GC_AVAILABILITY_KEY, out bool gcAvailable)) {
            return gcAvailable;
         }

         return null;
      }

      public GcHistogram GetGcContent(NumId genomeDnaId) {
         return LoadIfNeeded(GetKeyForGc(genomeDnaId), key => {
            GcHistogram histo = null;
            try {
               histo = SequenceGcDao.GetGcContent(genomeDnaId);
            } catch (Exception ex) {
               Logger?.LogError($"Failed to get gc content for gdna {genomeDnaId}", ex);
            }

            // On failure an empty histogram is cached, so the error is not retried while that
            // entry lives.
            return histo ?? new GcHistogram();
         });
      }

      private IItemKey GetKeyForGc(NumId genomeDnaId) {
         return new KeyList(new List<object> { "GcContent", genomeDnaId });
      }

      public ICollection<GcHistogramWithIds> GetGcHistogramsForMapSet(NumId mapSetId, bool loadHeadersOnly) {
         return LoadIfNeeded(new KeyList(new List<object> { "MapSetGcContent", mapSetId, loadHeadersOnly }), key => {
            ICollection<GcHistogramWithIds> histos;
            histos = SequenceGcDao.LoadGcHistogramsForMapSet(mapSetId, loadHeadersOnly);
            
            if (histos != null) {
               // Each loaded histogram is also stored under its per-genome key, so GetGcContent
               // hits the cache later.
               foreach (GcHistogramWithIds item in histos.Where(x => x.Histogram?.Histogram != null)) {
                  DataStore.Set(GetKeyForGc(item.GenomeDnaId),item.Histogram);
               }

               return histos;
            }

            return new List<GcHistogramWithIds>();
         });
      }

      /// <summary>
      /// Retrieve dao for a given genome_dna_id.
      /// </summary>
      private ISequenceDao GetSequenceDao(NumId genomeDnaId) {
         // GetSequenceInfo throws when no map exists, so this path never returns null for that
         // reason.
         return SequenceDaoFactory.GetStorageHandler(GetSequenceInfo(genomeDnaId));
      }

      /// <summary>
      /// Retrieve map info for a given genome_dna_id.
      /// </summary>
      private MapGridViewItem GetMap(NumId genomeDnaId) {
         if (TreeStore == null) {
            throw new InvalidOperationException("TreeStore not initialized.");
         }

         var itemList = TreeStore.GetMapsByGenomeDnaId(new[] { genomeDnaId });
         // Throws instead of returning null when the id has no maps. The first map wins if there
         // are several.
         if (itemList == null || itemList.Maps.Count == 0) {
            throw new ArgumentException(
               $"Unable to find sequence in database: genomeDnaId = {genomeDnaId}");
         }

         return itemList.Maps[0];
      }

      /// <summary>
      /// Retrieve sequence info for a given genome_dna_id.
      /// </summary>
      private SequenceInfo GetSequenceInfo(NumId genomeDnaId) {
         return GetMap(genomeDnaId).SequenceInfo;
      }

      public static SequenceStore CreateFromFactory(IQualaraDbFactory factory, StorageMapping mapping = null) {
         IObjectCache cache = new GenericCache();
         CacheDataStore dataStore = new CacheDataStore(cache);
         // The tree store and the sequence store share one cache instance.
         DelegatingIndexedDataStore indexedDataStore = new DelegatingIndexedDataStore(dataStore, 100);
         ExternalMapMatchStrategy mapMatchStrategy = new ExternalMapMatchStrategy();
         QualaraDbMapDao mapDao = new QualaraDbMapDao {
            QualaraDbFactory = factory,
            Strategy = mapMatchStrategy
         };
         TreeStore treeStore = new TreeStore {
            MapDao = mapDao,
            Strategy = mapMatchStrategy,
            DataStore = dataStore,
            IndexedDataStore = indexedDataStore
         };

         SequenceDaoFactory seqDaoFactory = new SequenceDaoFactory { StorageMapping = mapping };
         seqDaoFactory.RegisterStorage(StorageType.Database, si => new CrsDbSequenceDao {
            QualaraDbFactory = factory
         });
         seqDaoFactory.RegisterStorage(StorageType.Filesystem,
            si => new FileSequenceDao(si.StorageConfig, null));

         return new SequenceStore {
            SequenceDaoFactory = seqDaoFactory,
            TreeStore = treeStore,
            DataStore = dataStore,
            IndexedDataStore = indexedDataStore,
         };
      }

      /// <summary>
      /// Load the sequences corresponding to the given annotations, retaining only the exons indicated in the gene info.
      /// Returned sequences will be in direction of the given annotation.
      /// </summary>
      /// <param name="annots"> Collection of annotations to load </param>
      /// <param name="lenient">
      /// if true, the data load will continue despite some errors. 
      /// If logger is non-null, errors will be reported, otherwise ignored silently.
      /// </param>
      /// <param name="logger">used to report load issues if lenient is true</param>
      /// <param name="reportProgress">called with number of sequences loaded so far</param>
      /// <returns>an enumeration of annotations and dna sequences</returns>
      public IEnumerable<KeyValuePair<GeneCoords, string>> GetAnnotUnsplicedSeqs(ICollection<GeneCoords> annots, bool lenient = false, IErrorLogger logger = null, Action<int> reportProgress = null) {
         // need to process by gdna; used to be the case that sequences would be loaded one at a time,
         // but this is an efficiency issue for chroms case.
         var dnaToAnnot = new MultiDictionary<NumId, GeneCoords>();
         // Annotations are grouped by genome DNA id so each sequence region is loaded once per
         // contig, not once per annotation.
         foreach (GeneCoords annot in annots) {
            dnaToAnnot.Add(annot.GenomeDnaId, annot);
         }

         int count = 0;

         foreach (KeyValuePair<NumId, IList<GeneCoords>> pair in dnaToAnnot) {
            NumId dnaId = pair.Key;
            IList<GeneCoords> dnaAnnots = pair.Value;

            // Annotations sorted by Left let the inner loop stop at the first one past a contig's
            // right edge.
            dnaAnnots.Sort((x, y) => x.Span.Left - y.Span.Left);

            // figure out spans of chromosome sequence we need; conjoined gdnas will be cut at the interface
            var contigs = GdnaDao.CalculateDnaContigs(dnaAnnots, 10000);
            contigs.Sort((x, y) => x.Left.CompareTo(y.Left));

            foreach (Interval span in contigs) {
               // A contig that extends below zero is clamped to start at 0 before it is requested.
               if (span.Start < 0) {
                  // going over edge of chrom to the left, adjust to request sequence from the 'start'
                  span.Start = 0;
               }

               // ask for the contiguous sequence we need to deal with these annots
               SequenceFragment seqResult = GetSequenceFragment(dnaId, span);
               if (seqResult.Exception != null) {
                  ThrowIfNeeded(
                     $"Error loading sequence for GENOME_DNA_ID: {dnaId}, span: {span}, {seqResult.Exception.FullMessage()}", 
                     seqResult.Exception, lenient, logger);
                  // In lenient mode a failed contig is skipped and the remaining contigs are still
                  // loaded. Results already yielded stay with the caller.
                  continue;
               }

               string seq = seqResult.Sequence;
               if (seq == null) {
                  ThrowIfNeeded($"Could not find sequence for GENOME_DNA_ID: {dnaId}, span: {span}", null, lenient, logger);
                  continue;
               }

               foreach (GeneCoords annot in dnaAnnots) {
                  Interval absSpan = annot.Span.ToOri(ORI.DIR);
                  // In lenient mode this only logs, and the annotation is still checked for
                  // containment below.
                  if (annot.Span.Start < 0) {
                     ThrowIfNeeded(
                        $"Annotations found outside of loaded sequence span on GENOME_DNA {dnaId}: span was {span}, but ANNOT_ID {annot.GeneNo} was {absSpan}", 
                        null, lenient, logger);
                  }
                  // Stopping here relies on the Left sort above. Annotations that cross a contig
                  // boundary are never yielded.
                  if (annot.Span.Left > span.Right) {
                     // this annot belongs to a different contig
                     break;
                  }

                  if (span.Contains(absSpan)) {
                     // this annot belongs to this contig
                     string annotSeq = seq.Substring(absSpan.Start - span.Start, absSpan.Length);
                     if (!annot.Span.IsDir) {
                        // Reverse-strand annotations are returned in their own direction.
                        annotSeq = Dna.Complement(annotSeq);
                     }

                     yield return new KeyValuePair<GeneCoords, string>(annot, annotSeq);

                     count++;
                  }
               }
            }

            // Progress is reported once per genome DNA id, with the running total across all ids.
            reportProgress?.Invoke(count);
         }
      }

      /// <summary>
      /// In lenient mode a null logger swallows the error silently.
      /// </summary>
      private static void ThrowIfNeeded(string msg, Exception innerException, bool lenient, IErrorLogger logger) {
         if (lenient) {
            logger?.LogError(msg, innerException);
         } else {
            throw new QualaraException(msg, innerException);
         }
      }
   }

   public struct GenomeDnaLength {
      public readonly int Length;
      public readonly Exception Exception;

      public GenomeDnaLength(int length) {
         Length = length;
         Exception = null;
      }

      public GenomeDnaLength(Exception ex) {
         // -1 marks failure. Check Exception rather than relying on Length.
         Length = -1;
         Exception = ex;
      }
   }

   public struct SequenceFragment {
      public readonly string Sequence;
      public readonly Exception Exception;

      public SequenceFragment(string sequence) {
         Sequence = sequence;
         Exception = null;
      }

      public SequenceFragment(Exception ex) {
         Sequence = null;
         Exception = ex;
      }
   }

   public struct SequenceFragments {
      public readonly ICollection<KeyValuePair<Interval, string>> Fragments;

      public readonly Exception Exception;

      public SequenceFragments(ICollection<KeyValuePair<Interval, string>> fragments) {
         Fragments = fragments;
         Exception = null;
      }

      public SequenceFragments(Exception ex) {
         Fragments = null;
         Exception = ex;
      }
   }
}
