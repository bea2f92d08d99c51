/*
 * Holds, for one tile range, the quality index of each annotation id. The data is kept as
 * compressed bytes from the property store and as a decoded id-to-index dictionary. A tile built
 * from a prototype inherits both. The requested status then decides whether the dictionary is
 * rebuilt (READY), dropped (COMPRESSED) or the tile falls back to EMPTY when no bytes exist. Load
 * fetches bytes at most once per tile and decodes them through the parent's value-to-index map.
 * Field access is guarded by _sync.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.Annot;
using JetBrains.Annotations;
using Garvanor.Tiles;

namespace Garvanor.Tracks.Annot
{
    public class AnnotQualityTile : TrackTile
    {
        /// <summary>
        /// Each tile covers 2,048,000 bases, and the provider snaps lookups to multiples of this
        /// size.
        /// </summary>
        public const int TILE_SIZE = 2048000;
        private readonly AnnotQualityProvider _parent;
        private byte[] _annotQualifierComressedBytes;
        private IDictionary<NumId, byte> _idToQualityIndex;
        private readonly object _sync = new object();

        public AnnotQualityTile([NotNull] AnnotQualityProvider parent, [NotNull] Interval nucRange, [CanBeNull] TrackTile prototype, TileStatus newStatus)
            : base(nucRange, prototype, newStatus)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _parent = parent;
            // Without a prototype of this type, the tile starts EMPTY whatever status was
            // requested.
            var proto = prototype as AnnotQualityTile;
            if (proto == null)
            {
                Status = TileStatus.EMPTY;
                return;
            }

            switch (newStatus)
            {
                case TileStatus.EMPTY:
                case TileStatus.LOADING:
                case TileStatus.COMPRESSED:
                case TileStatus.READY:

                    // The bytes and dictionary are shared by reference with the prototype, not
                    // copied.
                    _annotQualifierComressedBytes = proto._annotQualifierComressedBytes;
                    _idToQualityIndex = proto._idToQualityIndex;
                    // When bytes exist, READY rebuilds the dictionary from them and COMPRESSED
                    // drops it. EMPTY and LOADING keep the prototype's dictionary as is.
                    if (_annotQualifierComressedBytes != null)
                    {
                        if (newStatus == TileStatus.READY)
                        {
                            _idToQualityIndex = DecompressIndicesDictionary();
                        }
                        else if (newStatus == TileStatus.COMPRESSED)
                        {
                            _idToQualityIndex = null;
                        }

                        Status = newStatus;
                    }
                    else
                    {
                        // With no bytes there is nothing to decode, so even a requested READY
                        // becomes EMPTY.
                        Status = TileStatus.EMPTY;
                    }

                    break;
                // The provider's DiscardTile always builds COMPRESSED tiles, so reaching DISCARDED
                // throws.
                case TileStatus.DISCARDED:
                    throw new QualaraException("We should not discard quality tiles!");
            }
        }

        /// <summary>
        /// A live dictionary is returned as a copy. With only bytes, they are decoded fresh each
        /// call without being cached. With neither, the result is an empty dictionary.
        /// </summary>
        public IDictionary<NumId, byte> GetIdToQualityIndexDictionary()
        {
            lock (_sync)
            {
                if (_idToQualityIndex != null)
                {
                    return new Dictionary<NumId, byte>(_idToQualityIndex);
                }

                if (_annotQualifierComressedBytes == null)
                {
                    return new Dictionary<NumId, byte>();
                }

                return DecompressIndicesDictionary();
            }
        }

        /// <summary>
        /// Loading is skipped until the parent is ready. Readiness also guarantees TrackId has a
        /// value for the cast below.
        /// </summary>
        public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
        {
            if (_parent == null || !_parent.IsReady)
            {
                return;
            }

            bool compressedBytesAreNull;
            lock (_sync)
            {
                compressedBytesAreNull = _annotQualifierComressedBytes == null;
            }

            // The store query runs outside _sync so the lock is not held during the fetch. A tile
            // that already has bytes skips the query and only decodes.
            if (compressedBytesAreNull)
            {
                var aqv = _parent.PropertyStore?.GetQualifierValuesByTrackId(_parent.QualityQualifierName, (NumId)_parent.TrackInfo.TrackId, NucRange);
                lock (_sync)
                {
                    _annotQualifierComressedBytes = aqv?.GetCompressedDictionaryBytes();
                }
            }

            lock (_sync)
            {
                // A missing PropertyStore or an empty store result leaves the bytes null and makes
                // the load throw.
                if (_annotQualifierComressedBytes == null)
                {
                    throw new QualaraException("Compressed data is invalid");
                }

                _idToQualityIndex = DecompressIndicesDictionary();
            }
        }

        /// <summary>
        /// Only READY tiles answer. COMPRESSED and EMPTY tiles return INVALID_INDEX even when their
        /// bytes hold the id.
        /// </summary>
        public byte GetQualityIndex(NumId annotId)
        {
            if (Status == TileStatus.READY)
            {
                lock (_sync)
                {
                    if (_idToQualityIndex.TryGetValue(annotId, out var index))
                    {
                        return index;
                    }
                }
            }

            return AnnotQualityProvider.INVALID_INDEX;
        }

        /// <summary>
        /// Ids whose quality string is not among the parent's configured values are dropped. Such
        /// ids later read as INVALID_INDEX. For example, with configured values mapped to 0 and 1,
        /// an id carrying any other string gets no entry.
        /// </summary>
        private IDictionary<NumId, byte> DecompressIndicesDictionary()
        {
            IDictionary<NumId, string> decompressedIdToQuality = null;
            lock (_sync)
            {
                decompressedIdToQuality = AnnotQualifierValues.GetDictionaryFromCompressedBytes(_annotQualifierComressedBytes);
            }

            var result = new Dictionary<NumId, byte>();
            foreach (var c in decompressedIdToQuality)
            {
                if (_parent.QualityValuetoIndex.TryGetValue(c.Value, out var index))
                {
                    result[c.Key] = index;
                }
            }

            return result;
        }
    }
}
