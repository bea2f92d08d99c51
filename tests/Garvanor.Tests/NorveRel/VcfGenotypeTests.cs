using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dao.Ngs;
using NorveRel.Common;
using NorveRel.Snp;
using NorveRel.SnpModels;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Reading a VCF file into SNP models as the NGS DAO does: VcfParser reads the header, the
    /// tiler writes each sample's tiles, and the tiles read back decode to SNP models.
    /// </summary>
    public class VcfGenotypeTests
    {
        private static readonly string VcfPath = Path.GetFullPath(Path.Combine("Data", "NorveRel", "genotypes.vcf"));

        private static readonly Lazy<VcfTiler> Tiled = new Lazy<VcfTiler>(() =>
        {
            Tile(VcfPath, out var chroms);
            Assert.Equal(new[] { "chr1", "chr2" }, chroms);
            var tiler = new VcfTiler(VcfFileDao.VcfRootDir);
            Assert.True(tiler.ReadIndexFiles(VcfPath, true));
            return tiler;
        });

        private class RecordingHandler : IVcfParseHandler
        {
            public IList<string> Samples;
            public IList<VcfContigPairs> Contigs;
            public long VcfId { get; set; }
            public void GotHeader(string fileFormat, IList<string> genotypeNames, IList<VcfContigPairs> contigs, IList<VcfInfo> infos)
            {
                Samples = genotypeNames;
                Contigs = contigs;
            }
            public void GotSnpLine(int genotypeOrderNo, VcfSnp snpLine, FileParseMessage warning) { }
            public void SaveSnpTile(long pairId, int snpCount, CompressedSnpBlock block) { }
            public void DeleteEmptyPairs() { }
            public IDictionary<long, long> CreatePairs(string chromName, IDictionary<int, long> dnaLibIdsByGenotype) => new Dictionary<long, long>();
            public void SaveCoverageTile(long pairId, string chromName, int genotypeOrderNo, CompressedCoverageBlock block) { }
            public void Close() { }
        }

        private static void Tile(string path, out List<string> chroms)
        {
            chroms = new List<string>();
            using (var fileSource = FileSourceFactory.GetFileSource(path))
            {
                Assert.True(fileSource.NextFile());
                new VcfParser(new RecordingHandler()).CreateTilesWhileReadingFile(fileSource, path, ref chroms, new ConsoleProgressReporter("tiling"));
            }
        }

        private static IEnumerable<SnpTile> Tiles(string chrom, string sample)
        {
            var tiler = Tiled.Value;
            int chromNo = tiler.GetChromOrderNo(chrom), sampleNo = tiler.GetSampleOrderNo(sample);
            foreach (byte tileNo in tiler.AllSampleTileNos[chromNo])
                yield return new SnpTile(tiler.ReadHeadBlockToMemory(chromNo, tileNo, false),
                    tiler.ReadTileBlockToMemory(chromNo, sampleNo, tileNo, false, TileBlockType.Snp), false);
        }

        private static Dictionary<int, SnpModel> Snps(string chrom, string sample) =>
            Tiles(chrom, sample).SelectMany(t => t.DecodeAsStream()).ToDictionary(s => s.Pos);

        private static ByteStringReader Reader(string text) => new ByteStringReader(new MemoryStream(Encoding.ASCII.GetBytes(text)));

        [Fact]
        public void VcfFile_TiledPerSample_ReadsBackAsSnpModels()
        {
            // Positions are 0-based; a heterozygous call is a mix of REF and ALT.
            var s1 = Snps("chr1", "S1");
            Assert.Equal(SnpModel.DosageType.Mix, s1[99].Dosage);
            Assert.Equal("ag", new string(s1[99].VariablesChar));
            // 1/2 names the second ALT.
            Assert.Equal("tg", new string(s1[249].VariablesChar));
            Assert.Equal(SnpModel.DosageType.AntiReference, s1[249].Dosage);

            var s2 = Snps("chr1", "S2");
            Assert.Equal(SnpModel.DosageType.AntiReferenceAndSame, s2[99].Dosage);
            // The no-call ./. gives S2 no SNP there.
            Assert.False(s2.ContainsKey(249));
            Assert.True(Snps("chr1", "S3")[99].IsReference);

            // Phased calls keep their allele order.
            Assert.Equal("ct", new string(Snps("chr2", "S1")[39].VariablesChar));
            var phased = Snps("chr2", "S2")[39];
            Assert.Equal("tc", new string(phased.VariablesChar));
            Assert.NotEqual(SnpModel.PhaseType.NotPhased, phased.Phase);
        }

        [Fact]
        public void IndelAlleles_AreAlignedAgainstRef()
        {
            var snps = Snps("chr1", "S1");
            Assert.True(snps[299].IsIndel);
            Assert.False(snps[99].IsIndel);

            var indels = Tiles("chr1", "S1").Select(t => t.DecodeSnps().Indels).Single();
            // A deletion shows '-' where REF has a base, an insertion is bracketed.
            Assert.Equal(new[] { "A-", "AT" }, indels[299].Select(a => a.ToString()).ToArray());
            Assert.Equal(new[] { "G[TT]", "G" }, indels[399].Select(a => a.ToString()).ToArray());
            // A reference call on a one-base REF is no indel.
            Assert.False(Snps("chr1", "S2")[399].IsIndel);
        }

        [Fact]
        public void LineWithMissingSampleColumns_StopsTiling()
        {
            var path = Path.Combine(Path.GetTempPath(), "short-line-" + Guid.NewGuid().ToString("N") + ".vcf");
            File.WriteAllText(path, string.Join("\n", File.ReadLines(VcfPath).Take(5)) + "\nchr1\t120\t.\tA\tG\t50\tPASS\t.\tGT\t0/1\t1/1\n");
            try
            {
                Assert.Throws<QualaraException>(() => Tile(path, out _));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Header_NamesDeclaredContigs_AndKeepsSamplesIncludedButNotExcluded()
        {
            var handler = new RecordingHandler();
            using (var reader = Reader(File.ReadAllText(VcfPath)))
                Assert.True(new VcfParser(handler).ParseHeader(reader, new[] { "S1", "S3" }, new[] { "S1" }));

            Assert.Equal(new[] { "S3" }, handler.Samples);
            Assert.Equal(new[] { "chr1", "chr2" }, handler.Contigs.Select(c => c.Id).ToArray());
            Assert.Equal(100000, handler.Contigs[0].Length);
        }

        /// <summary>
        /// The VCF index of a machine that has none yet, made as the NGS DAO makes it before its
        /// first file: the tables, committed by CreateTables itself, stay when the session ends.
        /// </summary>
        [Fact]
        public void ANewVcfIndexKeepsItsTables()
        {
            string name = "vcf-index-" + Guid.NewGuid().ToString("N") + ".sqlite";
            var db = new global::NorveRel.SQLite.SQLiteDatabaseFactory().CreateDatabase(name);
            db.CreateDataFile();
            try
            {
                using (var session = db.OpenSession(false))
                    VcfFileDao.CreateTables(session.Db, session.Txn);
                using (var session = db.OpenSession())
                    Assert.Empty(VcfFileDao.LoadAllMetaRecords(session.Db, session.Txn));
            }
            finally
            {
                File.Delete(Path.Combine(Path.GetTempPath(), name));
            }
        }

        /// <summary>
        /// SNP counts read from a VCF's index files stay with their own genotype, also when another
        /// genotype asked for has no row in the VCF index.
        /// </summary>
        [Fact]
        public void SnpCountsFromTheIndexFilesStayWithTheirOwnGenotypes()
        {
            var tiler = Tiled.Value;
            var factory = new global::NorveRel.SQLite.SQLiteDatabaseFactory();
            var db = factory.CreateDatabase(VcfFileDao.VCF_INDEX_DB);
            if (db.CreateDataFile())
                using (var session = db.OpenSession(false))
                    VcfFileDao.CreateTables(session.Db, session.Txn);
            void Run(string sql)
            {
                using (var session = db.OpenSession(false))
                {
                    using (var cmd = session.CreateCommand(sql))
                    {
                        cmd.Parameters.AddWithValue("path", VcfPath);
                        cmd.ExecuteNonQuery();
                    }
                    session.Commit();
                }
            }
            // genotype 987651 has no row; S2, genotype 987652, has one in a VCF of map set 987650
            Run("insert into vcf_meta(vcf_id, original_path, map_set_id, version) values(987650, :path, 987650, 1);" +
                "insert into dna_library(dna_library_id, vcf_id, lib_name) values(987652, 987650, 'S2')");
            try
            {
                var dao = new global::NorveRel.Ngs.VcfNgsDao { SQLiteDatabaseFactory = factory };
                var counts = dao.GetSnpCounts(new NumId(987650L), new[] { new NumId(987651L), new NumId(987652L) });
                var count = Assert.Single(counts);
                Assert.Equal(new NumId(987652L), count.Key);
                Assert.Equal(tiler.GetSampleSnpCount(tiler.GetSampleOrderNo("S2")), count.Value);
            }
            finally
            {
                Run("delete from dna_library where vcf_id = 987650; delete from vcf_meta where vcf_id = 987650");
            }
        }

        /// <summary>
        /// A VCF opened again, unchanged, at a new start (a new NGS DAO, as File > Open External
        /// Files... reaches it before the SNP tab's list has loaded) is shown with its stored
        /// record (its id, which its genotypes and map set hang on), not the blank one it was
        /// opened with.
        /// </summary>
        [Fact]
        public void AnUnchangedVcfOpenedAtANewStartShowsItsStoredRecord()
        {
            var path = Path.Combine(Path.GetTempPath(), "reopen-" + Guid.NewGuid().ToString("N") + ".vcf");
            File.Copy(VcfPath, path);
            var queue = new global::Qualara.Threading.QualaraTaskQueue(1);
            global::NorveRel.Ngs.VcfNgsDao dao = null;
            VcfMetaRecord Opened()
            {
                dao = new global::NorveRel.Ngs.VcfNgsDao { Queue = queue, FileBucket = queue.CreateBucket(1, "File", null), SQLiteDatabaseFactory = new global::NorveRel.SQLite.SQLiteDatabaseFactory() };
                VcfMetaRecord shown = null;
                var parsed = new System.Threading.ManualResetEventSlim();
                dao.VcfsChanged += (s, e) =>
                {
                    // parsed once it asks for a map set
                    shown = e.Vcfs.Select(u => u.VcfMetaRecord).FirstOrDefault(r => r.FileKey == path && r.Message == VcfMetaRecord.ASSIGN_MESSAGE) ?? shown;
                    if (shown != null)
                        parsed.Set();
                };
                Assert.True(dao.AddVcfRecord(path));
                Assert.True(parsed.Wait(TimeSpan.FromSeconds(60)));
                return shown;
            }
            VcfMetaRecord stored = null;
            try
            {
                stored = Opened();
                Assert.True(stored.VcfId > 0 && stored.SnpCount > 0);
                VcfMetaRecord again = Opened();
                Assert.Equal(stored.VcfId, again.VcfId);
                Assert.Equal(stored.SnpCount, again.SnpCount);
            }
            finally
            {
                if (stored != null)
                    dao.RemoveVcf(stored);
                queue.Cancel();
                queue.Dispose();
                File.Delete(path);
            }
        }

        /// <summary>
        /// A VCF that fails part way through its indexing ends its progress with the error, so the
        /// VCF form's contigs do not stay "Working..." beside it.
        /// </summary>
        [Fact]
        public void AVcfThatFailsToParseEndsItsProgress()
        {
            var path = Path.Combine(Path.GetTempPath(), "fails-" + Guid.NewGuid().ToString("N") + ".vcf");
            // past line 10000, where the tiler reports its progress, a line lacks a sample's column
            File.WriteAllLines(path, File.ReadLines(VcfPath).Take(4).Concat(Enumerable.Range(1, 10000)
                .Select(i => $"chr1\t{i}\t.\tA\tG\t50\tPASS\t.\tGT\t0/1\t1/1\t0/0")).Concat(new[] { "chr1\t20000\t.\tA\tG\t50\tPASS\t.\tGT\t0/1\t1/1" }));
            var queue = new global::Qualara.Threading.QualaraTaskQueue(1);
            var dao = new global::NorveRel.Ngs.VcfNgsDao { Queue = queue, FileBucket = queue.CreateBucket(1, "File", null), SQLiteDatabaseFactory = new global::NorveRel.SQLite.SQLiteDatabaseFactory() };
            VcfMetaRecord failed = null;
            var done = new System.Threading.ManualResetEventSlim();
            dao.VcfsChanged += (s, e) =>
            {
                failed = e.Vcfs.Select(u => u.VcfMetaRecord).FirstOrDefault(r => r.FileKey == path && r.Exception != null);
                if (failed != null)
                    done.Set();
            };
            try
            {
                Assert.True(dao.AddVcfRecord(path));
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
                Assert.Null(failed.Progress);
            }
            finally
            {
                queue.Cancel();
                queue.Dispose();
                File.Delete(path);
            }
        }

        /// <summary>
        /// A call naming an allele past the line's ALTs stops the tiling with the allele index's
        /// error, not one from the clean-up that names the line's contig.
        /// </summary>
        [Fact]
        public void AnAlleleNumberPastTheAlts_StopsTilingWithItsOwnError()
        {
            var path = Path.Combine(Path.GetTempPath(), "allele-" + Guid.NewGuid().ToString("N") + ".vcf");
            File.WriteAllText(path, string.Join("\n", File.ReadLines(VcfPath).Take(3)) + "\n#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\tFORMAT\tS1\nchr1\t100\t.\tA\tG\t50\tPASS\t.\tGT\t0/2\n");
            try
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => Tile(path, out _));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A call naming an ALT past the 15th is stored in whole bytes, a diploid's two and a
        /// haploid's one; it reads back, and so do the calls after it in the sample's tile.
        /// </summary>
        [Fact]
        public void ACallPastTheFifteenthAlt_ReadsBackWithTheCallsAfterIt()
        {
            var path = Path.Combine(Path.GetTempPath(), "many-alts-" + Guid.NewGuid().ToString("N") + ".vcf");
            File.WriteAllText(path, string.Join("\n", File.ReadLines(VcfPath).Take(2)) +
                "\n#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\tFORMAT\tS1\tS2" +
                "\nchr1\t100\t.\tA\tC,G,T,AC,AG,AT,ACC,ACG,ACT,AGC,AGG,AGT,ATC,ATG,ATT,ACCC\t50\tPASS\t.\tGT\t0/16\t16" +
                "\nchr1\t200\t.\tC\tT\t50\tPASS\t.\tGT\t0/1\t1\n");
            try
            {
                Tile(path, out _);
                var tiler = new VcfTiler(VcfFileDao.VcfRootDir);
                Assert.True(tiler.ReadIndexFiles(path, true));
                int chromNo = tiler.GetChromOrderNo("chr1");
                Dictionary<int, SnpModel> Read(string sample) => tiler.AllSampleTileNos[chromNo]
                    .Select(tileNo => new SnpTile(tiler.ReadHeadBlockToMemory(chromNo, tileNo, false),
                        tiler.ReadTileBlockToMemory(chromNo, tiler.GetSampleOrderNo(sample), tileNo, false, TileBlockType.Snp), false))
                    .SelectMany(t => t.DecodeAsStream()).ToDictionary(s => s.Pos);

                var s1 = Read("S1");
                Assert.True(s1[99].IsIndel);
                Assert.Equal("ct", new string(s1[199].VariablesChar));
                var s2 = Read("S2");
                Assert.True(s2[99].IsIndel);
                Assert.Equal("tt", new string(s2[199].VariablesChar));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NotAVcfFile_OrNoSampleColumns_IsRejected()
        {
            Assert.Throws<FormatException>(() => new VcfParser(new RecordingHandler()).ParseHeader(Reader("##fileformat=VCFv3.3\n")));

            var handler = new RecordingHandler();
            Assert.False(new VcfParser(handler).ParseHeader(Reader("##fileformat=VCFv4.1\n#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\n")));
            Assert.Null(handler.Samples);
        }
    }
}
