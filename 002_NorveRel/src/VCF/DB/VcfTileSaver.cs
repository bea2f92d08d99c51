/*
 * Loads a compressed VCF into a database contig by contig through caller-supplied insert
 * delegates. For each contig, one transaction inserts samples not seen in earlier contigs, then
 * inserts one contig pair per sample and keeps the returned ids. After that commit, two concurrent
 * tasks write SNP tiles and coverage tiles in batched transactions, each task on its own
 * connection. Each tile's sample order number is translated to its contig pair id through both
 * maps. The two tasks read the shared maps and add to one tile counter, and cancellation stops the
 * run after rolling back the current batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Threading;

namespace NorveRel.VCF.DB
{
    public class VcfTileSaver<TConn, TFactory> : IDisposable where TConn : ITransactional where TFactory : ITransactionFactory
    {
        private CompressedVcf vcf;
        private TFactory connectionFactory;
        /// <summary>
        /// Maps sample id to contig pair id for the contig being processed. It is cleared and
        /// refilled per contig, only while no tile task is running.
        /// </summary>
        private readonly IDictionary<NumId, NumId> contigPairIdBySampleId;
        /// <summary>
        /// Maps sample index to database sample id for the whole SaveTiles run, so a sample shared
        /// by several contigs is inserted once.
        /// </summary>
        private readonly IDictionary<int, NumId> sampleIds;
        private InsertSamplesHandler insertSamples;
        private InsertLibGenomePairsHandler insertLibGenomePairs;
        private InsertTilesHandler<SnpTileInfo> insertSnpTiles;
        private InsertTilesHandler<CoverageTileInfo> insertCoverageTiles;

        /// <summary>
        /// Both limits are passed to BulkBatcher. The constructor defaults are 1000 tiles and 5 *
        /// 1024 * 1024 = 5,242,880 bytes.
        /// </summary>
        public int BatchCount { get; set; }
        public long BatchSizeBytes { get; set; }

        /// <summary>
        /// Returned keys are stored as sample ids and later looked up by them, so they must match
        /// the ids passed in; otherwise InsertTiles throws ArgumentException for those samples'
        /// tiles.
        /// </summary>
        public delegate ICollection<KeyValuePair<NumId, NumId>> InsertLibGenomePairsHandler(TConn conn, ByteString contigName, IEnumerable<NumId> contigSampleIds);
        /// <summary>
        /// Must return each inserted SampleInfo with its new id, because the key's Index is what
        /// tiles are later matched on.
        /// </summary>
        public delegate ICollection<KeyValuePair<SampleInfo, NumId>> InsertSamplesHandler(TConn conn, IEnumerable<SampleInfo> samples);
        public delegate void InsertTilesHandler<TTile>(TConn conn, IEnumerable<KeyValuePair<NumId, TTile>> tiles) where TTile : ITileInfo;

        public VcfTileSaver(CompressedVcf vcf, TFactory connectionFactory, InsertSamplesHandler insertSamples, InsertLibGenomePairsHandler insertLibGenomePairs, InsertTilesHandler<SnpTileInfo> insertSnpTiles, InsertTilesHandler<CoverageTileInfo> insertCoverageTiles)
        {
            this.vcf = vcf;
            this.insertSamples = insertSamples;
            this.connectionFactory = connectionFactory;
            this.insertLibGenomePairs = insertLibGenomePairs;
            this.insertSnpTiles = insertSnpTiles;
            this.insertCoverageTiles = insertCoverageTiles;
            this.contigPairIdBySampleId = new Dictionary<NumId, NumId>();
            this.sampleIds = new Dictionary<int, NumId>();
            BatchCount = 1000;
            BatchSizeBytes = 5 * 1024 * 1024;
        }

        public void SaveTiles(ICancellableTask status = null)
        {
            var contigNames = vcf.GetContigNames();
            var processedContigs = 0;
            var totalContigs = contigNames.Count;
            var tasks = new Task<bool>[2];
            totalTiles = 0;
            sampleIds.Clear();

            foreach (var contigName in contigNames.Select(cn => new ByteString(cn)))
            {
                contigPairIdBySampleId.Clear();
                using (var conn = (TConn) connectionFactory.OpenConnection())
                {
                    conn.BeginTransaction();
                    var samplesInContig = vcf.GetSamplesForContig(contigName).CastList<SampleInfo>();
                    var xsampleIdsForContigList = new List<NumId>(samplesInContig.Count);
                    var newSamples = new List<SampleInfo>();
                    foreach (var sampleInfo in samplesInContig)
                    {
                        // A sample already inserted for an earlier contig reuses its id; only the
                        // rest go to insertSamples.
                        if (sampleIds.TryGetValue(sampleInfo.Index, out var sampleId))
                        {
                            xsampleIdsForContigList.Add(sampleId);
                        }
                        else
                        {
                            newSamples.Add(sampleInfo);
                        }
                    }

                    if (newSamples.Count > 0)
                    {
                        foreach (var idBySample in insertSamples(conn, newSamples))
                        {
                            // New ids are appended after the reused ones, so this list's order can
                            // differ from samplesInContig.
                            sampleIds[idBySample.Key.Index] = idBySample.Value;
                            xsampleIdsForContigList.Add(idBySample.Value);
                        }
                    }

                    foreach (var contigPair in insertLibGenomePairs(conn, contigName, xsampleIdsForContigList))
                    {
                        contigPairIdBySampleId[contigPair.Key] = contigPair.Value;
                    }

                    // Committed and closed before the tile tasks start, because those tasks open
                    // their own connections.
                    conn.Commit();
                }
                
                // Reports the contigs finished before this one: the third of ten contigs shows 2
                // of 10.
                var sampleProgress = new ProgressInfo(processedContigs, totalContigs);

                // The tasks are created unstarted and then started together, so SNP and coverage
                // tiles for a contig load concurrently; each lambda captures this iteration's
                // contigName.
                tasks[0] = new Task<bool>(() => InsertTiles(vcf.LoadSnpTiles(contigName), insertSnpTiles, sampleProgress, status));
                tasks[1] = new Task<bool>(() => InsertTiles(vcf.LoadCoverageTiles(contigName), insertCoverageTiles, sampleProgress, status));

                foreach (var task in tasks) task.Start();
                foreach (var task in tasks)
                {
                    try
                    {
                        // Result blocks until the task ends. False means cancellation, which ends
                        // the whole run and skips the remaining contigs.
                        if (!task.Result)
                            return;
                    }
                    catch (AggregateException ae)
                    {
                        // A single inner exception, such as the ArgumentException for an unknown
                        // sample, is rethrown wrapped in a QualaraException.
                        if (ae.InnerExceptions != null && ae.InnerExceptions.Count == 1)
                            throw new QualaraException(ae.Message, ae.InnerExceptions[0]);
                    }
                }

                processedContigs++;
            }
        }

        private long totalTiles = 0;

        private bool InsertTiles<TTile>(IEnumerable<TTile> tiles, InsertTilesHandler<TTile> insertTiles, ProgressInfo sampleProgress, ICancellableTask status) where TTile : ITileInfo, ISizeAware
        {
            // Each call opens its own connection, since the SNP and coverage calls run at the same
            // time.
            using (var conn = connectionFactory.OpenConnection())
            {
                var batcher = new BulkBatcher<TTile>(BatchCount, BatchSizeBytes);
                foreach (var batch in batcher.Batch(tiles))
                {
                    // Counts only the tiles the handler actually enumerated, because the Select
                    // projection is lazy and runs inside insertTiles.
                    long insertedCount = 0;
                    conn.BeginTransaction();

                    insertTiles((TConn) conn, batch.Select(tile =>
                    {
                        // A tile whose order number or sample id is not registered for this contig
                        // throws from inside the handler, which fails the task.
                        if (!sampleIds.TryGetValue(tile.GetSampleOrderNo(), out var sampleId))
                            throw new ArgumentException(string.Format("Unexpected sample order number {0}", tile.GetSampleOrderNo()));
                        if (!contigPairIdBySampleId.TryGetValue(sampleId, out var contigSampleId))
                            throw new ArgumentException(string.Format("Unexpected sample ID {0}", sampleId));
                        insertedCount++;
                        return new KeyValuePair<NumId, TTile>(contigSampleId, tile);
                    }));

                    // Cancellation is checked after a batch is sent but before commit. That batch
                    // is rolled back, while batches committed earlier stay saved.
                    if (status != null)
                    {
                        if (status.IsCancelled())
                        {
                            conn.Rollback();
                            return false;
                        }
                        // Interlocked because both tasks add to this counter. For example, batches
                        // of 1000 SNP tiles and 800 coverage tiles make the reported total 1800.
                        var lTotalTiles = Interlocked.Add(ref totalTiles, insertedCount);
                        status.Progress = new ProgressInfo(sampleProgress.Progress, sampleProgress.Maximum, lTotalTiles);
                    }
                    conn.Commit();
                }
            }
            return true;
        }

        public void Dispose()
        {
            // Clears the maps and drops references; the vcf and the factory are not disposed here.
            this.contigPairIdBySampleId.Clear();
            this.sampleIds.Clear();
            this.vcf = null;
            this.connectionFactory = default(TFactory);
            this.insertSamples = null;
            this.insertLibGenomePairs = null;
            this.insertSnpTiles = null;
            this.insertCoverageTiles = null;
        }
    }
}
