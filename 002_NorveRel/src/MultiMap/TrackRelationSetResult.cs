using NorveRel.Orth;

namespace NorveRel.MultiMap {
    /// <summary>
    /// Wrapper to return a either a normal or compressed track relation set (as we don't want to have to decompress the set to just look at the
    /// Shade value), also import to know which it is during serialization (return value).
    /// </summary>
    public class TrackRelationSetResult {
        public ITrackRelationSet Normal { get; }
        public CompressedTrackRelationSet Compressed { get; }

        //useful for some things, and avoids lots of null checks
        public ITrackRelationInfo Info => Normal is ITrackRelationInfo info ? info : Compressed;

        public TrackRelationSetResult(ITrackRelationSet normal)
        {
            Normal = normal;
            Compressed = null;
        }

        public TrackRelationSetResult(CompressedTrackRelationSet compressed)
        {
            Normal = null;
            Compressed = compressed;
        }

        /// <summary>
        /// Decompresses on every call when only the compressed form is held; nothing is cached.
        /// </summary>
        public ITrackRelationSet DecompressSet()
        {
            return Normal ?? Compressed.Decompress();
        }

        /// <summary>
        /// Compresses on every call when only the normal form is held.
        /// </summary>
        public CompressedTrackRelationSet CompressSet()
        {
            return Compressed ?? CompressedTrackRelationSet.Compress(Normal);
        }
    }
}
