/*
 * Generic base for SNP tracks bound to one SnpChromModel. It stores the name, map model and key,
 * counts as loaded from construction, and builds its tile provider of type T lazily through the
 * subclass's CreateTileProvider, using double-checked locking on SyncRoot. Dispose releases the
 * provider only if one exists and implements IDisposable, and a finalizer calls the same Dispose.
 */
using System;
using NorveRel.Ngs;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;

namespace Garvanor.Tracks.Snp {
    public abstract class SnpTrackModelBase<T> : TrackModel, IDisposable where T : class, ITileProvider {
        public readonly object Key;
        private T tileProvider;
        public readonly SnpChromModel SnpChromModel;

        protected abstract T CreateTileProvider();

        public SnpController Controller { get; set; }

        public INgsDao NgsDao { get; set; }

        public T TileProvider {
            get {
                // The unlocked test serves the common case; the re-test under SyncRoot keeps
                // concurrent first callers from creating two providers.
                if (tileProvider != null) return tileProvider;
                lock (SyncRoot) {
                    // If CreateTileProvider returns null, the next access calls it again.
                    if (tileProvider == null) tileProvider = CreateTileProvider();
                }

                return tileProvider;
            }
        }

        public SnpTrackModelBase(MapModel mapModel, SnpChromModel chromModel, string name, object key) {
            SnpChromModel = chromModel;
            Name = name;
            MapModel = mapModel;
            Key = key;
            IsLoaded = true;
        }

        public override void Dispose() {
            // Read the field directly so that disposing never builds a provider just to dispose it.
            var disposable = tileProvider as IDisposable;
            if (disposable != null) disposable.Dispose();
        }

        /// <summary>
        /// Runs Dispose when the object is collected, so a created disposable provider is released
        /// even without an explicit Dispose call.
        /// </summary>
        ~SnpTrackModelBase() {
            Dispose();
        }
    }
}
