/*
 * Reads through a CachingSequenceDao backed by a TreeFileCache in a fresh temp folder, while a
 * counting backing DAO records every interval it is asked for. Repeating a read, widening it, and
 * reading through a second cache on the same folder show which intervals still reach the backing
 * DAO. The folder is deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvtaTo.DnaSequenceCache;
using NorveRel.Sequence;
using Qualara.Common;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class TreeFileCacheTests : IDisposable
    {
        /// <summary>
        /// 56 bases, so every interval read below, up to position 35, lies inside it.
        /// </summary>
        private const string Dna = "ACGTACGTTTGGCCAAGGTTACGATCGATCGGATCCATGCATGCAAATTTCCCGGG";

        /// <summary>
        /// Unique per test instance, so parallel or repeated runs never share cache files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "treefilecache-" + Guid.NewGuid().ToString("N"));

        /// <summary>A sequence DAO over one fixed sequence that records the intervals asked of it.</summary>
        private class CountingSequenceDao : ISequenceDao
        {
            public readonly List<Interval> Asked = new List<Interval>();

            public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> intervals)
            {
                // Appending under the list's own lock keeps concurrent calls from interleaving
                // their entries.
                lock (Asked)
                    Asked.AddRange(intervals);
                // Intervals are inclusive at both ends: Read(5, 25) asks for 5..25 and gets
                // Substring(5, 21), 21 characters.
                return intervals.Select(i => new KeyValuePair<Interval, string>(i, Dna.Substring(i.Start, i.Length))).ToList();
            }

            public int GetSequenceLength(NumId genomeDnaId) => Dna.Length;
            public bool IsAvailable => true;
            public bool Reconnect() => true;
        }

        private string Read(CachingSequenceDao dao, int start, int end)
        {
            // One interval goes in, and Single requires exactly one fragment back for it.
            return dao.GetDirectSequenceFragments(new NumId(7), new[] { new Interval(start, end) }).Single().Value;
        }

        private static string[] Asked(CountingSequenceDao dao)
        {
            // Sorted as text rather than by number, so "26..35" comes before "5..25".
            return dao.Asked.Select(i => i.Start + ".." + i.End).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void ARangeReadOnceComesFromTheDiskCacheAndAWiderReadAsksOnlyForTheRest()
        {
            // Chunks of 10 positions, so the ranges below cross chunk files.
            var config = new TreeFilesCacheConfig(1 << 20, root, 10);
            var backing = new CountingSequenceDao();
            var dao = new CachingSequenceDao { SequenceDao = backing, Cache = new TreeFileCache(config) };

            Assert.Equal(Dna.Substring(5, 21), Read(dao, 5, 25));
            // The repeat read is served from the cache, so the backing DAO still holds only the
            // first request.
            Assert.Equal(Dna.Substring(5, 21), Read(dao, 5, 25));
            Assert.Equal(new[] { "5..25" }, Asked(backing));

            Assert.Equal(Dna.Substring(0, 36), Read(dao, 0, 35));
            // Of 0..35, only the two pieces not yet cached, 0..4 and 26..35, reach the backing
            // DAO.
            Assert.Equal(new[] { "0..4", "26..35", "5..25" }, Asked(backing));

            // A new cache over the same folder finds what the first one saved.
            var reopened = new CachingSequenceDao { SequenceDao = backing, Cache = new TreeFileCache(new TreeFilesCacheConfig(1 << 20, root, 10)) };
            Assert.Equal(Dna.Substring(3, 30), Read(reopened, 3, 32));
            // 3..32 lies wholly inside the saved 0..35, so the reopened cache adds no request.
            Assert.Equal(3, backing.Asked.Count);
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}
