/*
 * Collects, for one genome region, the set of upper-case variant strings at each position, drawn
 * from SNP tiles through a bounded producer-consumer queue. The calling thread enqueues tiles and
 * blocks once queued estimated size passes about 100 MB. The worker threads dequeue tiles, skip
 * those outside the region and decode the rest into their own lists. After all workers are joined,
 * the lists are merged into the shared result sets. LoadTilesAndExtractVariants first asks the DAO
 * to stream tiles and falls back to a bulk load. CompareAssaySnps orders allele strings with "*"
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.Common.ByteString;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using JetBrains.Annotations;
using System.Linq;

namespace NorveRel.Snp
{
    public static class SnpUtils
    {
        public static IDictionary<int, ICollection<string>> ExtractVariantsInRegion(IEnumerable<SnpTile> compressedBlocks, [NotNull] Interval region, char deletionSymbol = '-')
        {
            // Each position's collection is a HashSet, so a variant reported by several tiles or
            // threads is kept once.
            var results = new SafeDictionary<int, ICollection<string>>(() => new HashSet<string>());
            AppendVariantsInRegion(results, compressedBlocks, region, deletionSymbol);
            return results;
        }

        public static void AppendVariantsInRegion(SafeDictionary<int, ICollection<string>> results, IEnumerable<SnpTile> snpTiles,
			[NotNull] Interval region, char deletionSymbol = '-')
		{
            int start = region.Left;
            int end = region.Right;
            Interval dirRegion = new Interval(start, end);

            // Uses one worker fewer than the core count, with at least one; for example, 8 cores
            // give 7 workers.
            var processorCount = Math.Max(1, Environment.ProcessorCount - 1);
            var queueThreads = new Thread[processorCount];
            // One list per worker, so decoding needs no lock; all lists are merged after the
            // joins.
            var threadResults = new List<KeyValuePair<int, string>>[processorCount];

            // A total memory limit for the queue
            long totalSize = 0L;

			// FIFO queue: the producer adds at the front and workers take from the back. The
			// queue, totalSize and done are read and written only under lock(queue).
			var queue = new LinkedList<SnpTile>();

			var done = false;

            // Create and start consuming/decoding threads
            for (var i = 0; i < processorCount; i++)
			{
				queueThreads[i] = new Thread(o =>
				{
					var threadId = (int)o;

					var result = new List<KeyValuePair<int, string>>();
					threadResults[threadId] = result;

                    while (true)
					{
						SnpTile tile;

						lock (queue)
						{
							// A worker sleeps while the queue is empty. It leaves the loop once
							// done is set and nothing is left to take.
							while (queue.Count == 0)
							{
								if (done)
									break;

								Monitor.Wait(queue); // wait until queue changes
							}

							if (done && queue.Count == 0)
								break;

							tile = queue.Last();
							queue.RemoveLast();
							totalSize -= tile.EstimatedSizeBytes;

							// Wakes the producer, which may be waiting for totalSize to drop below
							// the limit.
							Monitor.PulseAll(queue);
						}

						// A tile covers Pos up to Pos + SNP_TILE_SIZE; tiles that don't touch the
						// region are dropped before any decoding.
						if (!new Interval(tile.Pos, tile.Pos + Snps.SNP_TILE_SIZE).Touches(region))
							continue;

						// In the old diploid format each SNP contributes Var1 and Var2 through
						// AddVariant. In other formats each allele char is upper-cased, unless the
						// SNP is an indel: a reference indel yields its first reference char, and
						// any other indel yields the tile's indel entry at that position for the
						// char's index.
						if (tile.PloidFormat == SnpPloidFormat.OldDiploidOnly)
						{
							foreach (var snp in SnpDao.DecodeSnpTileAsStream(tile, dirRegion))
							{
                                if (tile.PloidFormat == SnpPloidFormat.OldDiploidOnly)
								{
									AddVariant(result, snp.Pos, snp.Var1, deletionSymbol);
									AddVariant(result, snp.Pos, snp.Var2, deletionSymbol);
								}
                            }
                        }
						else
							foreach (var snp in SnpDao.DecodeSnpTileAsStream(tile, dirRegion))
								foreach (var var in snp.VariablesChar)
									result.Add(new KeyValuePair<int, string>(snp.Pos, snp.IsIndel
                                        ? (snp.IsReference
                                            ? snp.GetRefFirstChar.ToString().ToUpper()
                                            : tile.Indels[snp.Pos][SnpModel.ConvertCharToIndex(var)].ToString().ToUpper())
                                        : var.ToString(CultureInfo.InvariantCulture).ToUpper()));
                    }
                });

				// The loop index is passed as thread state, so each worker writes into its own
				// slot of threadResults.
				queueThreads[i].Start(i);
			}
            
            // Now that we have threads enqueuing & dequeuing, add all Tiles to the queue

            try
            {
            foreach (var tile in snpTiles)
            {
                var tileSize = tile.EstimatedSizeBytes;
                lock (queue)
                {
                    totalSize += tileSize;
                    queue.AddFirst(tile);
                    Monitor.PulseAll(queue);
                    // 100L << 20 is 104857600 bytes. The tile is added before this wait, so the
                    // queue can exceed the limit by one tile.
                    while (totalSize > 100L << 20) // wait with limit ~100Mb
                        Monitor.Wait(queue);
                }
            }

            }
            finally
            {
            // Runs even if enumerating the tiles throws, so workers always see done and the Join
            // calls below return.
            lock (queue) // no more DbSnpTiles will be read
			{
				done = true;
				Monitor.PulseAll(queue);
			}
            }

			// Wait until consuming/decoding threads finish
			for (var i = 0; i < processorCount; i++)
				queueThreads[i].Join();

            foreach (var result in threadResults)
				if (result != null)
					foreach (var snp in result)
						results[snp.Key].Add(snp.Value);
        }

        /// <summary>
        /// Maps an allele char to a variant string: 'n' and '+' are dropped, '-' becomes
        /// deletionSymbol, and any other char is upper-cased, so 'a' becomes "A".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddVariant(SafeDictionary<int, ICollection<string>> results, int pos, char var, char deletionSymbol = '-')
        {
            switch (var)
            {
                case 'n':
                    return;
                case '-':
                    results[pos].Add(deletionSymbol.ToString(CultureInfo.InvariantCulture));
                    return;
                case '+':
                    return;
            }

            results[pos].Add(char.ToUpper(var).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same mapping as the dictionary overload, but appends (pos, string) pairs to a worker's
        /// private list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddVariant(List<KeyValuePair<int, string>> results, int pos, char var, char deletionSymbol = '-')
        {
            switch (var)
            {
                case 'n':
                    return;
                case '-':
                    results.Add(new KeyValuePair<int, string>(pos, deletionSymbol.ToString(CultureInfo.InvariantCulture)));
                    return;
                case '+':
                    return;
            }

            results.Add(new KeyValuePair<int, string>(pos, char.ToUpper(var).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Streaming is tried first; a null stream or a NotSupportedException falls back to
        /// LoadSnpTilesInRegion. A null from the bulk load makes this method return null.
        /// </summary>
        public static IDictionary<int, ICollection<string>> LoadTilesAndExtractVariants(this INgsDao dao, NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null, char deletionSymbol = '-')
        {
            IEnumerable<SnpTile> tilesAndVariants = null;

            //  Try do Stream tiles from the NGS DAO...
            try
            {
                var snpTilesStream = dao.StreamSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip);
                if (snpTilesStream != null)
                    tilesAndVariants = snpTilesStream.Select(kvp => kvp.Value).Where(v => v != null);
            }
            catch (NotSupportedException)
            {
            }

            //  (... if not supported, load them all and return them)
            if (tilesAndVariants == null)
            {
                IDictionary<NumId, ICollection<SnpTile>> loadedTilesAndVariants = dao.LoadSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip);
                if (loadedTilesAndVariants == null) return null;
                tilesAndVariants = loadedTilesAndVariants.Where(kvp => kvp.Value != null).SelectMany(kvp => kvp.Value);
            }

            return ExtractVariantsInRegion(tilesAndVariants, region, deletionSymbol);
        }

        /// <summary>
        /// Orders "*" before every other var2 and treats two "*" values as equal. Otherwise
        /// comparison is invariant and ignores case; for example ("*","A") gives -1 and ("a","A")
        /// gives 0.
        /// </summary>
        public static int CompareAssaySnps(string var1, string var2)
        {
            if (string.Equals("*", var1))
            {
                if (!string.Equals("*", var2))
                    return -1;
                else
                    return 0;
            }

            return string.Compare(var1, var2, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
