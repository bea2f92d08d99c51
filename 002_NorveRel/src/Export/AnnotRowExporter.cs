/*
 * Exports gene annotation rows, one per annotation, by splitting requested columns into basic,
 * qualifier and sequence groups and giving each group its own cursor that builds its SQL through
 * AnnotExportQuery. Analysis columns are routed to the sequence cursor, which gathers a row's
 * exons and then loads genomic DNA to derive spliced sequence, CDS, protein, flanks, lengths and
 * complexity. Names and annotation ids are turned into AnnotExportRowKey values (genome DNA id,
 * left edge, annotation id), by a fast search service when one is available and otherwise by
 * database queries. Two schema checks are computed once per process and cached in static fields
 * shared by every instance. SequenceStore and QualaraDbFactory must be set before cursors are
 * created, because their setters forward the values to the sequence loader factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Threading;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Common;
using EvvoLia;
using EvvoLia.Sequence;
using EvvoLia.Annotation;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Sequence;
using NorveRel.Qualifier;
using NorveRel.Annot;
using NorveRel.Export.QueryBuilder;
using NorveRel.Session;

namespace NorveRel.Export
{
    /// <summary>
    /// Row exporter for annotation rows; the base RowExporter drives it through the column, cursor
    /// and name resolution overrides below.
    /// </summary>
    public class AnnotRowExporter : RowExporter
    {
        /// <summary>
        /// Reads the cdna_flg of one annotation method; GetDynamicColumns uses the result to decide
        /// whether CdsStart and CdsEnd are offered.
        /// </summary>
        private static readonly string CDNA_TRACK_QUERY = "select cdna_flg from gdna_annot_method where method = :method".Trim();
        private SequenceStore sequenceStore;
        private IQualaraDbFactory qualaraDbFactory;
        private readonly DbAnnotSequenceLoaderFactory annotSequenceLoaderFactory;
        /// <summary>
        /// Cancellation is polled when the per-chunk row counter is a multiple of this value, so at
        /// rows 0, 50, 100 and so on.
        /// </summary>
        private const int CHECK_STATUS_RECORDS = 50;
        /// <summary>
        /// lft is the smaller of start and end, so the key uses the left edge whatever the strand,
        /// and rows come back in the same genome, left, id order as the row keys.
        /// </summary>
        private const string SEARCH_BY_ANNOT_ID_QUERY = @"select annot_id, least(annot_start, annot_end) as lft, ga.genome_dna_id from gdna_annot ga
         where annot_id in (:annotIds<list(numid)>) order by ga.genome_dna_id, lft, annot_id";
        /// <summary>
        /// Compares lower-cased qualifier values with the keywords, which ResolveNamesDb
        /// lower-cases first. Every matching qualifier is returned, not only gene-name qualifiers;
        /// ResolveNamesDb filters them afterwards by organism config.
        /// </summary>
        private const string SEARCH_BY_GENE_NAME_QUERY = @"select /*+ first_rows */ distinct mm.map_set_id, ga.annot_id, gaq.qualifier, gaq.value as gene_name, annot_start, annot_end, ga.genome_dna_id
         from gdna_annot ga, mk_map mm, genbank_annot_qualifier gaq
         where ga.genome_dna_id = mm.genome_dna_id
         and gaq.annot_id = ga.annot_id
         and lower(gaq.value) in (:keywords<list(string)>)
         order by mm.map_set_id";

        /// <summary>
        /// Static tri-state caches shared by all instances: null means the check has not run, and
        /// after the first run the stored value is reused for the rest of the process.
        /// </summary>
        private static bool? storageConfigExists;
        private static bool? canLoadByTrackId;
        /// <summary>
        /// Each cache has its own lock, so one check never waits on the other.
        /// </summary>
        private static readonly object storageConfigLock = new object();
        private static readonly object canLoadByTrackIdLock = new object();

        /// <summary>
        /// The setter also passes the store to the loader factory, so loaders created afterwards in
        /// DoCreateCursor read from the same store.
        /// </summary>
        public SequenceStore SequenceStore
        {
            get => sequenceStore;
            set {
                sequenceStore = value;
                annotSequenceLoaderFactory.SequenceStore = value;
            }
        }
        public NorveRel.DataStore.PropertyStore PropertyStore { get; set; }
        public SearchManager SearchManager { get; set; }
        public ISessionLogger SessionLogger { get; set; }

        /// <summary>
        /// Like SequenceStore, the factory is forwarded to the sequence loader factory so its
        /// loaders open connections through the same factory.
        /// </summary>
        public override IQualaraDbFactory QualaraDbFactory {
            get => qualaraDbFactory;
            set {
                qualaraDbFactory = value;
                annotSequenceLoaderFactory.QualaraDbFactory = value;
            }
        }

        public IAnnotSequenceLoaderFactory AnnotSequenceLoaderFactory {
            get => annotSequenceLoaderFactory;
        }

        /// <summary>
        /// Maps columns to their SQL column names; a new dictionary is built on every read.
        /// </summary>
        protected override IDictionary<IExportDataColumn, string> SpecificColumnSqlNames => new Dictionary<IExportDataColumn, string> {
            { ANNOT_ID_FIELD, "annot_id" },
            { STRAND_FIELD, "strand" },
            { CDS_START_FIELD, "cds_start" },
            { CDS_END_FIELD, "cds_end" },
        };

        public override IList<IExportDataColumn> GetAllInternalColumns()
        {
            return new List<IExportDataColumn> {
                ANNOT_ID_FIELD
            };
        }

        /// <summary>
        /// When a row inherits from the previous row, only its qualifier, sequence and analysis
        /// fields are merged; basic fields are kept.
        /// </summary>
        protected override void CopySecondaryFieldValues(IIndexedRow exportRow, IIndexedRow previousRow)
        {
            exportRow.MergeFieldsByCategory(previousRow, ExportDataColumnCategory.QUALIFIER, ExportDataColumnCategory.SEQUENCE, ExportDataColumnCategory.ANALYSIS);
        }

        /// <summary>
        /// Each column property builds a new ExportDataColumn on every access, so code that matches
        /// columns, such as the object.Equals check in DoCreateCursor or the row indexer in
        /// FinishRow, relies on the column's own equality rather than on reference identity.
        /// </summary>
        public static IExportDataColumn ANNOT_ID_FIELD => new ExportDataColumn("AnnotId", ExportDataColumnCategory.BASIC, typeof(NumId), true, false);
        public static IExportDataColumn STRAND_FIELD => new ExportDataColumn("Strand", ExportDataColumnCategory.BASIC, typeof(string), true, false);
        public static IExportDataColumn UNSPLICED_SEQ_FIELD => new ExportDataColumn("UnsplicedSeq", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false) {
            CompressionMethod = ColumnCompressionMethod.DNA
        };
        public static IExportDataColumn SPLICED_SEQ_FIELD => new ExportDataColumn("SplicedSeq", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false) {
            CompressionMethod = ColumnCompressionMethod.DNA
        };
        public static IExportDataColumn PROTEIN_FIELD => new ExportDataColumn("Protein", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false);
        public static IExportDataColumn CDS_FIELD => new ExportDataColumn("CDS", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false) {
            CompressionMethod = ColumnCompressionMethod.DNA
        };
        /// <summary>
        /// Parameters holds the default flank length of 1000; AnnotSequenceExportCursor reads it as
        /// an int into upstreamLength.
        /// </summary>
        public static IExportDataColumn UPSTREAM_SEQ_FIELD => new ExportDataColumn("UpstreamSeq", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false) {
            CompressionMethod = ColumnCompressionMethod.DNA,
            SupportsParameters = true,
            Parameters = 1000
        };
        /// <summary>
        /// Same default flank of 1000 as UpstreamSeq, read into downstreamLength for the 3' side.
        /// </summary>
        public static IExportDataColumn DOWNSTREAM_SEQ_FIELD => new ExportDataColumn("DownstreamSeq", ExportDataColumnCategory.SEQUENCE, typeof(string), false, false) {
            CompressionMethod = ColumnCompressionMethod.DNA,
            SupportsParameters = true,
            Parameters = 1000
        };
        public static IExportDataColumn UNSPLICED_SEQ_LENGTH_FIELD => new ExportDataColumn("UnsplicedSeqLength", ExportDataColumnCategory.ANALYSIS, typeof(int), false, true);
        public static IExportDataColumn SPLICED_SEQ_LENGTH_FIELD => new ExportDataColumn("SplicedSeqLength", ExportDataColumnCategory.ANALYSIS, typeof(int), false, true);
        public static IExportDataColumn EXON_COUNT_FIELD => new ExportDataColumn("ExonCount", ExportDataColumnCategory.ANALYSIS, typeof(int), false, true);
        public static IExportDataColumn CDS_START_FIELD => new ExportDataColumn("CdsStart", ExportDataColumnCategory.BASIC, typeof(int?), false, true);
        public static IExportDataColumn CDS_END_FIELD => new ExportDataColumn("CdsEnd", ExportDataColumnCategory.BASIC, typeof(int?), false, true);
        public static IExportDataColumn CDS_LENGTH_FIELD => new ExportDataColumn("CdsLength", ExportDataColumnCategory.ANALYSIS, typeof(int?), true, true);
        public static IExportDataColumn SEQ_COMPLEXITY_FIELD => new ExportDataColumn("SeqComplexity", ExportDataColumnCategory.ANALYSIS, typeof(double?), true, true);

        /// <summary>
        /// Both checks run only on the first call in the process; the factory used then decides the
        /// cached answer for every later instance.
        /// </summary>
        public bool TrackIdExistsInAnnotTable => DoCanLoadByTrackId(QualaraDbFactory);
        public bool StorageConfigExists => DoStorageConfigExists(QualaraDbFactory);

        /// <summary>
        /// The loader factory is created here so the property setters above can always forward to
        /// it.
        /// </summary>
        public AnnotRowExporter() {
            annotSequenceLoaderFactory = new DbAnnotSequenceLoaderFactory();
        }

        /// <summary>
        /// Qualifier columns are always offered when BuildQualifierColumns returns any. CdsStart
        /// and CdsEnd are added only for a single-track source whose method has cdna_flg set; every
        /// other source type returns early without touching the database.
        /// </summary>
        public override ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null)
        {
            List<IExportDataColumn> list = new List<IExportDataColumn>();
            IEnumerable<IExportDataColumn> qualifierFields = BuildQualifierColumns(GetQualifiers<AnnotExportQuery>(request, status), ExportDataColumnCategory.QUALIFIER);
            if (null != qualifierFields) {
                list.AddRange(qualifierFields);
            }
            if (ExportSourceType.SINGLE_TRACK != request.ExportSourceInfo.SourceType) {
                return list;
            }
            bool cdnaFolder;
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(true)) {
                QualaraDbHelper.SelectScalarBoolB(conn.Db, CDNA_TRACK_QUERY, out cdnaFolder, 
                    "method", request.ExportSourceInfo.Method);
            }
            if (!cdnaFolder) {
                return list;
            }
            list.Add(CDS_START_FIELD);
            list.Add(CDS_END_FIELD);
            return list;
        }

        /// <summary>
        /// Columns offered for every source type, before the dynamic qualifier and CDS columns.
        /// </summary>
        public override ICollection<IExportDataColumn> GetFixedColumnsImpl()
        {
            return new List<IExportDataColumn> {
                ANNOT_ID_FIELD, STRAND_FIELD, UNSPLICED_SEQ_FIELD, SPLICED_SEQ_FIELD, CDS_FIELD, CDS_LENGTH_FIELD, PROTEIN_FIELD,
                SEQ_COMPLEXITY_FIELD, EXON_COUNT_FIELD, UPSTREAM_SEQ_FIELD, DOWNSTREAM_SEQ_FIELD, SPLICED_SEQ_LENGTH_FIELD,
                UNSPLICED_SEQ_LENGTH_FIELD
            };
        }

        /// <summary>
        /// The key is built from the same three values, in the same order, as ResolveNumIds and
        /// ResolveNames, so rows and resolved names share one key layout.
        /// </summary>
        protected override CompositeExportRowKey GetItemId(QualaraResultSet rs)
        {
            NumId genomeDnaId = rs.GetNumId("genome_dna_id");
            int left = rs.GetInt32("lft");
            NumId annotId = rs.GetNumId("annot_id");
            return new AnnotExportRowKey(genomeDnaId, left, annotId);
        }

        /// <summary>
        /// With this empty default no method is found in LookUpCdsMethod, so every row is treated
        /// as a non-CDS method and takes its CDS bounds from cds_start and cds_end; subclasses can
        /// override it to supply the per-method flags.
        /// </summary>
        public virtual IDictionary<string, bool> LoadMethodTable() {
            
            return new Dictionary<string, bool>();
        }

        public override int CountRows(IExportRequest request, ICancellableTask status = null)
        {
            return CountRows(request, new AnnotExportQuery(), status);
        }

        /// <summary>
        /// Analysis columns such as lengths and complexity are derived from the loaded gene, so
        /// they are read by the sequence cursor instead of a separate one.
        /// </summary>
        protected override ExportDataColumnCategory TranslateCategory(IExportDataColumn column)
        {
            return ExportDataColumnCategory.ANALYSIS == column.Category ? ExportDataColumnCategory.SEQUENCE : column.Category;
        }

        protected override ExportCursor DoCreateCursor(ExportDataColumnCategory category, IList<IExportDataColumn> columnsForCategory, IExportRequest request)
        {
            // The primary key column is left out of the column list handed to the basic cursor.
            if (ExportDataColumnCategory.BASIC == category) {
                var columnsForQuery = columnsForCategory.Where(c => !object.Equals(c, GetPrimaryKeyColumn())).ToList();
                return new BasicAnnotExportCursor(columnsForQuery, TrackIdExistsInAnnotTable);
            } else if (ExportDataColumnCategory.SEQUENCE == category) {
                IDictionary<string, bool> cdsMethods = null;
                string workingMethod = null;
                // These are the columns that need to know whether the method is a CDS method, and
                // cdsMethods is only loaded in that case; the cursor only calls LookUpCdsMethod
                // when one of them is present, so it never reads a null table.
                if (columnsForCategory.Any(c => "Protein" == c.Name || "CDS" == c.Name || "CdsLength" == c.Name || "SeqComplexity" == c.Name)) {
                    cdsMethods = LoadMethodTable();
                    var sourceType = request.ExportSourceInfo.SourceType;
                    // Only map-set and single-track sources name one method for the whole export;
                    // for other sources workingMethod stays null and the cursor reads the method
                    // from each row instead.
                    if (ExportSourceType.MAP_SET == sourceType || ExportSourceType.SINGLE_TRACK == sourceType) {
                        workingMethod = request.ExportSourceInfo.Method;
                        if (string.IsNullOrEmpty(workingMethod)) {
                            // If the database also yields no method, workingMethod is null and the
                            // cursor again falls back to per-row lookup.
                            workingMethod = LoadTrackMethod(request);
                        }
                    }
                }
                return new AnnotSequenceExportCursor(
                    columnsForCategory, workingMethod, cdsMethods, request.MaxStringColumnValueLength, TrackIdExistsInAnnotTable, StorageConfigExists
                ) {
                    SequenceLoader = annotSequenceLoaderFactory.CreateAnnotSequenceLoader(),
                    SimpleSqlColumns = AllColumnSqlNames
                };
            } else if (ExportDataColumnCategory.QUALIFIER == category) {
                return new QualifierAnnotExportCursor(columnsForCategory, TrackIdExistsInAnnotTable) {
                    SimpleSqlColumns = AllColumnSqlNames
                };
            }
            // Any other category, for example one not mapped by TranslateCategory, is rejected.
            throw new ExportException("AnnotRowExporter.CreateCursor() category:'" + category.ToString() + "' not supported");
        }

        /// <summary>
        /// Runs the track-method query built from the request's filters and returns the first
        /// column of the first row, or null when no row matches.
        /// </summary>
        private string LoadTrackMethod(IExportRequest request) {
            AnnotExportQuery enumerator = new AnnotExportQuery();
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(true)) {
                enumerator.Setup(conn, request);
                enumerator.SetWhereClauseParameters(request);
                string sql = enumerator.BuildSqlForTrackMethod();
                object[] vars = enumerator.BuildBindVars();
                using (QualaraResultSet rs = conn.Db.SelectB(sql, vars)) {
                    if (rs.NextRow()) {
                        return rs.GetString(0);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up each annotation id in chunks produced by SplitInClause, giving each hit a key
        /// and using the numeric id as its display name. Cancellation is checked before each chunk
        /// and every CHECK_STATUS_RECORDS rows, and a cancelled run returns null instead of a
        /// partial list. Ids not found in gdna_annot are simply absent from the result.
        /// </summary>
        protected override ICollection<ResolvedNameData> ResolveNumIds(ICollection<NumId> ids, ICancellableTask status = null)
        {
            var result = new List<ResolvedNameData>();
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(false)) {
                foreach (var subset in QueryUtils.SplitInClause(ids).Select(QualaraUtil.CastList<NumId>)) {
                    if (null != status && status.IsCancelled()) {
                        return null;
                    }
                    int counter = 0;
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, SEARCH_BY_ANNOT_ID_QUERY, "annotIds", subset)) {
                        while (rs.MoveNext()) {
                            NumId annotId = rs.GetNumId("annot_id");
                            int left = rs.GetInt32("lft");
                            AnnotExportRowKey key = new AnnotExportRowKey(rs.GetNumId("genome_dna_id"), left, annotId);
                            result.Add(new ResolvedNameData(annotId.ToString(), key, annotId));
                            if (null != status) {
                                if (counter++ % CHECK_STATUS_RECORDS == 0 && status.IsCancelled()) {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The fast path runs only when SearchManager is set and its DAO reports IsFast; comparing
        /// with true turns a null from the null-conditional into false. An unsuccessful search or a
        /// null hit list also falls through to the database path.
        /// </summary>
        protected override ICollection<ResolvedNameData> ResolveNames(ICollection<string> names, ICancellableTask status = null)
        {
            // Try the fast path of getting the results from the search service
            if (true == SearchManager?.SearchDao.IsFast) {
                SearchQuery query = new SearchQuery {
                    Subject = SearchSubject.ANNOT,
                    Topic = SearchTopic.NAME,
                    IdThenKeywords = true,
                    KeywordsArray = names.ToArray(),
                    SearchDescriptions = false
                };
                try {
                    SearchResult result = SearchManager.ExecuteSearch(query, status, 1000000);
                    if (result.Success && result.Hits != null) {
                        List<AnnotSearchHit> searchResults = new List<AnnotSearchHit>();
                        HashSet<NumId> mapSetIds = new HashSet<NumId>();
                        // Hits without a map id are dropped, since the genome DNA id needed for
                        // the key is found through the map.
                        foreach (AnnotSearchHit hit in result.Hits.OfType<AnnotSearchHit>()) {
                            if (hit.MapId.HasValue) {
                                mapSetIds.Add(hit.MapId.Value);
                                searchResults.Add(hit);
                            }
                        }

                        List<ResolvedNameData> resolvedNames = new List<ResolvedNameData>();
                        Dictionary<NumId, NumId> map2Genome = new Dictionary<NumId, NumId>();
                        using (var conn = QualaraDbFactory.OpenConnection(false)) {
                            // map ids are translated to genome DNA ids in chunks; a map id with no
                            // mk_map row leaves its hits out of the result.
                            foreach (var subset in QueryUtils.SplitInClause(mapSetIds)) {

                                using (var rs = conn.Db.SelectB("select map_id, genome_dna_id from mk_map where map_id in (:m<list(numid)>)",
                                    "m", subset.ToList())) {

                                    while (rs.NextRow()) {
                                        map2Genome[rs.GetNumId(0)] = rs.GetNumId(1);
                                    }

                                }
                            }
                        }
                        foreach (AnnotSearchHit hit in searchResults) {
                            if (map2Genome.TryGetValue(hit.MapId.Value, out NumId genomeDnaId)) {
                                AnnotExportRowKey key = new AnnotExportRowKey(genomeDnaId, (int)hit.Left, hit.Id);
                                // The display name falls back to the matched qualifier value when
                                // the hit has no name.
                                resolvedNames.Add(new ResolvedNameData(string.IsNullOrEmpty(hit.Name) ? hit.QualifierValue : hit.Name, key, hit.Id));
                            }
                        }
                        // Sorted by SortKey so the fast path returns names in a stable order.
                        resolvedNames.Sort((a, b) => a.SortKey.CompareTo(b.SortKey));
                        return resolvedNames;
                    }
                } catch (Exception ex) {
                    // Any exception, including one from the mk_map lookup, is logged and the
                    // method continues to the database path.
                    SessionLogger.LogExceptionAsync(ex, string.Format("Error searching annotation names through fast DAO {0}; falling back to DB", SearchManager?.SearchDao));
                }
            }

            // Otherwise use the DB
            return ResolveNamesDb(names, status);
        }

        /// <summary>
        /// One qualifier match from the gene-name query, kept until ResolveNamesDb knows whether
        /// its qualifier counts as a gene name for its map set.
        /// </summary>
        private struct PutativeNameRow {
            public readonly NumId MapSetId;
            public readonly string QualName;
            public readonly string QualValue;
            public readonly AnnotExportRowKey Key;

            public PutativeNameRow(NumId mapSetId, string qualName, string qualValue, AnnotExportRowKey key)
            {
                this.MapSetId = mapSetId;
                this.QualName = qualName;
                this.QualValue = qualValue;
                this.Key = key;
            }
        }

        /// <summary>
        /// Collects every qualifier match for the lower-cased names chunk by chunk, sorts them by
        /// key, and keeps only matches whose qualifier is listed as a GeneName entry of the
        /// ANNOTATION_SEARCH organism config for their map set. Returns null if cancelled during
        /// collection. An annotation matched through several accepted qualifiers yields several
        /// entries.
        /// </summary>
        protected ICollection<ResolvedNameData> ResolveNamesDb(ICollection<string> names, ICancellableTask status = null)
        {
            var putativeNames = new List<PutativeNameRow>();
            var result = new List<ResolvedNameData>();
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(false)) {
                foreach (var subset in QueryUtils.SplitInClause(names)) {
                    if (null != status && status.IsCancelled()) {
                        return null;
                    }
                    string[] keywords = subset.Select(x => x.ToLower()).ToArray();
                    int counter = 0;
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, SEARCH_BY_GENE_NAME_QUERY, "keywords", keywords)) {
                        while (rs.MoveNext()) {
                            NumId id = rs.GetNumId("annot_id");
                            AnnotExportRowKey key = new AnnotExportRowKey(rs.GetNumId("genome_dna_id"), Math.Min(rs.GetInt32("annot_start"), rs.GetInt32("annot_end")), id);
                            PutativeNameRow putativeName = new PutativeNameRow(rs.GetNumId("map_set_id"), rs.GetString("qualifier"), rs.GetString("gene_name"), key);
                            putativeNames.Add(putativeName);
                            if (null != status) {
                                if (counter++ % CHECK_STATUS_RECORDS == 0 && status.IsCancelled()) {
                                    return null;
                                }
                            }
                        }
                    }
                }

                // Sorting is by row key, not by map set, so rows of one map set may be interleaved
                // with another's.
                putativeNames.Sort(delegate (PutativeNameRow a, PutativeNameRow b) { return a.Key.CompareTo(b.Key); });
                NumId lastMapSetId = NumId.INVALID_ID;
                HashSet<string> genGeneColumns = new HashSet<string>();
                foreach (PutativeNameRow putativeName in putativeNames) {
                    NumId mapSetId = putativeName.MapSetId;
                    // The config is reloaded whenever the map set differs from the previous row's,
                    // so interleaved map sets cause repeated lookups but always the right column
                    // set.
                    if (!object.Equals(mapSetId, lastMapSetId)) {
                        lastMapSetId = mapSetId;
                        ICollection<OrganismConfigRow> organismConfigs = this.PropertyStore.GetOrganismConfigItems("ANNOTATION_SEARCH", new OrganismConfigKey(mapSetId, null, null));
                        genGeneColumns.Clear();
                        foreach (OrganismConfigRow organismConfigRow in from r in organismConfigs
                                                                            where object.Equals(r.ConfigKey, "GeneName")
                                                                            select r)
                            genGeneColumns.Add(organismConfigRow.ConfigValue);
                    }
                    // Only qualifiers named in the GeneName config entries are accepted; a map set
                    // with no such entries accepts nothing.
                    if (genGeneColumns.Contains(putativeName.QualName)) {
                        result.Add(new ResolvedNameData(putativeName.QualValue, putativeName.Key, putativeName.Key.AnnotId));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Double-checked lazy check: the unlocked read serves the common case, and the second read
        /// inside the lock stops two threads from both querying. The result is true only when the
        /// storage_config table exists and genome_dna_vw has a storage_id column.
        /// </summary>
        private static bool DoStorageConfigExists(IQualaraDbFactory factory)
        {
            if (storageConfigExists.HasValue) {
                return storageConfigExists.Value;
            }
            lock (storageConfigLock) {
                if (storageConfigExists.HasValue) {
                    return storageConfigExists.Value;
                }
                using (IQualaraDbConnection conn = factory.OpenConnection(true)) {
                    storageConfigExists = QualaraDbHelper.TablesExist(conn.Db, "storage_config")
                        && QualaraDbHelper.ColumnExists(conn.Db, "genome_dna_vw", "storage_id", false);
                }
            }
            return storageConfigExists.Value;
        }

        /// <summary>
        /// Same double-checked caching as DoStorageConfigExists, with AnnotDb.CanLoadByTrackId
        /// deciding the value once per process.
        /// </summary>
        private static bool DoCanLoadByTrackId(IQualaraDbFactory factory)
        {
            if (canLoadByTrackId.HasValue) {
                return canLoadByTrackId.Value;
            }
            lock (canLoadByTrackIdLock) {
                if (canLoadByTrackId.HasValue) {
                    return canLoadByTrackId.Value;
                }
                using (IQualaraDbConnection conn = factory.OpenConnection(true)) {
                    canLoadByTrackId = AnnotDb.CanLoadByTrackId(conn.Db);
                }
            }
            return canLoadByTrackId.Value;
        }

        /// <summary>
        /// Cursor for the basic columns; its query is built with storage config and per-row method
        /// loading both off.
        /// </summary>
        private class BasicAnnotExportCursor : ExportCursor
        {
            private readonly bool trackIdExistsInAnnotTable;
            public BasicAnnotExportCursor(IList<IExportDataColumn> fields, bool trackIdExistsInAnnotTable) : base(fields)
            {
                this.trackIdExistsInAnnotTable = trackIdExistsInAnnotTable;
            }

            /// <summary>
            /// The request supplies both the selected fields and the filters to AnnotExportQuery.
            /// </summary>
            public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
            {
                AnnotExportQuery enumerator = new AnnotExportQuery(trackIdExistsInAnnotTable, false, false);
                enumerator.SetFieldsBasic(Fields, request);
                sql = enumerator.BuildSqlForBasicColumns();
                parameters = enumerator.BuildBindVars();
            }
        }

        /// <summary>
        /// Cursor for qualifier columns; the base class is given the qualifier and value column
        /// names that the query returns.
        /// </summary>
        private class QualifierAnnotExportCursor : QualifierExportCursor
        {
            private readonly bool trackIdExistsInAnnotTable;
            public QualifierAnnotExportCursor(IList<IExportDataColumn> fields, bool trackIdExistsInAnnotTable) : base(fields, "qualifier", "value")
            {
                this.trackIdExistsInAnnotTable = trackIdExistsInAnnotTable;
            }

            public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
            {
                AnnotExportQuery specialized = new AnnotExportQuery(trackIdExistsInAnnotTable, false, false);
                specialized.SetWhereClauseParameters(request);
                // Only QUALIFIER-category fields are passed on, by name, to the query builder.
                sql = specialized.BuildSqlForQualifiers(from field in Fields where field.Category == ExportDataColumnCategory.QUALIFIER select field.Name, false);
                parameters = specialized.BuildBindVars();
            }
        }

        /// <summary>
        /// Reads one annotation and its exon rows per export row, then derives every sequence and
        /// analysis column in FinishRow. PrepareNewRow creates gene and FinishRow clears it, so for
        /// each row PrepareNewRow must run before PopulateAdvancedColumns and FinishRow.
        /// </summary>
        private class AnnotSequenceExportCursor : ExportCursor
        {
            private IAnnotSequenceLoader sequenceLoader;
            /// <summary>
            /// Holds the loaded sequence for the current row only; it is cleared at the end of
            /// FinishRow.
            /// </summary>
            private string sequence;

            private readonly bool trackIdExistsInAnnotTable;
            private readonly bool storageConfigExists;
            /// <summary>
            /// True when any requested column needs the gene's genomic sequence; flanks alone also
            /// trigger a load.
            /// </summary>
            private readonly bool loadUnsplicedSeq;

            private readonly bool setUpstream;
            private readonly bool setDownstream;
            private readonly bool setProtein;
            private readonly bool setUnsplicedSeq;
            private readonly bool setSplicedSeq;
            private readonly bool setExonCount;
            private readonly bool setUnsplicedSeqLength;
            private readonly bool setSplicedSeqLength;
            private readonly bool setCdsLength;
            private readonly bool setSeqComplexity;
            private readonly bool setCds;

            private readonly int upstreamLength;
            private readonly int downstreamLength;

            private GeneCoords gene;

            private readonly IDictionary<string, bool> cdsMethods;
            /// <summary>
            /// Either fixed once in the constructor from the track method, or recomputed for each
            /// row when loadCdsMethod is set.
            /// </summary>
            private bool isCdsMethod;
            /// <summary>
            /// Set when CDS columns are requested but no track method is known, so the query
            /// includes the method column and each row is looked up.
            /// </summary>
            private readonly bool loadCdsMethod;

            /// <summary>
            /// A non-positive limit from the request becomes int.MaxValue, which disables
            /// truncation.
            /// </summary>
            private readonly int maxStringLength;

            /// <summary>
            /// Per-row genome data read in PrepareNewRow and passed to the sequence loader.
            /// </summary>
            private NumId genomeDnaId;
            private int genomeDnaLength;
            private string storageType;
            private string storageConfigValue;

            /// <summary>
            /// Flank lengths for the current row; FinishRow shrinks them to fit the genome, so
            /// PrepareNewRow resets them from the configured lengths on every row.
            /// </summary>
            private int workingExtra3;
            private int workingExtra5;

            public IAnnotSequenceLoader SequenceLoader {
                set {
                    sequenceLoader = value;
                }
            }

            public AnnotSequenceExportCursor(IList<IExportDataColumn> fields, string trackMethod, IDictionary<string, bool> cdsMethods, int maxStringLength,
                bool trackIdColumnExistsInAnnotTable, bool storageConfigExists) : base(fields)
            {
                this.storageConfigExists = storageConfigExists;
                this.trackIdExistsInAnnotTable = trackIdColumnExistsInAnnotTable;
                this.loadUnsplicedSeq = false;

                this.setProtein = false;
                this.setUnsplicedSeq = false;
                this.setSplicedSeq = false;
                this.setExonCount = false;
                this.setUpstream = false;
                this.setDownstream = false;
                this.setUnsplicedSeqLength = false;
                this.setSplicedSeqLength = false;
                this.setCds = false;
                this.setCdsLength = false;
                this.setSeqComplexity = false;

                this.loadCdsMethod = false;
                this.isCdsMethod = false;
                this.genomeDnaLength = -1;
                this.genomeDnaId = NumId.INVALID_ID;
                // For example, a limit of 0 or -1 means strings are never cut.
                this.maxStringLength = maxStringLength > 0 ? maxStringLength : int.MaxValue;
                this.cdsMethods = cdsMethods;

                IExportDataColumn upstreamColumn = null;
                IExportDataColumn downstreamColumn = null;

                // Set by Protein and SeqComplexity, the columns that need translated sequence.
                var anyCdsColumn = false;
                foreach (var type in Fields) {
                    if (type.Name.Equals("UnsplicedSeq")) {
                        loadUnsplicedSeq = setUnsplicedSeq = true;
                        setUnsplicedSeq = true;
                    } else if (type.Name.Equals("SplicedSeq")) {
                        loadUnsplicedSeq = true;
                        setSplicedSeq = true;
                    } else if (type.Name.Equals("CDS")) {
                        setCds = true;
                    } else if (type.Name.Equals("Protein")) {
                        anyCdsColumn = true;
                        setProtein = true;
                    } else if (type.Name.Equals("SeqComplexity")) {
                        setSeqComplexity = true;
                        anyCdsColumn = true;
                    } else if (type.Name.Equals("ExonCount")) {
                        setExonCount = true;
                    } else if (type.Name.Equals("CdsLength")) {
                        setCdsLength = true;
                    } else if (type.Name.Equals("UnsplicedSeqLength")) {
                        setUnsplicedSeqLength = true;
                    } else if (type.Name.Equals("SplicedSeqLength")) {
                        setSplicedSeqLength = true;
                    } else if (type.Name.Equals("UpstreamSeq")) {
                        upstreamColumn = type;
                    } else if (type.Name.Equals("DownstreamSeq")) {
                        downstreamColumn = type;
                    }
                }
                // A known track method is looked up once here; otherwise the answer is read per
                // row from the method column.
                if (anyCdsColumn || setCds || setCdsLength || setSeqComplexity) {
                    if (!string.IsNullOrEmpty(trackMethod)) {
                        isCdsMethod = LookUpCdsMethod(trackMethod);
                    } else {
                        loadCdsMethod = true;
                    }
                }
                // CDS and protein are cut from the spliced sequence, so they need the sequence
                // load; CdsLength alone is computed from coordinates and does not.
                if (anyCdsColumn || setCds) {
                    loadUnsplicedSeq = true;
                }

                setUpstream = upstreamColumn != null;
                setDownstream = downstreamColumn != null;
                // A flank length is only taken when the column's Parameters is an int; otherwise
                // it stays 0 and that flank is not loaded.
                if (setUpstream || setDownstream) {
                    if (upstreamColumn?.Parameters is int a) {
                        upstreamLength = a;
                    }
                    if (downstreamColumn?.Parameters is int b) {
                        downstreamLength = b;
                    }
                }
                this.sequence = null;
                this.gene = null;
            }

            /// <summary>
            /// A method missing from the table counts as not a CDS method.
            /// </summary>
            private bool LookUpCdsMethod(string method)
            {
                return cdsMethods.TryGetValue(method, out bool isCdsMethod) && isCdsMethod;
            }

            public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
            {
                AnnotExportQuery enumerator = new AnnotExportQuery(trackIdExistsInAnnotTable, storageConfigExists, loadCdsMethod);
                enumerator.SetWhereClauseParameters(request);
                sql = enumerator.BuildSqlForSequences();
                parameters = enumerator.BuildBindVars();
            }

            /// <summary>
            /// Starts a new gene from the annotation columns of the current result row. Database
            /// coordinates are converted from 1-based to 0-based by subtracting 1, and start and
            /// end are passed in stored order; later code reads the strand from gene.Span.IsDir.
            /// </summary>
            public override void PrepareNewRow(IIndexedRow row)
            {
                if (loadCdsMethod) {
                    string method = ResultSet.GetString("method");
                    isCdsMethod = LookUpCdsMethod(method);
                }

                gene = new GeneCoords { GeneNo = ResultSet.GetNumId("annot_id") };
                gene.Span.Set(ResultSet.GetInt32("annot_start") - 1, ResultSet.GetInt32("annot_end") - 1);
                genomeDnaId = ResultSet.GetNumId("genome_dna_id");
                genomeDnaLength = ResultSet.GetInt32("seq_len");
                // The storage columns are present only when the query was built with
                // storageConfigExists; otherwise both values are null for the loader.
                if (ResultSet.HasColumn("storage_type")) {
                    storageType = ResultSet.GetString("storage_type");
                    storageConfigValue = ResultSet.GetString("config_value");
                } else {
                    storageType = null;
                    storageConfigValue = null;
                }
                // For non-CDS methods the CDS bounds come from cds_start and cds_end, again
                // shifted to 0-based; if either is null the gene has no CDS span and no CDS,
                // protein or complexity is written for it.
                if (setProtein || setCds || setCdsLength || setSeqComplexity) {
                    if (!isCdsMethod) {
                        gene.CdsSpan = gene.Span;
                        int? cdsStart = ResultSet.GetInt32Nullable("cds_start");
                        int? cdsEnd = ResultSet.GetInt32Nullable("cds_end");
                        if (cdsStart != null && cdsEnd != null) {
                            gene.CdsSpan = new Interval(cdsStart.Value - 1, cdsEnd.Value - 1);   
                        } else {
                            gene.CdsSpan = null;
                        }
                    }
                }
                // A flank applies only when its column was requested and its length is positive.
                workingExtra5 = setUpstream && upstreamLength > 0 ? upstreamLength : 0;
                workingExtra3 = setDownstream && downstreamLength > 0 ? downstreamLength : 0;
            }

            protected override void PopulateAdvancedColumns(IIndexedRow row)
            {
                // Each exon result row adds one exon, converted to 0-based and given the gene's
                // orientation.
                gene.AddExonOnly(new Exon(ResultSet.GetInt32("estart") - 1, ResultSet.GetInt32("eend") - 1, gene.Span.Ori));
            }

            public override void FinishRow(IIndexedRow row)
            {
                // Exon count and spliced length are sums over all exons, so they do not depend on
                // exon order and are taken before reordering.
                if (setExonCount) {
                    row[AnnotRowExporter.EXON_COUNT_FIELD] = gene.Exons.Count;
                }

                if (setSplicedSeqLength) {
                    row[AnnotRowExporter.SPLICED_SEQ_LENGTH_FIELD] = gene.Exons.Sum(exon => exon.Length);
                }

                gene.ReorderExons();

                // The span runs from the first to the last exon after reordering, so at least one
                // exon row must have been added for the row.
                Interval span = new Interval(gene.Exons[0].Start, gene.Exons[gene.Exons.Count - 1].End);

                if (setUnsplicedSeqLength) {
                    row[AnnotRowExporter.UNSPLICED_SEQ_LENGTH_FIELD] = span.Length;
                }

                // Sums each exon's overlap with the CDS span; a CDS method uses the whole gene
                // span. For exons [0,99] and [200,299] with CDS [50,249], it adds the overlaps
                // [50,99] and [200,249]. No value is written when the CDS span is missing or
                // invalid.
                if (setCdsLength) {
                    Interval cdsSpan = isCdsMethod ? gene.Span : gene.CdsSpan;
                    if (cdsSpan != null && cdsSpan.IsValid) {
                        int aLength = 0;
                        foreach (var exon in gene.Exons) {
                            var intersect = exon.Intersection(cdsSpan);
                            if (intersect.IsValid) {
                                aLength += intersect.Length;
                            }
                        }
                        row[AnnotRowExporter.CDS_LENGTH_FIELD] = aLength;
                    }
                }

                if (loadUnsplicedSeq || workingExtra3 > 0 || workingExtra5 > 0)
                {
                    IInterval loadSpan;
                    // On the forward strand upstream is to the left and downstream to the right;
                    // on the reverse strand the sides swap. Each flank is clamped to the genome:
                    // with span.Left 300 and an upstream of 1000, workingExtra5 becomes 300 and
                    // loading starts at 0; with genomeDnaLength 5000, span.Right 4900 and a
                    // downstream of 1000, workingExtra3 becomes 99.
                    if (gene.Span.IsDir)
                    {
                        if (span.Left - workingExtra5 < 0) {
                            workingExtra5 = span.Left;
                        }
                        if (span.Right + workingExtra3 > genomeDnaLength - 1) {
                            workingExtra3 = (genomeDnaLength - 1) - span.Right;
                        }
                        loadSpan = new Interval(span.Left - workingExtra5, span.Right + workingExtra3);
                    }
                    else
                    {
                        if (span.Left - workingExtra3 < 0) {
                            workingExtra3 = span.Left;
                        }
                        if (span.Right + workingExtra5 > genomeDnaLength - 1) {
                            workingExtra5 = (genomeDnaLength - 1) - span.Right;
                        }
                        loadSpan = new Interval(span.Left - workingExtra3, span.Right + workingExtra5);
                    }
                    // The slicing below assumes the returned sequence runs in gene orientation,
                    // with the workingExtra5 upstream bases first and the workingExtra3 downstream
                    // bases last. For example with flanks 300 and 99 around a 1000-base gene, the
                    // 1399 characters split into 0..299 upstream, 1000 gene bases, then 99
                    // downstream.
                    sequence = LoadSequence(loadSpan);
                    string unspliced = sequence.Substring(workingExtra5, sequence.Length - (workingExtra3 + workingExtra5));
                    if (setUnsplicedSeq) {
                        row[AnnotRowExporter.UNSPLICED_SEQ_FIELD] = unspliced.Length > maxStringLength ? unspliced.Substring(0, maxStringLength) : unspliced;
                    }
                    // A flank clamped to 0 at a genome edge writes no value for that column.
                    if (workingExtra5 > 0) {
                        string upstream = sequence.Substring(0, workingExtra5);
                        row[AnnotRowExporter.UPSTREAM_SEQ_FIELD] = upstream.Length > maxStringLength ? upstream.Substring(0, maxStringLength) : upstream;
                    }
                    if (workingExtra3 > 0) {
                        string downstream = sequence.Substring(sequence.Length - workingExtra3, workingExtra3);
                        row[AnnotRowExporter.DOWNSTREAM_SEQ_FIELD] = downstream.Length > maxStringLength ? downstream.Substring(0, maxStringLength) : downstream;
                    }
                    if (setSplicedSeq || setProtein || setCds || setSeqComplexity) {
                        int? cdsStart = null;
                        int? cdsEnd = null;
                        // Exon coordinates are copied as plain intervals before being used for
                        // splicing and CDS mapping.
                        List<Interval> exonCoords = gene.Exons.Select(e => new Interval(e.Start, e.End)).ToList();
                        if (gene.CdsSpan != null) {
                            // CDS bounds are first turned into offsets from span.Start, counted
                            // along the span's direction, then mapped onto positions in the
                            // spliced sequence through the translated exon coordinates.
                            int relCdsStart = span.IsDir ? (gene.CdsSpan.Start - span.Start) : (span.Start - gene.CdsSpan.Start);
                            int relCdsEnd = span.IsDir ? (gene.CdsSpan.End - span.Start) : (span.Start - gene.CdsSpan.End);
                            IList<Interval> adjusted = ExonUtils.TranslateExonCoords(exonCoords, null);
                            cdsStart = ExonUtils.SplicedCdsFromUnsplicedCds(relCdsStart, adjusted);
                            cdsEnd = ExonUtils.SplicedCdsFromUnsplicedCds(relCdsEnd, adjusted);
                        }

                        // The spliced sequence is assembled from the unspliced text using the exon
                        // coordinates, carrying the spliced CDS bounds for translation.
                        SplicedSeq aSeq = new SplicedSeq {
                            Alphabet = SeqAlphabet.DNA,
                            SeqBuf = GeneCoords.SpliceSequence(exonCoords, unspliced),
                            SplicedCdsStart = cdsStart,
                            SplicedCdsEnd = cdsEnd
                        };
                        if (setSplicedSeq) {
                            row[AnnotRowExporter.SPLICED_SEQ_FIELD] = aSeq.SeqBuf.Length > maxStringLength ? aSeq.SeqBuf.Substring(0, maxStringLength) : aSeq.SeqBuf;
                        }
                        if (setProtein || setCds || setSeqComplexity) {
                            // A CDS method uses the whole gene even without CDS bounds; missing
                            // bounds default to the first and last base. For a 900-base spliced
                            // sequence with no end, end is 899 and the CDS has up to 900 bases.
                            if (isCdsMethod || gene.CdsSpan != null) {
                                int start, end;
                                start = aSeq.SplicedCdsStart ?? 0;
                                end = aSeq.SplicedCdsEnd ?? (aSeq.Length - 1);
                                if (setCds) {
                                    // The CDS is capped by taking at most maxStringLength
                                    // characters from its start.
                                    int length = Math.Min(maxStringLength, end - start + 1);
                                    row[AnnotRowExporter.CDS_FIELD] = aSeq.SeqBuf.Substring(start, length);
                                }
                                if (setProtein || setSeqComplexity) {
                                    // Complexity is computed on the full protein, before it is
                                    // truncated for the Protein column.
                                    string protein = aSeq.ToProtein(true, start, end);
                                    if (setProtein) {
                                        row[AnnotRowExporter.PROTEIN_FIELD] = protein.Length > maxStringLength ? protein.Substring(0, maxStringLength) : protein;
                                    }
                                    if (setSeqComplexity) {
                                        row[AnnotRowExporter.SEQ_COMPLEXITY_FIELD] = Seq.Complexity(protein);
                                    }
                                }

                            }
                        }
                    }
                }
                // Per-row state is cleared so the next row cannot reuse this gene or sequence.
                this.sequence = null;
                this.gene = null;
            }

            /// <summary>
            /// Loads the given genomic interval for the current genome DNA, with the row's storage
            /// settings, and complements it for reverse-strand genes; the result is also kept in
            /// the sequence field.
            /// </summary>
            private string LoadSequence(IInterval span) {
                var loaderInfo = new LoadAnnotSequenceInfo(genomeDnaId, genomeDnaLength, span.Left, span.Right, storageType, storageConfigValue);
                sequence = sequenceLoader.LoadAnnotSequence(loaderInfo);
                if (!gene.Span.IsDir) {
                    sequence = Dna.Complement(sequence);
                }
                return sequence;
            }
        }
    }
}
