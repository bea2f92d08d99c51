/*
 * Exercises two on-disk stores across a close and reopen. The first is DiskBackedCache over a
 * temporary file, with a memory layer that keeps nothing, so reads must come from what was written
 * to disk. The second is ContigBlockStore over one MemoryStream that outlives the first store.
 */
using System.IO;
using System.Linq;
using Qualara.Cache.Object;
using Qualara.Db;
using Qualara.IO.Block;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// The disk cache behind the track caches: what it stores survives a restart of the program.
    /// </summary>
    public class DiskBackedCacheTests
    {
        /// <summary>
        /// A memory cache that holds nothing, so every read goes to the disk.
        /// </summary>
        sealed class NoMemoryCache : IObjectCache
        {
            /// <summary>
            /// Set and TryGet both report failure, so the DiskBackedCache above can never answer a
            /// read from memory.
            /// </summary>
            public int Count => 0;
            public bool Set<T>(string key, T value) => false;
            public T Get<T>(string key) => default(T);

            public bool TryGet<T>(string key, out T value)
            {
                value = default(T);
                return false;
            }

            public bool Remove<T>(string key) => false;
            public void FlushAll() { }
        }

        /// <summary>
        /// Each call builds a new cache on the given file. The second open therefore sees only what
        /// the first one put on disk.
        /// </summary>
        static DiskBackedCache Open(string file) => new DiskBackedCache
        {
            MemoryCache = new NoMemoryCache(),
            Config = new DiskBackedCacheConfig { CacheFileName = file, CachePrimitives = true }
        };

        [Fact]
        public void StoredValuesAreReadBackAfterReopeningAndRemovedOnesAreNot()
        {
            // A GUID in the name keeps runs from sharing a file, and the finally block deletes it
            // even when an assertion fails.
            var file = Path.Combine(Path.GetTempPath(), "qualara-cache-" + System.Guid.NewGuid() + ".bin");
            try
            {
                using (var cache = Open(file))
                {
                    cache.Set("tile:1", "ACGT");
                    cache.Set("tile:2", new string('n', 5000));
                    cache.Set("gone", "x");
                    cache.Remove<string>("gone");
                    // Writes go to the disk on the cache's own thread; closing drops those still queued.
                    var waited = System.Diagnostics.Stopwatch.StartNew();
                    // Two entries are expected, tile:1 and tile:2, because "gone" was removed. The
                    // wait is capped at five seconds so that a stalled writer cannot hang the
                    // test.
                    while (cache.GetStats().EntryCount < 2 && waited.ElapsedMilliseconds < 5000)
                        System.Threading.Thread.Sleep(10);
                }

                using (var cache = Open(file))
                {
                    Assert.True(cache.TryGet("tile:1", out string first));
                    Assert.Equal("ACGT", first);
                    Assert.True(cache.TryGet("tile:2", out string second));
                    Assert.Equal(5000, second.Length);
                    // A removed key and a key that was never set both miss after the reopen.
                    Assert.False(cache.TryGet("gone", out string _));
                    Assert.False(cache.TryGet("never", out string _));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AContigBlockStoreOpenedOnSavedBlocksListsAndDeletesThem()
        {
            // With disposeStream false, disposing the first store leaves the stream open for the
            // second one.
            var stream = new MemoryStream();
            using (var store = new ContigBlockStore(stream, 1000, disposeStream: false))
            {
                store.SaveBlock("chr1", new NumId(7L), 0, new byte[] { 1, 2 });
                store.SaveBlock("chr1", new NumId(7L), 1, new byte[] { 3 });
            }

            // The stream is rewound so that the second store, opened with loadExisting, reads the
            // saved blocks from the start.
            stream.Position = 0;
            using (var store = new ContigBlockStore(stream, 1000, disposeStream: false, loadExisting: true))
            {
                Assert.Equal(new[] { 0, 1 }, store.LoadOrderedBlocks("chr1", new NumId(7L)).Select(b => b.Key.BlockIndex));
                Assert.Equal(new byte[] { 3 }, store.LoadAllBlocks().Last().Value);
                // DeleteBlocks returns how many blocks it removed for the name: here the two saved
                // above.
                Assert.Equal(2, store.DeleteBlocks("chr1"));
            }
        }
    }
}
