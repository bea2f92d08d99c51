/*
 * Keeps an in-memory, lock-guarded table of VCF file records keyed by FileKey, each holding
 * metadata, contigs, genotype lines, warnings and the parser currently working on it, plus a map
 * cache that also remembers map identifiers that were not found. Writers update the stored record
 * under the write lock and copy the resulting values or a clone back into the caller's record, so
 * callers never hold the cached instance. A record counts as busy while a parser is attached, and
 * MarkParsingComplete or MarkError detach it. Every change sets a Dirty flag that
 * GetUpdatedRecords consumes, and ListFiles returns null until UpdateFiles has populated the
 * table.
 */
namespace NorveRel.Snp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Qualara.Collections.Generic;
    using Qualara.Db;
    using Qualara.IO;
    using Qualara.Threading;
    using NorveRel.CommonModels;
    using NorveRel.Ngs;
    using NorveRel.SnpModels;
    using NorveRel.SQLite;
    using NorveRel.Tree;
    using Qualara.Common;
    using JetBrains.Annotations;

    public class VcfMetadataCache
    {
        public SQLiteDatabaseFactory SQLiteDatabaseFactory { get; set; }
        /// <summary>
        /// Guards both dictionaries and the populated flag; it is non-recursive, so code already
        /// holding it on the same thread must not call back into these methods.
        /// </summary>
        public readonly ReaderWriterLockSlim rwLock = new
            ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly LinkedDictionary<string, VcfCacheRecord> fileCache;
        /// <summary>
        /// A null value records an identifier that was looked up and not found, so MatchMaps
        /// reports it neither as found nor as remaining.
        /// </summary>
        private readonly IDictionary<MapIdentifier, MapItem> mapCache;
        /// <summary>
        /// Set by UpdateFiles; cleared by Flush, and by RemoveStaleRecords when it removes
        /// anything.
        /// </summary>
        private bool populated;

        public VcfMetadataCache() {
            fileCache = new LinkedDictionary<string, VcfCacheRecord>();
            mapCache = new Dictionary<MapIdentifier, MapItem>();
            populated = false;
        }

        /// <summary>
        /// Caller must hold the write lock. Stores a clone with the parser attached, which makes
        /// IsBusy true, and overwrites any record under the same key.
        /// </summary>
        private void Add(VcfMetaRecord vcfMeta, VcfParser parser) {
            var item = new VcfCacheRecord(vcfMeta.Clone()) {
                Parser = parser
				, Dirty = true
			};
            fileCache[vcfMeta.FileKey] = item;

            // Progress is set on the stored clone only; the caller's record keeps its own value.
            item.VcfMeta.Progress = 0;

            // Don't leave empty, "finished" records hanging around...
            if (string.IsNullOrEmpty(item.VcfMeta.Message))
                item.VcfMeta.SetMessage("Waiting...");
        }

        /// <summary>
        /// Always returns true and always creates a new parser on a fresh VcfIndexDb.sqlite
        /// database. If the file is already cached, the caller's record is replaced by a clone of
        /// the cached one and the new parser is not attached to it; otherwise the caller's record
        /// is cached together with the parser.
        /// </summary>
        public bool CreateRecordAndParser(ref VcfMetaRecord vcfMeta, out VcfParser parser) {
            using (rwLock.AcquireWrite("VcfMetadataCache.CreateRecordAndParser")) {
                if (fileCache.TryGetValue(vcfMeta.FileKey, out var item)) {
                    parser = new VcfParser(new VcfDaoParseHandler(
						SQLiteDatabaseFactory.CreateDatabase("VcfIndexDb.sqlite")));
                    vcfMeta = item.VcfMeta.Clone();
                    return true;
                }

                parser = new VcfParser(new VcfDaoParseHandler(
						SQLiteDatabaseFactory.CreateDatabase("VcfIndexDb.sqlite")));
				Add(vcfMeta, parser);
				return true;
            }
        }

        /// <summary>
        /// Busy means a parser is attached; this check reads the table without taking rwLock.
        /// </summary>
        public bool IsBusy(VcfMetaRecord vcfMeta) {
            return fileCache.TryGetValue(vcfMeta.FileKey, out var item)
                && item.Parser != null;
        }

        public IList<VcfMetaRecord> ListFiles() {
            using (rwLock.AcquireRead("VcfMetadataCache.ListFiles")) {
                // Null, not an empty list, means the table has not been populated since
                // construction or the last reset.
                return populated ? fileCache.Values.Select(v => v.VcfMeta.Clone()).ToList() : null;
            }
        }

        /// <summary>
        /// Collects genotypes from records assigned to mapSetId whose contigs all matched. allFound
        /// is true only if at least one such record exists and each of them has genotype lines
        /// loaded; with two matching records where one has Genotypes null, allFound is false but
        /// the other record's genotypes are still returned. With an empty table it returns null.
        /// </summary>
        public FetchGenotypesResult FetchGenotypesFromCache(NumId mapSetId, out bool allFound) {
            using (rwLock.AcquireRead("VcfMetadataCache.FetchGenotypesFromCache")) {
                if (fileCache.Count == 0) {
                    allFound = false;
                    return null;
                }

                allFound = fileCache.Values.Any(r => r.VcfMeta.MapSetId == mapSetId.Value && r.VcfMeta.AllContigsMatched);

                // Names that StringExtension.StringLengthComparer treats as equal are kept once,
                // and iteration follows that comparer's order.
                var nameSet = new SortedSet<string>(StringExtension.StringLengthComparer);
                var result = new FetchGenotypesResult { MapSetId = mapSetId };
                foreach (var vcfCacheRecord in fileCache.Values.Where(r => r.VcfMeta.MapSetId == mapSetId.Value && r.VcfMeta.AllContigsMatched)) {
                    if (vcfCacheRecord.Genotypes != null) 
                    {
                        var vcfMeta = vcfCacheRecord.VcfMeta;
                        foreach (var gtLine in vcfCacheRecord.Genotypes)
                        {
                            var name = gtLine.Name;
                            nameSet.Add(name);
                            
                            result.Genotypes.Add(new GenotypeItem {
                                Name = name,
                                Id = new NumId(gtLine.DnaLibraryId),
                                OriginId = vcfMeta.ToOrigin(),
                                Count = null
                            });
                        }
                    } 
                    else 
                    {
                        allFound = false;
                    }
                }

                // Takes the first n names in set order, capped at 100; with 250 names n is 100 and
                // the loop stops after the hundredth.
                var n = Math.Min(nameSet.Count, 100);
                var list = new List<string>();
                foreach (var name in nameSet) {
                    if (n-- == 0) break;
                    list.Add(name);
                }

                result.LongestGenotypeNames = list;
                return result;
            }
        }

	    /// <summary>
	    /// Returns false and stores nothing when the file is not cached; contigs, genotypes and
	    /// parser of a cached record are kept.
	    /// </summary>
	    public bool UpdateVcfMetaRecord(VcfMetaRecord vcfMeta) {
		    using (rwLock.AcquireWrite("VcfMetadataCache.UpdateVcfMetaRecord")) {
			    if (fileCache.TryGetValue(vcfMeta.FileKey, out var item)) {
				    item.VcfMeta = vcfMeta.Clone();
				    item.Dirty = true;
				    return true;
			    }
		    }
			return false;
		}


	    /// <summary>
	    /// Merges the given records: cached ones get a clone of the new metadata while keeping
	    /// contigs, genotypes and parser, and unknown ones become new records with no parser. Marks
	    /// the table populated and returns clones of every cached record, including ones absent
	    /// from the input.
	    /// </summary>
	    public IList<VcfMetaRecord> UpdateFiles(IEnumerable<VcfMetaRecord> result) {
            using (rwLock.AcquireWrite("VcfMetadataCache.ListFiles")) {
                foreach (var vcfMeta in result) {
                    if (fileCache.TryGetValue(vcfMeta.FileKey, out var item)) {
                        item.VcfMeta = vcfMeta.Clone();
                        item.Dirty = true;
                    }
                    else
                    {
                        fileCache[vcfMeta.FileKey] = new VcfCacheRecord(vcfMeta) { 
							Parser = null
							, Dirty = true
						};
                    }
                }

                populated = true;
                return fileCache.Values.Select(v => v.VcfMeta.Clone()).ToList();
            }
        }

        /// <summary>
        /// fileName is matched against FileKey, the key every other method uses; returns false if
        /// no such record exists.
        /// </summary>
        public bool Remove(string fileName) {
            using (rwLock.AcquireWrite("VcfMetadataCache.Remove")) {
                return fileCache.Remove(fileName);
            }
        }

        /// <summary>
        /// Labels each contig "mapSetName:mapName" when its Id is a key in maps, else "Not found",
        /// mutating the contig objects. Returns true only when every contig matched, so an empty
        /// sequence gives true.
        /// </summary>
        private bool JoinMaps(IEnumerable<VcfContig> contigs, IDictionary<string, MapItem> maps, string mapSetName)
        {
            var allFound = true;
            foreach (var contig in contigs) {
                if (maps.TryGetValue(contig.Id, out var map)) {
                    contig.CorrespondingMapName = $"{mapSetName}:{map.MapName}";
                }
                else
                {
                    contig.CorrespondingMapName = "Not found";
                    allFound = false;
                }
            }

            return allFound;
        }

        [CanBeNull]
        public IList<VcfContig> GetContigs(VcfMetaRecord vcfMeta) {
            VcfCacheRecord item;
            // Null means the file is not cached or its contigs are not loaded, including after
            // UpdateProgress dropped them on a contig update; otherwise clones are returned so
            // callers cannot alter the cached contigs.
            using (rwLock.AcquireUpgradeableRead("VcfMetadataCache.GetContigs")) {
                if (fileCache.TryGetValue(vcfMeta.FileKey, out item)) {
                    if (item.Contigs == null) return null;
                    return item.Contigs.Select(c => (VcfContig)c.Contig.Clone()).ToList();
                }
            }

            return null;
        }

        /// <summary>
        /// A non-null newMapSetName assigns that map set to the cached record; a null name instead
        /// copies the cached map set into the caller's record and uses it for matching. Contigs are
        /// joined only when maps is given and the map set id is valid; otherwise AllContigsMatched
        /// becomes false on both records. Returns false when the file is not cached.
        /// </summary>
        public bool UpdateContigs(VcfMetaRecord vcfMeta, IList<VcfContig> contigs, [CanBeNull] IDictionary<string, MapItem> maps, NumId newMapSetId, [CanBeNull] string newMapSetName) {
            using (rwLock.AcquireWrite("VcfMetadataCache.JoinContigs")) {
                if (!fileCache.TryGetValue(vcfMeta.FileKey, out var item)) {
                    return false;
                }

                item.Dirty = true;
                if (newMapSetName != null) {
                    item.VcfMeta.MapSetId = newMapSetId.Value;
                    item.VcfMeta.MapSetName = newMapSetName;
                }
                else
                {
                    vcfMeta.MapSetId = item.VcfMeta.MapSetId; 
                    newMapSetId = new NumId(vcfMeta.MapSetId);
                    newMapSetName = vcfMeta.MapSetName = item.VcfMeta.MapSetName;
                }

                if (maps != null && newMapSetId.IsValid) {
                    vcfMeta.AllContigsMatched = (item.VcfMeta.AllContigsMatched = JoinMaps(contigs, maps, newMapSetName));
                }
                else
                {
                    vcfMeta.AllContigsMatched = (item.VcfMeta.AllContigsMatched = false);
                }

                // The passed contig objects are wrapped as they are, including the labels JoinMaps
                // just wrote into them.
                item.Contigs = contigs.Select(c => new VcfContigRecord(c)).ToList();
                // When not all contigs matched, a busy record keeps its current message, while an
                // idle one recomputes it through SetMessage(null), for example to ASSIGN_MESSAGE
                // or CONTIGS_ASSIGN_MESSAGE.
                item.VcfMeta.SetMessage(vcfMeta.AllContigsMatched
                    ? "Ready. To visualize variants: Close this VcfManager, switch to SNPs tab, select " 
					  + item.VcfMeta.MapSetName + " MapSet and select parsed genotypes filtered by filename."
                    : (item.Parser != null ? item.VcfMeta.Message : null));
                // Passing the cached message as an override gives the caller the same text, since
                // SetMessage always leaves a non-empty message.
                vcfMeta.SetMessage(item.VcfMeta.Message);
            }
		    return vcfMeta.AllContigsMatched;
        }

        /// <summary>
        /// Return null if not available
        /// </summary>
        public IList<GenotypeLine> GetGenotypeNames(VcfMetaRecord vcfMeta) {
            using (rwLock.AcquireUpgradeableRead("VcfMetadataCache.GetGenotypes")) {
                // Returns a new list over the same GenotypeLine objects, or null when the file or
                // its genotypes are not cached.
                return fileCache.TryGetValue(vcfMeta.FileKey, out var item)
                    && item.Genotypes != null ? item.Genotypes.ToList() : null;
            }
        }

		/// <summary>
		/// Update progress
		/// </summary>
		/// <returns>true if contig genotype names should be reloaded</returns>
		public bool UpdateProgress(VcfMetaRecord vcfMeta, ParseProgress pp) {
            // Also returns false when the file is not cached.
            var reGetContigGenotypeNames = false;
            using (rwLock.AcquireWrite("VcfMetadataCache.UpdateProgress")) {
                if (!fileCache.TryGetValue(vcfMeta.FileKey, out var item))
                    return false;

				item.Dirty = true;

				// On completion the current message is passed back in as an override, so it stays
				// unless it is empty; progress null marks the record as no longer in progress.
				if (pp.Complete) {
                    item.VcfMeta.Progress = null;
                    item.VcfMeta.SetMessage(item.VcfMeta.Message);
                }
                else
                {
                    item.VcfMeta.Progress = pp.ProgressPct;
                    if (pp.Message != null) 
						item.VcfMeta.SetMessage(pp.Message);
                }

                // Cached contigs are dropped so GetContigs returns null until UpdateContigs stores
                // new ones, and the return value tells the caller to reload them.
                if (pp.ContigUpdated) {
                    item.Contigs = null;
                    reGetContigGenotypeNames = true;
                }

                // The count is an increment added to the running total; zero or negative values
                // are ignored.
                if (pp.UpdatedContigSnpCount > 0) {
                    item.VcfMeta.SnpCount += pp.UpdatedContigSnpCount;
                }

                // Warnings accumulate across progress calls in a set created on first use.
                if (pp.Warnings != null) {
                    if (item.Warnings == null) item.Warnings = new LinkedSet<FileParseMessage>();
                    item.Warnings.AddRange(pp.Warnings);
                }

                // Only progress, message and SNP count are copied back to the caller's record.
                vcfMeta.Progress = item.VcfMeta.Progress;
                vcfMeta.SetMessage(item.VcfMeta.Message);
                vcfMeta.SnpCount = item.VcfMeta.SnpCount;
            }

            return reGetContigGenotypeNames;
        }

        /// <summary>
        /// Detaches the parser and ends the progress, so the record is no longer busy. With an
        /// exception, the message becomes "ERROR: " plus its text; without one, it is "ERROR".
        /// </summary>
        public bool MarkError(VcfMetaRecord vcfMeta, Exception exception) {
            using (rwLock.AcquireWrite("VcfMetadataCache.MarkError")) {
                if (!fileCache.TryGetValue(vcfMeta.FileKey, out var item))
                    return false;

				item.Dirty = true;
                item.Parser = null;
                item.VcfMeta.Progress = null;
                // Without an exception, any exception stored earlier stays on the cached record,
                // while the caller's Exception is set to null.
                if (exception != null)
                {
                    item.VcfMeta.Exception = exception;
                    item.VcfMeta.SetMessage(null);
                }
                else
                {
                    item.VcfMeta.SetMessage("ERROR");
                }

                vcfMeta.SetMessage(item.VcfMeta.Message);
                vcfMeta.Exception = exception;
            }

            return true;
        }

        /// <summary>
        /// Detaches the parser and clears progress, then recomputes the message from state, so an
        /// earlier exception, a missing map set or unmatched contigs take precedence over "Ready".
        /// The caller's record is replaced by a clone; nothing happens if the file is not cached.
        /// </summary>
        public void MarkParsingComplete(ref VcfMetaRecord vcfMeta) {
            using (rwLock.AcquireWrite("VcfMetadataCache.MarkParsingComplete")) {
                if (!fileCache.TryGetValue(vcfMeta.FileKey, out var item ))
                    return;

                item.Dirty = true;
                item.VcfMeta.Progress = null;
                item.VcfMeta.SetMessage(null);
                item.Parser = null;
                vcfMeta = item.VcfMeta.Clone();
            }
        }

        public void UpdateGenotypes(VcfMetaRecord vcfMeta, IList<GenotypeLine> list) {
            using (rwLock.AcquireWrite("VcfMetadataCache.GetGenotypes_update")) {
                if (!fileCache.TryGetValue(vcfMeta.FileKey, out var item))
					return;

				item.Dirty = true;
                // A copy of the list is stored, so later changes to the caller's list do not reach
                // the cache.
                item.Genotypes = list.ToList();
            }
        }

        /// <summary>
        /// Splits identifiers into maps already cached and identifiers never looked up. For A
        /// cached with a map, B cached as not found and C unknown, it returns {A} with
        /// remainingIdentifiers [C].
        /// </summary>
        public IDictionary<MapIdentifier, MapItem> MatchMaps(IList<MapIdentifier> identifiers, out IList<MapIdentifier> remainingIdentifiers)
        {
            var existingMaps = new Dictionary<MapIdentifier, MapItem>();
            remainingIdentifiers = new List<MapIdentifier>();
            using (rwLock.AcquireRead("VcfMetadataCache.MatchMaps")) {
                foreach (var identifier in identifiers) {
                    if (mapCache.TryGetValue(identifier, out var mapItem)) {
                        if (mapItem != null) 
                            existingMaps[identifier] = mapItem;
                    }
                    else
                    {
                        remainingIdentifiers.Add(identifier);
                    }
                }
            }

            return existingMaps;
        }

		/// <summary>
		/// Returns false, with busy false, when the file is not cached or already has this map set.
		/// Otherwise it assigns the map set, sets the message to "Working...", reports in busy
		/// whether a parser is attached and replaces the caller's record with a clone.
		/// </summary>
		public bool UpdateMapSetForVcf(ref VcfMetaRecord vcfMeta, NumId newMapSetId, string newMapSetName, out bool busy) {
            // These are writes made under the write lock.
            using (rwLock.AcquireWrite("VcfMetadataCache.MatchMaps")) {
                busy = false;
                if (!fileCache.TryGetValue(vcfMeta.FileKey, out var item)) {
                    return false;
                }

                if (item.VcfMeta.MapSetId == newMapSetId.Value) {
                    return false;
                }
				busy = item.Parser != null;
                item.VcfMeta.MapSetId = newMapSetId.Value;
                item.VcfMeta.MapSetName = newMapSetName;
                item.VcfMeta.SetMessage("Working...");
				item.Dirty = true;
				vcfMeta = item.VcfMeta.Clone();
				return true;
            }
        }

        /// <summary>
        /// Stores each map found and records null for every requested identifier missing from
        /// dbMaps, so later MatchMaps calls treat it as known to be absent.
        /// </summary>
        public void UpdateMatchedMaps(IList<MapIdentifier> requestedIdentifiers, IDictionary<MapIdentifier, MapItem> dbMaps) {
            using (rwLock.AcquireWrite("VcfMetadataCache.UpdateMatchedMaps")) {
                foreach (var map in dbMaps) {
                    mapCache[map.Key] = map.Value;
                }

                foreach (var identifier in requestedIdentifiers.Where(id => !dbMaps.ContainsKey(id))) {
                    mapCache[identifier] = null;
                }
            }
        }

        /// <summary>
        /// Clear all cached VCF data records and all cached maps
        /// </summary>
        /// <returns>true if there was data</returns>
        public bool Flush()
        {
	        bool hadData;
            using (rwLock.AcquireWrite("VcfMetadataCache.Flush"))
            {
	            hadData = fileCache.Count > 0;
                fileCache.Clear();
                mapCache.Clear();
                // ListFiles returns null until UpdateFiles runs again.
                populated = false;
            }
            return hadData;
        }

        /// <summary>
        /// Remove 'todo' and 'done' items
        /// </summary>
        public bool RemoveStaleRecords()
        {
            bool modified = false;
            using (rwLock.AcquireWrite("VcfMetadataCache.RemoveStaleRecords"))
            {
                // Iterates over a snapshot so entries can be removed; every record without a
                // parser is removed, whether it was never parsed or has finished.
                foreach (var r in fileCache.ToList()) {
                    if (r.Value.Parser == null) {
                        fileCache.Remove(r.Key);
                        modified = true;
                    }
                }

                // ListFiles then returns null until the next UpdateFiles.
                if (modified) populated = false;
            }

            return modified;
        }

        /// <summary>
        /// Returns a snapshot of each record changed since the last call and clears its Dirty flag,
        /// which is why it takes the write lock; a record is reported again only after another
        /// change.
        /// </summary>
        public IList<VcfUpdate> GetUpdatedRecords()
        {
            var updates = new List<VcfUpdate>();

            using (rwLock.AcquireWrite("VcfMetadataCache.GetUpdatedRecords"))
            {
                foreach (var rec in fileCache.Values) {
                    if (!rec.Dirty) continue;
                    rec.Dirty = false;

                    // Parts are cloned element by element, and missing parts become empty
                    // collections rather than null.
                    var contigs = rec.Contigs != null
                        ? rec.Contigs.Select(c => (VcfContig)c.Contig.Clone()).ToList()
                        : new List<VcfContig>();

                    var genotypes = rec.Genotypes != null 
                        ? rec.Genotypes.Select(g => (GenotypeLine)g.Clone()).ToList()
                        : new List<GenotypeLine>();

                    var warnings = rec.Warnings != null
                        ? new LinkedSet<FileParseMessage>(rec.Warnings.Select(w => (FileParseMessage)w.Clone()))
                        : new LinkedSet<FileParseMessage>();

                    updates.Add(new VcfUpdate(rec.VcfMeta.Clone(), contigs, genotypes, warnings));
                }
            }

            return updates;
        }
    }

    /// <summary>
    /// One cache entry: a non-null Parser means a parse is in progress, null Contigs means not
    /// loaded or invalidated, and Dirty marks a change not yet collected by GetUpdatedRecords.
    /// </summary>
    internal class VcfCacheRecord
    {
        public VcfMetaRecord VcfMeta;
        public IList<VcfContigRecord> Contigs;
        public IList<GenotypeLine> Genotypes;
        public VcfParser Parser;
        public IList<FileParseMessage> Warnings;
        public bool Dirty;
        public bool Deleted;

        public VcfCacheRecord(VcfMetaRecord vcfMeta)
        {
            VcfMeta = vcfMeta;
            Contigs = null;
            Genotypes = null;
            Parser = null;
            Warnings = null;
            Dirty = true;
            Deleted = false;
        }
    }

    /// <summary>
    /// Wraps a contig stored by UpdateContigs; GetContigs and GetUpdatedRecords hand out clones of
    /// Contig.
    /// </summary>
    internal class VcfContigRecord
    {
        public VcfContig Contig;
        public readonly IDictionary<long, long> PairIds;
        public readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public VcfContigRecord(VcfContig contig) {
            Contig = contig;
            PairIds = new Dictionary<long, long>();
        }
    }
}
