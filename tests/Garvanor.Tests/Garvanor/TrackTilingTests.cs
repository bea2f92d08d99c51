/*
 * Checks TileProvider's tiling with a provider of 100-wide tiles whose Load does nothing. GetTiles
 * cuts a region into aligned tiles, creates missing ones through CreateTile and queues their
 * loading. AnyTileReady is raised as each tile becomes ready. Later GetTiles calls evict loaded
 * tiles that lie outside the current view plus a margin, unless a viewport still covers them.
 * Starts reads the tile dictionary under SyncRoot because loading runs on other threads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Qualara.Common;
using Qualara.Threading;
using global::Garvanor.Tiles;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// A track cuts a region into tiles aligned on the tile size, loads them on its queue, and
    /// drops loaded tiles that fall outside the view and its margin unless a viewport retains them.
    /// </summary>
    public class TrackTilingTests
    {
        private class Tile : TrackTile
        {
            public Tile(Interval nucRange, TrackTile prototype) : base(nucRange, prototype, TileStatus.EMPTY) { }
            /// <summary>
            /// Does no work, so the tests measure only the provider's cutting, queueing and
            /// eviction.
            /// </summary>
            public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token) { }
        }

        private class Provider : TileProvider<Tile>
        {
            /// <summary>
            /// 100 is the tile size, so tile starts are multiples of 100 and each tile spans its
            /// start to start + 99.
            /// </summary>
            public Provider() : base(100) { }
            protected override Tile CreateTile(Interval nucRange, Tile prototype) { return new Tile(nucRange, prototype); }
            /// <summary>
            /// Copies the keys, which are tile starts, under the lock so callers get a snapshot
            /// while loading threads may still change Tiles.
            /// </summary>
            public ICollection<int> Starts { get { lock (SyncRoot) return Tiles.Keys.ToList(); } }
        }

        private static void LoadAll(Provider provider, Interval region)
        {
            // The expected count comes from the same region before GetTiles runs, so the ready
            // events can be matched exactly.
            int expected = provider.CountTiles(region), ready = 0;
            using (var done = new ManualResetEventSlim())
            {
                // The handler is attached before GetTiles so no ready event is missed. Interlocked
                // keeps the count exact when events arrive on several threads, and only the event
                // that reaches the expected count sets done.
                provider.AnyTileReady += (s, e) => { if (Interlocked.Increment(ref ready) == expected) done.Set(); };
                provider.GetTiles(region);
                // The wait is bounded so a tile that never loads fails the test instead of hanging
                // it.
                Assert.True(done.Wait(10000), "tiles were not loaded");
            }
        }

        [Fact]
        public void ARegionIsCutIntoAlignedTilesThatLoad()
        {
            using (var provider = new Provider())
            {
                var region = new Interval(250, 420);
                var tiles = provider.GetTiles(region).ToList();

                // 250 rounds down to 200, and 420 falls inside 400..499, giving tiles 200, 300 and
                // 400.
                Assert.Equal(3, provider.CountTiles(region));
                Assert.Equal(new[] { 200, 300, 400 }, tiles.Select(t => t.NucRange.Left));
                Assert.Equal(new[] { 299, 399, 499 }, tiles.Select(t => t.NucRange.Right));
            }

            using (var provider = new Provider())
            {
                LoadAll(provider, new Interval(250, 420));
                Assert.All(provider.GetTiles(new Interval(250, 420)), t => Assert.True(t.IsReady));
            }
        }

        [Fact]
        public void LoadedTilesFarFromTheViewAreDroppedUnlessAViewportRetainsThem()
        {
            using (var provider = new Provider())
            {
                LoadAll(provider, new Interval(250, 420));
                // This call both creates tile 500 and evicts loaded tiles outside the new view's
                // margin.
                provider.GetTiles(new Interval(550, 560));
                // 400..499 lies within the one-tile margin of the new view; 200 and 300 do not.
                Assert.Equal(new[] { 400, 500 }, provider.Starts.OrderBy(s => s));
            }

            using (var provider = new Provider())
            using (var viewPort = provider.CreateViewPort(new Interval(250, 420)))
            {
                LoadAll(provider, new Interval(250, 420));
                provider.GetTiles(new Interval(1000, 1010));
                // Tile 1000 is added and nothing is evicted, because 200, 300 and 400 all lie
                // under the viewport.
                Assert.Equal(new[] { 200, 300, 400, 1000 }, provider.Starts.OrderBy(s => s));

                // At 450..460 the viewport covers only tile 400, so the next GetTiles drops 200
                // and 300.
                viewPort.NucRange = new Interval(450, 460);
                provider.GetTiles(new Interval(1000, 1010));
                Assert.Equal(new[] { 400, 1000 }, provider.Starts.OrderBy(s => s));
            }
        }
    }
}
