/*
 * Stores and reads VCF-derived data in an SQLite index database: file metadata rows, one DNA
 * library row per sample, library-by-chromosome pair rows, and encoded SNP and coverage blocks
 * keyed by pair and position. CreateTables builds the schema and commits the caller's transaction.
 * Pair rows reference library ids and tiles reference pair ids, so libraries are created before
 * pairs, and pairs before tiles. Every id this class inserts comes from GetNextId, which counts
 * down a single-row reverse_seq table under a process-wide lock. UpdateMapSet and then UpdatePairs
 * link pairs to genome DNA ids, while GetTiles and UnpackTileFromDb read the blocks back using the
 * stored one-based position.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using JetBrains.Annotations;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using NorveRel.SnpModels.Vcf;
using NorveRel.SQLite;

namespace NorveRel.Snp
{
    /// <summary>
    /// All members are static and take their connection and transaction from the caller; the only
    /// in-memory state is the SyncRoot lock used by GetNextId.
    /// </summary>
    public static class VcfFileDao
    {
        /// <summary>
        /// Used when map name from a VCF file is not found in the Map DB.
        /// </summary>
        public const int            NOT_VALID_GENOME_DNA_ID = -1; 
        /// <summary>
        /// Serializes GetNextId's read-then-decrement pair across threads of this process; a lock
        /// object cannot coordinate other processes that open the same database file.
        /// </summary>
        static readonly object      SyncRoot = new object();
        /// <summary>
        /// Captures the first non-whitespace token after "create table", ignoring case; CreateTable
        /// looks that token up in sqlite_master when checkFirst is set.
        /// </summary>
        static readonly Regex       RX_TABLE        = new Regex(@"create[\s]+table[\s]+([^\s]+)", RegexOptions.Multiline|RegexOptions.Compiled|RegexOptions.IgnoreCase);
        public const string         VCF_INDEX_DB    = "VcfIndexDb.sqlite";
        public static readonly string VcfRootDir    = Path.Combine(Path.GetTempPath(), "vcfTiles");
        /// <summary>
        /// Shared SELECT for metadata rows, to which callers append a where or order by clause. A
        /// missing original_path falls back to filename, a missing map set reads as id 0 and name
        /// '', and scount sums snp_count over every snp_bin row of the file, giving 0 when there
        /// are none.
        /// </summary>
        const string                VCF_QUERY_BASE  = @"
select
   vcf_id
   , filename
   , ifnull(original_path, filename) original_path
   , timestamp
   , filesize
   , ifnull(map_set_id,0) msi
   , ifnull(map_set_name,'') msn
   , version
   , ifnull((select sum(ifnull(snp_count,0)) from snp_bin sb where sb.vcf_id=vm.vcf_id), 0) scount
from vcf_meta vm ";
        #region Init        
        /// <summary>
        /// Creates every table and index with IF NOT EXISTS, so tables already present are left
        /// alone, then commits txn; the caller must not commit or reuse that transaction
        /// afterwards.
        /// </summary>
        public static void CreateTables(SQLiteConnection db, SQLiteTransaction txn) {
            // The file version is written inside the same transaction as the schema, so both are
            // committed together or not at all.
            SQLiteHelper.SetFileVersion(db, txn, 2);
            using(var meta = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS vcf_meta (
               vcf_id INTEGER primary key, 
               filename VARCHAR, 
               timestamp DATETIME, 
               filesize integer,
               original_path VARCHAR(1024),
               compression_method VARCHAR(20),
               map_set_id integer,
               map_set_name varchar,
               version integer);
            CREATE INDEX IF NOT EXISTS META_IDX on VCF_META(VCF_ID)", db, txn)) {
                meta.ExecuteNonQuery();
            }
            // snp_bin has no primary key: a tile is found by vcf_id, pair_id and pos together, and
            // inserting the same triple twice keeps both rows.
            using(var snp = new SQLiteCommand(@"create table IF NOT EXISTS snp_bin (
               vcf_id integer,
               pair_id integer,
               pos integer,
               block blob,
               snp_count integer,
               sampled_block blob);
            CREATE INDEX IF NOT EXISTS SNP_BIN_VCF_IDX on SNP_BIN(VCF_ID);
            CREATE INDEX IF NOT EXISTS SNP_BIN_PAIR_IDX on SNP_BIN(PAIR_ID);", db, txn)) {
                snp.ExecuteNonQuery();
            }
            using(var dna = new SQLiteCommand(@"create table IF NOT EXISTS dna_library (
               dna_library_id integer primary key,
               vcf_id integer,
               lib_name varchar,
               order_no integer);
            CREATE INDEX IF NOT EXISTS DNA_LIB_IDX on DNA_LIBRARY(DNA_LIBRARY_ID);
            CREATE INDEX IF NOT EXISTS DNA_LIB_VCF_IDX on DNA_LIBRARY(VCF_ID);", db, txn)) {
                dna.ExecuteNonQuery();
            }
            using(var contigs = new SQLiteCommand(@"create table IF NOT EXISTS vcf_chroms (
               vcf_id integer,
               chrom_name varchar,
               genome_dna_id integer)", db, txn)) {
                contigs.ExecuteNonQuery();
            }
            // lib_genome_pair links one library to one chromosome name; genome_dna_id stays NULL
            // until UpdatePairs sets it.
            using(var cdp = new SQLiteCommand(@"create table IF NOT EXISTS lib_genome_pair (
            pair_id integer primary key,
            genome_dna_id integer,
            dna_library_id integer,
            chrom_name varchar);
         CREATE INDEX IF NOT EXISTS LIB_PAIR_IDX on LIB_GENOME_PAIR(PAIR_ID);
         CREATE INDEX IF NOT EXISTS LIB_PAIR_GDI_IDX on LIB_GENOME_PAIR(GENOME_DNA_ID);
         CREATE INDEX IF NOT EXISTS LIB_PAIR_DLI_IDX on LIB_GENOME_PAIR(DNA_LIBRARY_ID);
         CREATE INDEX IF NOT EXISTS LIB_PAIR_CHRN_IDX on LIB_GENOME_PAIR(CHROM_NAME);", db, txn)) {
                cdp.ExecuteNonQuery();
            }
            // Seeds the id counter at 9223372036854775806, one below long.MaxValue; GetNextId
            // hands this value out first and decrements from there.
            using(var rseq = new SQLiteCommand(@"create table IF NOT EXISTS reverse_seq (id integer);
            insert into reverse_seq(id) values(9223372036854775806)", db, txn)) {
                rseq.ExecuteNonQuery();
            }
            CreateCoverageBinTableIfNeeded(db, txn);
            // Commit comes last so the schema and the counter seed become visible together; an
            // exception in any earlier command skips it and leaves the transaction uncommitted.
            txn.Commit();
        }
        /// <summary>
        /// Runs a DDL script, optionally after a lookup: with checkFirst, the token captured by
        /// RX_TABLE is searched for among sqlite_master table names and the script is skipped on a
        /// match. When the regex does not match, or checkFirst is false, the script runs
        /// unconditionally and relies on its own IF NOT EXISTS clauses.
        /// </summary>
        private static void CreateTable(SQLiteConnection db, SQLiteTransaction txn, string script, bool checkFirst=false) {
            if(checkFirst) {
                var match = RX_TABLE.Match(script);
                if(match.Success) {
                    var tableName = match.Groups[1].Value;
                    using(var cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=:tableName;", db, txn)) {
                        cmd.Parameters.AddWithValue("tableName", tableName);
                        var name = cmd.ExecuteScalar();
                        if(name != null) {
                            return;
                        }
                    }
                }
            }
            using(var table = new SQLiteCommand(script, db, txn)) {
                table.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Can be run more than once, by CreateTables or on its own against an existing database,
        /// because the table and both indexes use IF NOT EXISTS whatever the checkFirst lookup
        /// finds.
        /// </summary>
        public static void CreateCoverageBinTableIfNeeded(SQLiteConnection db, SQLiteTransaction txn) {
            CreateTable(
                db, txn, 
                @"create table IF NOT EXISTS coverage_bin (     
              pair_id   integer,
              vcf_id    integer,
              POS       integer,
              BLOCK     BLOB,
              MAX_VALUE integer,
              SUM_VALUE integer
            );
            CREATE INDEX IF NOT EXISTS COV_BIN_VCF_IDX on COVERAGE_BIN(VCF_ID);
            CREATE INDEX IF NOT EXISTS COV_BIN_PAIR_IDX on COVERAGE_BIN(PAIR_ID);",
                checkFirst:true); 
         
        }

        /// <summary>
        /// Used when loading all meta information from DB, at once
        /// </summary>
        public static IList<VcfMetaRecord> LoadAllMetaRecords(SQLiteConnection db, SQLiteTransaction txn) {
            // Rows come back in ascending vcf_id order; ids are issued counting down, so the most
            // recently created file is listed first.
            var records = new List<VcfMetaRecord>();
            using(var stmt = new SQLiteCommand(VCF_QUERY_BASE + @"order by vcf_id", db, txn))
            using(var r = stmt.ExecuteReader()) {
                while(r.Read()) {
                    records.Add(GetVcfMetaRecord(r));
                }
                return records;
            }
        }

        /// <summary>
        /// Maps one VCF_QUERY_BASE row to a record. The direct casts need vcf_id, filesize,
        /// timestamp and version to be non-NULL; SQLite returns integers as long, hence the
        /// (int)(long) double casts for version and scount.
        /// </summary>
        private static VcfMetaRecord GetVcfMetaRecord(SQLiteDataReader r) {
            var filesize = (long) r["filesize"];
            var originalName = (string) r["original_path"];
            var timestamp = (DateTime)r["timestamp"];
            var rec = new VcfMetaRecord((long) r["vcf_id"], originalName, filesize, timestamp, (long) r["msi"],
                                        (string) r["msn"], (int) (long)r["version"], (int) (long)r["scount"]);
            rec.SetMessage(null);
            return rec;
        }

        /// <summary>
        /// Takes contig names from pair rows rather than from vcf_chroms: group by gives each
        /// chromosome once across all libraries of the file, and every other VcfContig constructor
        /// argument is passed as 0 or null.
        /// </summary>
        public static IList<VcfContig> LoadContigs(SQLiteConnection db, SQLiteTransaction txn, long vcfId) {
            var contigs = new List<VcfContig>();
            // vcfId is formatted into the SQL text; as a long it can only produce digits and an
            // optional minus sign.
            using(var sql = new SQLiteCommand(string.Format(@"
select
   chrom_name
from
   lib_genome_pair lgp
   join dna_library dl on dl.dna_library_id=lgp.dna_library_id
where
   vcf_id={0}
group by chrom_name", vcfId), db, txn))
            using(var r = sql.ExecuteReader()) {
                while(r.Read()) {
                    var name = (string) r["chrom_name"];
                    contigs.Add(new VcfContig(name, 0, 0, null, null));
                }
            }
            return contigs;
        }

        /// <summary>
        /// Matches on the stored filename key, not original_path, and returns an empty list when no
        /// vcf_meta row has that key. There is no order by, so the list need not follow order_no.
        /// </summary>
        public static IList<Ngs.GenotypeLine> LoadGenotypeNames(SQLiteConnection db, SQLiteTransaction txn, string filename) {
            var gens = new List<Ngs.GenotypeLine>();
            using(var stmt = new SQLiteCommand(@"select lib_name, dna_library_id from dna_library dl 
               join vcf_meta vm on vm.vcf_id=dl.vcf_id
               where filename=:fname", db, txn)) {
                stmt.Parameters.AddWithValue("fname", filename);
                using(var r = stmt.ExecuteReader()) {
                    while(r.Read()) {
                        gens.Add(new Ngs.GenotypeLine((string)r["lib_name"], (long)r["dna_library_id"]));
                    }
                }
            }
            return gens;
        }
        
        /// <summary>
        /// Unpacks a tile of SNPs from Blob in a database.
        /// </summary>
        /// <param name="db">SQLite database connection</param>
        /// <param name="tile">SNP tile structure</param>
        /// <param name="lowRes"><c>true</c> if low-resolution result (a few percents of original) needed</param>
        /// <returns>IEnumerable object which unpacks SNPs to SnpModel objects or maybe <c>null</c></returns>
        [CanBeNull]
        public static ICollection<SnpModel> UnpackTileFromDb(SQLiteConnection db, VcfSnpTile tile, 
                                                             bool lowRes) 
        {
            // The column name is chosen from two fixed literals, so the string formatting adds
            // nothing from outside. length() of a NULL blob returns NULL, and the read then
            // returns no data; a lowRes read of a tile saved with no sampled block hits
            // this.
            using(var stmt = new SQLiteCommand(string.Format(@"select length({0}) len, {0} from snp_bin where vcf_id=:vcfId    
               and pair_id=:pairId 
               and pos=:pos", lowRes ? "sampled_block" : "block"), db)) {
                // tile.Pos must be the stored position, which is already one above the tile start,
                // as GetTiles returns it; a raw zero-based start would miss the row.
                stmt.Parameters.AddWithValue("vcfId", tile.VcfId);
                stmt.Parameters.AddWithValue("pairId", tile.PairId);
                stmt.Parameters.AddWithValue("pos", tile.Pos);
                using(var r = stmt.ExecuteReader()) {
                    if(r.Read()) {
                        if(r.IsDBNull(0)) {
                            return null;
                        }
                        // The length column sizes the buffer exactly, and GetBytes must then copy
                        // that many bytes, otherwise the block is treated as broken and an
                        // exception is thrown.
                        var len = (long)r["len"];
                        var bytes = new byte[len];
                        if(r.GetBytes(1, 0, bytes, 0, (int)len) != len) {
                            throw new QualaraException("Block size problem while reading blob");
                        }
                        // ToArray forces the whole decode while the reader is still open, so the
                        // returned collection does not depend on the connection. A null return
                        // means no row matched vcf_id, pair_id and pos, or the block is NULL.
                        return SnpDao.DecodeSnpTileAsStream(new SnpTile(bytes), null).ToArray();
                    }
                }
            }
            return null;
        }
        #endregion
        #region Save block and parsed VCF file headers with renewal DNA and DNA pair indexes
        /// <summary>
        /// Inserts one snp_bin row from parsed tile info. Both blobs and the count come from the
        /// tile, and pos is stored one above Block.TileStart: a tile starting at 0 is saved with
        /// pos 1, which GetTiles and UnpackTileFromDb then use as is.
        /// </summary>
        internal static void SaveSnpTile(SQLiteSession session, long vcfId, VcfDaoParseHandler.SnpTileInfo tile) {
            using(var cmd = new SQLiteCommand(
               @"insert into snp_bin   (vcf_id, pair_id, pos, block, snp_count, sampled_block) values  (:vcfId, :pairId, :pos, :block, :snpCount, :sampledBlock)",
               session.Db, session.Txn)) {
                cmd.Parameters.AddWithValue("pos", tile.Block.TileStart + 1);
                cmd.Parameters.AddWithValue("vcfId", vcfId);
                cmd.Parameters.AddWithValue("pairId", tile.PairId);
                cmd.Parameters.AddWithValue("block", tile.Block.HighResBlock);
                cmd.Parameters.AddWithValue("snpCount", tile.SnpCount);
                cmd.Parameters.AddWithValue("sampledBlock", tile.Block.SampledBlock);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Removes pair rows that have no snp_bin row at all, across every VCF file in the database
        /// rather than one file, so it only clears what the saved tiles leave unused.
        /// </summary>
        internal static void DeleteEmptyPairs(SQLiteSession session) {
            using(var stmt = new SQLiteCommand(@"delete from lib_genome_pair where pair_id in (
            select pair_id from lib_genome_pair lp                                
            where not exists (select 1 from snp_bin sb where sb.pair_id=lp.pair_id))", 
                session.Db, session.Txn)) {
                stmt.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Deletes the pairs of one VCF whose chromosome name is missing from chromNames, so only
        /// the listed contigs keep pair rows. Names are written into the SQL as quoted literals
        /// with each apostrophe doubled, and a null name becomes an empty string; for example, X's
        /// becomes 'X''s'.
        /// </summary>
        internal static void DeleteEmptyPairsByExistingList(SQLiteSession session, IList<string> chromNames, long vcfId) {
            using(var stmt = new SQLiteCommand(string.Format(@"
delete
from
   lib_genome_pair
where
   pair_id in (
      select
         pair_id
      from
         lib_genome_pair lgp
         join dna_library dl on (lgp.dna_library_id = dl.dna_library_id)
      where
         chrom_name not in ({0})
         and vcf_id = {1})", 
                chromNames.Select(x => "'" + (x ?? string.Empty).Replace("'", "''") +"'").JoinString(","), 
                vcfId), 
                session.Db, session.Txn)) {
                stmt.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Same insert and the same pos = tileStart + 1 rule as the session overload, taking raw
        /// bytes and ids instead of a tile info object; sampledBytes is marked as possibly null.
        /// </summary>
        internal static void SaveSnpTile(SQLiteConnection db, SQLiteTransaction txn, 
                                         long vcfId, byte[] tileBytes, [CanBeNull] byte[] sampledBytes, int snpCount,
                                         int tileStart, long pairId) 
        {
            using(var cmd = new SQLiteCommand(
               @"insert into snp_bin   (vcf_id, pair_id, pos, block, snp_count, sampled_block) values  (:vcfId, :pairId, :pos, :block, :snpCount, :sampledBlock)",
               db, txn)) {
                cmd.Parameters.AddWithValue("pos", tileStart + 1);
                cmd.Parameters.AddWithValue("vcfId", vcfId);
                cmd.Parameters.AddWithValue("pairId", pairId);
                cmd.Parameters.AddWithValue("block", tileBytes);
                cmd.Parameters.AddWithValue("snpCount", snpCount);
                cmd.Parameters.AddWithValue("sampledBlock", sampledBytes);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Used as a temporary source for all ascending ID records
        /// </summary>
        /// <param name="db">  SQLite database connection.</param>
        /// <param name="txn"> SQLite transaction</param>
        /// <returns> Record identifier</returns>
        static long GetNextId(SQLiteConnection db, SQLiteTransaction txn) {
            // Reading and decrementing are two statements, so the lock keeps two threads of this
            // process from reading the same value before either one decrements. Starting from the
            // seed, successive calls return 9223372036854775806, then 9223372036854775805. The
            // decrement runs inside txn, so a rollback restores the counter too.
            lock(SyncRoot) {
                long result;
                using(var cmd = new SQLiteCommand("select id from reverse_seq", db, txn)) {
                    // Unboxing the scalar to long needs reverse_seq to hold a row from
                    // CreateTables; on an empty table ExecuteScalar yields null and the unboxing
                    // throws.
                    result = (long)cmd.ExecuteScalar();
                }
                using(var cmd = new SQLiteCommand("update reverse_seq set id=id-1", db, txn)) {
                    cmd.ExecuteNonQuery();
                }
                return result;
            }

        }
        /// <summary>
        /// Reads only the first row whose filename key matches, and returns null when there is
        /// none.
        /// </summary>
        internal static VcfMetaRecord FindVcfRecord(SQLiteConnection db, SQLiteTransaction txn, string fileName) {
            using(var cmd = new SQLiteCommand(VCF_QUERY_BASE + " where filename=:name", db, txn)) {
                cmd.Parameters.AddWithValue("name", fileName);
                using(var rder = cmd.ExecuteReader()) {
                    if(rder.Read()) {
                        return GetVcfMetaRecord(rder);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts a vcf_meta row with a counter-issued id and builds the returned record from the
        /// same values, without reading the row back. A missing length is stored as 0 and a missing
        /// time uses the local clock; map set columns stay NULL in the table, while the record
        /// carries map set 0, a null name and a SNP count of 0.
        /// </summary>
        internal static VcfMetaRecord CreateVcfRecord(SQLiteConnection db, SQLiteTransaction txn, string fileKey, 
                                                      string originalFileName, long? fileLength, DateTime? lastModTime,
                                                      int version=1) 
        {
            lastModTime = lastModTime ?? DateTime.Now;
            var id = GetNextId(db, txn);
            using(var cmd = new SQLiteCommand(
               @"insert into vcf_meta(vcf_id,filename,original_path,timestamp,filesize,version) 
                    values(:vcfId,:filename,:originalPath,:timestamp,:filesize,:version)", 
                db, txn)) {
                var len = fileLength ?? 0;
                cmd.Parameters.AddWithValue("vcfId", id);
                cmd.Parameters.AddWithValue("filename", fileKey);
                cmd.Parameters.AddWithValue("originalPath", originalFileName);
                cmd.Parameters.AddWithValue("timestamp", lastModTime);
                cmd.Parameters.AddWithValue("filesize", len);
                cmd.Parameters.AddWithValue("version", version);
                cmd.ExecuteNonQuery();
                return new VcfMetaRecord(id, originalFileName, len, lastModTime.Value, 0, null, version, 0);
            }            
        }
        /// <summary>
        /// Used when converting VCF files
        /// </summary>
        /// <param name="db">      
        /// SQLite database connection.
        /// </param>
        /// <param name="txn">     
        /// SQLite transaction
        /// </param>
        /// <param name="vcfId">   
        /// The VCF file unique identifier to delete
        /// </param>
        public static void DeleteVcfRecord(SQLiteConnection db, SQLiteTransaction txn, long vcfId) {
            // Child rows go first: lib_genome_pair is found through a subquery on dna_library, so
            // it must run before the dna_library rows are deleted, or those pairs could no longer
            // be reached.
            using(var cmd = new SQLiteCommand(@"delete from snp_bin where vcf_id=:vcfId;
              delete from lib_genome_pair where dna_library_id in (select dna_library_id from dna_library where vcf_id=:vcfId);
              delete from dna_library where vcf_id=:vcfId;
              delete from vcf_meta where vcf_id=:vcfId;", 
                db, txn)) {
                cmd.Parameters.AddWithValue("vcfId", vcfId);
                cmd.ExecuteNonQuery();
                // Every exception from this statement is swallowed, not only a missing table, so
                // the deletes above take effect whatever happens here.
                try {
                    using(var del = new SQLiteCommand("delete from coverage_bin where vcf_id = :vcfId", db, txn)) {
                        del.Parameters.AddWithValue("vcfId", vcfId);
                        del.ExecuteNonQuery();
                    }
                }
                catch(Exception) {
                    //we are not nessasry to create this table first hence ignore if absent
                }
            }
        }
        /// <summary>
        /// Used to create informative record genotypes or sample ids(DNA sample names)
        /// </summary>
        /// <param name="db">          
        /// SQLite database connection
        /// </param>
        /// <param name="txn">         
        /// SQLite transaction
        /// </param>
        /// <param name="vcf">         
        /// Current VCF file informative record.
        /// </param>
        public static void CreateGenotypes(SQLiteConnection db, SQLiteTransaction txn, 
                                           Vcf vcf) 
        {
            // order_no numbers samples from 0 in the order SampleIds yields them, and
            // OrderToDnaLibId receives the same mapping in memory, so a sample's position leads
            // straight to its library id.
            var order = 0;
            // Only a null list is rejected; an empty sample list inserts nothing and returns
            // normally.
            if(vcf.SampleIds == null) {
                throw new FormatException("No genotype names were found in the VCF file; make sure it contains a line starts with #CHROM");
            }
            foreach(var name in vcf.SampleIds) {
                var dnaLibId = GetNextId(db, txn);
                using(var cmd = new SQLiteCommand(
                     @"insert into dna_library(dna_library_id,lib_name,order_no,vcf_id)
                  values(:dnaLibId,:genName,:orderNo,:vcfId)", db, txn)) {
                    cmd.Parameters.AddWithValue("genName", name);
                    cmd.Parameters.AddWithValue("orderNo", order);
                    cmd.Parameters.AddWithValue("vcfId", vcf.VcfId);
                    cmd.Parameters.AddWithValue("dnaLibId", dnaLibId);
                    cmd.ExecuteNonQuery();
                    vcf.OrderToDnaLibId[order++] = dnaLibId;
                }
            }
        }
        /// <summary>
        /// Used to create genotype GENOME_dna library pairs or iformative contig library pairs.
        /// </summary>
        /// <param name="session">      
        /// SQLite database session
        /// </param>
        /// <param name="vcfId">        
        /// Informative VCF file unique identifier.
        /// </param>
        /// <param name="contig">       
        /// Informative contig(chromosome name)
        /// </param>
        /// <param name="chromName"> Chromosome name(just redundant)</param>

        public static void CreatePairs(SQLiteSession session, long vcfId, VcfContigPairs contig, string chromName) {
            // Rebuilds the order_no to dna_library_id map from the database rather than from a Vcf
            // object, so only vcfId is needed. The libraries must already exist from
            // CreateGenotypes, or no pairs are created.
            var dnaLibIdsByGenotype = new Dictionary<int, long>();
            using(var stmt = new SQLiteCommand(@"select order_no, dna_library_id from dna_library 
                 where vcf_id=:vcfId order by dna_library_id", session.Db, session.Txn)) {
                using(var r = stmt.ExecuteReader()) {
                    while(r.Read()) {
                        var dnaLibId = (long) r["dna_library_id"];
                        var ord = (int) (long) r["order_no"];
                        dnaLibIdsByGenotype[ord] = dnaLibId;
                    }                
                }
            }
            // The returned map is keyed by dna_library_id with pair_id values, and its entries are
            // added to contig.PairIds.
            contig.PairIds.AddRange(CreatePairs(session, vcfId, chromName, dnaLibIdsByGenotype));           
        }

        /// <summary>
        /// Inserts one lib_genome_pair row per library for this chromosome, reusing one prepared
        /// command whose parameter values change on each pass. Only the dictionary's values are
        /// used; if one library id appears under two keys, it gets two pairs and the result keeps
        /// the later one.
        /// </summary>
        public static IDictionary<long, long> CreatePairs(SQLiteSession session, long vcfId, string chromName, IDictionary<int, long> dnaLibIdsByGenotype) {
            var result = new Dictionary<long, long>();
            using(var cmd = new SQLiteCommand(
               @"insert into lib_GENOME_pair(pair_id,chrom_name,dna_library_id)
              values(:pairId,:chromName,:dnaLibId)", session.Db, session.Txn)) {
                var paidIdParam = cmd.Parameters.Add("pairId", System.Data.DbType.Int64);
                var chromParam = cmd.Parameters.Add("chromName", System.Data.DbType.String);
                var dnaLibIdParam = cmd.Parameters.Add("dnaLibId", System.Data.DbType.Int64);
                //loop for dnaLibIds
                foreach(var dnaLibId in dnaLibIdsByGenotype.Values) {
                    // Each library takes its own id from the shared counter; three libraries get
                    // three consecutive, descending pair ids.
                    var pairId = GetNextId(session.Db, session.Txn);
                    paidIdParam.Value = pairId;
                    chromParam.Value = chromName;
                    dnaLibIdParam.Value = dnaLibId;
                    cmd.ExecuteNonQuery();
                    result[dnaLibId] = pairId;
                }
            }
            return result;
        }

        /// <summary>
        /// For each entry in vcf.Contigs, reads every library of the file in id order and inserts
        /// one pair per library, then replaces vcf.AllPairs with the new map keyed by chromosome
        /// name. For example, 2 contigs and 3 samples give 6 pair rows and use 6 counter ids. A
        /// repeated contig id inserts another set of rows and replaces its dictionary entry.
        /// </summary>
        public static void CreateAllPairs(SQLiteConnection db, SQLiteTransaction txn, Vcf vcf) {
            var allPairs = new Dictionary<string, VcfContigPairs>();
            using(var selCmd = new SQLiteCommand(@"select dna_library_id from dna_library 
                 where vcf_id=:vcfId order by dna_library_id", db, txn)) {
                // The select command is built once, outside the loop, and executed again for each
                // contig, so the full library list is read on every pass.
                foreach(var chromName in vcf.Contigs.Select(c => c.Id)) {
                    var contig = allPairs[chromName] = new VcfContigPairs(chromName);
                    using(var ins = new SQLiteCommand(
                       @"insert into lib_GENOME_pair(pair_id,chrom_name,dna_library_id)
                    values(:pairId,:chromName,:dnaLibId)", db, txn)) {
                        var paidIdParam = ins.Parameters.Add("pairId", System.Data.DbType.Int64);
                        var chromParam = ins.Parameters.Add("chromName", System.Data.DbType.String);
                        var dnaLibIdParam = ins.Parameters.Add("dnaLibId", System.Data.DbType.Int64);
                        //loop for dnaLibIds
                        selCmd.Parameters.AddWithValue("vcfId", vcf.VcfId);
                        using(var r = selCmd.ExecuteReader()) {
                            while(r.Read()) {
                                var dnaLibId = (long) r["dna_library_id"];
                                var pairId = GetNextId(db, txn);
                                paidIdParam.Value = pairId;
                                chromParam.Value = chromName;
                                dnaLibIdParam.Value = dnaLibId;
                                ins.ExecuteNonQuery();
                                // Keyed by dna_library_id, so the pair for a given library on this
                                // chromosome can be found directly.
                                contig.PairIds[dnaLibId] = pairId;
                            }
                        }
                    }
                }
            }
            // Assigned only after all inserts succeed; an exception partway through leaves
            // vcf.AllPairs unchanged, while the rows already inserted remain in the transaction.
            vcf.AllPairs = allPairs;
        }
        /// <param name="vcfId">        
        /// Informative VCF file unique identifier.
        /// </param>
        /// <param name="newMapSetId">        
        /// Map set unique identifier.
        /// </param>
        /// <param name="newMapSetName">      
        /// Map set name.
        /// </param>
        [CanBeNull]
        public static MapSetChangedEventArgs UpdateMapSet(SQLiteConnection db, SQLiteTransaction txn,
                                                          long vcfId, NumId newMapSetId,
                                                          string newMapSetName)
        {
            // These defaults remain when no vcf_meta row matches vcfId: the update then changes
            // nothing, and the returned args carry old id 0 and a null file name.
            long oldValue = 0;
            string fileName = null;
            using(var stmt = new SQLiteCommand(@"select filename, ifnull(map_set_id, 0) msi 
               from vcf_meta where vcf_id=:vcfId", db, txn)) {
                stmt.Parameters.AddWithValue("vcfId", vcfId);
                using(var r = stmt.ExecuteReader()) {
                    if(r.Read()) {
                        oldValue = (long)r["msi"];
                        fileName = (string)r["filename"];
                    }
                }
            }
            using(var cmd = new SQLiteCommand(@"update vcf_meta 
               set map_set_id=:mapSetId, map_set_name=:mapSetName 
               where vcf_id=:vcfId", db, txn)) {
                cmd.Parameters.AddWithValue("mapSetId", newMapSetId);
                cmd.Parameters.AddWithValue("mapSetName", newMapSetName);
                cmd.Parameters.AddWithValue("vcfId", vcfId);
                cmd.ExecuteNonQuery();
                var origin = new Origin(fileName, new NumId(vcfId));
                var args = new MapSetChangedEventArgs(new NumId(oldValue), newMapSetId, origin, true);
                return args;
            }
        }
        /// <summary>
        /// Used to set map ordinal numbers in the SNP tiles.
        /// </summary>
        /// <param name="db">        
        /// SQLite database connection.
        /// </param>
        /// <param name="txn">       
        /// SQLite transaction
        /// </param>
        /// <param name="vcfId">        Informative VCF file unique identifier.
        /// </param>
        /// <param name="mapSetId">        Map set unique identifier.
        /// </param>
        /// <param name="maps">      Collection of maps.
        /// </param>
        public static void UpdatePairs(SQLiteConnection db, SQLiteTransaction txn,
                                       long vcfId, NumId mapSetId, IDictionary<string, MapItem> maps) {
            // Selects only this file's pairs whose vcf_meta.map_set_id already equals mapSetId, so
            // UpdateMapSet must store the map set first; otherwise playback is empty and nothing
            // is updated.
            var playback = new Dictionary<long, string>();
            // Keyed by pair_id, so each pair is updated once even though the query joins through
            // dna_library and vcf_meta.
            using(var qry = new SQLiteCommand(@"select pair_id,chrom_name from lib_genome_pair
               join dna_library dl using(dna_library_id)
               join vcf_meta using(vcf_id)
               where map_set_id=:mapSetId 
               and dl.vcf_id=:vcfId order by pair_id", db, txn)) {
                qry.Parameters.AddWithValue("mapSetId", mapSetId.Value);
                qry.Parameters.AddWithValue("vcfId", vcfId);
                using(var r = qry.ExecuteReader()) {
                    while(r.Read()) {
                        var pairId = (long)r["pair_id"];
                        var mapName = (string)r["chrom_name"];
                        playback[pairId] = mapName;
                    }
                }
            }
            if(playback.Count == 0) {
                return;
            }
            // Every selected pair gets a value: the matching map's GenomeDnaId, or
            // NOT_VALID_GENOME_DNA_ID (-1) with a trace warning when maps has no entry for the
            // chromosome name. No selected pair is left with a NULL genome_dna_id, and name
            // matching follows the comparer that maps was built with.
            foreach(var pb in playback) {
                using(var cmd = new SQLiteCommand(@"update lib_genome_pair set genome_dna_id=:gdId
               where pair_id=:pairId", db, txn)) {
                    MapItem mapItem;
                    if(maps.TryGetValue(pb.Value, out mapItem)) {
                        var gdID = mapItem.GenomeDnaId;
                        cmd.Parameters.AddWithValue("pairId", pb.Key);
                        cmd.Parameters.AddWithValue("gdId", gdID);
                        cmd.ExecuteNonQuery();
                    }
                    else {
                        Trace.TraceWarning("Cannot match VCF map name " + pb.Value + " with the database");
                        cmd.Parameters.AddWithValue("pairId", pb.Key);
                        cmd.Parameters.AddWithValue("gdId", NOT_VALID_GENOME_DNA_ID);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Lists tile headers for one library without reading blob contents: length(block) gives
        /// only the size, and rows are ordered by chromosome name, then position. Pos is the stored
        /// value (start + 1), ready to pass back to UnpackTileFromDb together with PairId and
        /// VcfId. The query runs outside any transaction.
        /// </summary>
        public static IList<VcfSnpTile> GetTiles(SQLiteConnection db, long dnaLibraryId) {
            var tiles = new List<VcfSnpTile>();
            using(var cmd = new SQLiteCommand(
               @"select length(block) len, pos, snp_count, chrom_name,pair_id,vcf_id from snp_bin
               join lib_genome_pair using(pair_id)
               where dna_library_id=:dnaLibraryId order by chrom_name, pos", db)) {
                cmd.Parameters.AddWithValue("dnaLibraryId", dnaLibraryId);
                using(var r = cmd.ExecuteReader()) {
                    while(r.Read()) {
                        tiles.Add(new VcfSnpTile {
                            BlockLength = (long) r["len"],
                            Pos = (int) (long) r["pos"],
                            SnpCount = (int) (long) r["snp_count"],
                            ChromName = (string) r["chrom_name"],
                            PairId = (long) r["pair_id"],
                            VcfId = (long) r["vcf_id"]
                        });
                    }
                }
            }
            return tiles;
        }
        /// <summary>
        /// Stores one coverage bin using the same one-based pos rule as tiles, so binStart 0 is
        /// written as pos 1; sum and max go into their own columns beside the blob.
        /// </summary>
        public static void SaveCoverageBin(SQLiteConnection db, SQLiteTransaction txn, long vcfId, long pairId, int binStart, 
                                           int sum, int max, byte[] outBytes)
        {
            using(var cmd = new SQLiteCommand(@"insert into coverage_bin
                 (vcf_id, pair_id, pos, block, sum_value, max_value) 
              values
                 (:vcfId, :pairId, :binStart, :block, :sumValue, :maxValue)", db, txn)) {
                cmd.Parameters.AddWithValue("vcfId", vcfId);
                cmd.Parameters.AddWithValue("pairId", pairId);
                cmd.Parameters.AddWithValue("binStart", binStart + 1);
                cmd.Parameters.AddWithValue("block", outBytes);
                cmd.Parameters.AddWithValue("sumValue", sum);
                cmd.Parameters.AddWithValue("maxValue", max);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
