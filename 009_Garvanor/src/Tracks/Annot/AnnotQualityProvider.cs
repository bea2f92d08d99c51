/*
 * Maps each annotation id to a quality value, a colour and a byte index, one tile per fixed base
 * range. The constructor wires dependencies and reads the qualifier name and the value-to-colour
 * pairs from the config loader, numbering them in enumeration order. It then asks the track store
 * whether this track carries quality at all. Tiles are queued for loading only once the provider
 * is ready. Lookups find a gene's tile from its span start under SyncRoot and turn the tile's byte
 * index back into a value or colour. Discarded tiles are swapped for compressed copies instead of
 * being dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.Annot;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using JetBrains.Annotations;
using Garvanor.Annot;
using Garvanor.IoC;
using Garvanor.Tiles;

namespace Garvanor.Tracks.Annot
{
    public class AnnotQualityProvider : GarvanorTileProvider<AnnotQualityTile>
    {
        /// <summary>
        /// Byte.MaxValue means "no quality known", and every lookup returns it on failure. Callers
        /// compare against it before indexing _qualityValues or QualityColors, because real indices
        /// are assigned from 0 upward.
        /// </summary>
        public const byte INVALID_INDEX = Byte.MaxValue;
        /// <summary>
        /// This array runs parallel to QualityColors, and _qualityValuetoIndex holds the reverse
        /// mapping. For the pair assigned index i, _qualityValues[i] is its value, QualityColors[i]
        /// is its colour, and _qualityValuetoIndex[value] is i.
        /// </summary>
        private readonly string[] _qualityValues;
        private readonly Dictionary<string, byte> _qualityValuetoIndex;
        private bool _trackHasQuality;

        public NorveRel.DataStore.PropertyStore PropertyStore { get; set; }
        public TrackStore TrackStore { get; set; }
        public AnnotQualityConfigLoader AnnotQualityConfigLoader { get; set; }

        public Qualara.Db.NumId MapSetId { get; }

        public TrackInfo TrackInfo { get; }

        public string QualityQualifierName { get; }

        public Color[] QualityColors { get; }

        public string[] QualityValues => _qualityValues;

        public IReadOnlyDictionary<string, byte> QualityValuetoIndex => _qualityValuetoIndex;

        /// <summary>
        /// The provider is valid only with a qualifier name and at least one configured value.
        /// Without a config loader the length is 0, so IsValid is false.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(QualityQualifierName) && _qualityValues.Length > 0; }
        }

        /// <summary>
        /// IsReady gates tile loading, tile creation checks and all lookups. It also requires a
        /// track id and a positive answer from the track options scan made in the constructor.
        /// </summary>
        public bool IsReady
        {
            get { return IsValid && TrackInfo.TrackId.HasValue && _trackHasQuality; }
        }

        public AnnotQualityProvider(Qualara.Db.NumId mapSetId, [NotNull] TrackInfo trackInfo, IBucket tileBucket = null) : base(AnnotQualityTile.TILE_SIZE, tileBucket)
        {
            if (trackInfo == null)
            {
                throw new ArgumentNullException("trackInfo");
            }

            // Wiring must happen before the config loader and track store are read below. Without
            // it both are still null, so the provider ends up with no values and reports no
            // quality.
            Hades.AutoWire(this);

            MapSetId = mapSetId;
            TrackInfo = trackInfo;

            QualityQualifierName = AnnotQualityConfigLoader?.QualifierName;
            // create arrays
            var length = AnnotQualityConfigLoader?.ValuesToColors?.Count ?? 0;
            _qualityValuetoIndex = new Dictionary<string, byte>();
            _qualityValues = new string[length];
            QualityColors = new Color[length];
            // assign values
            if (length > 0)
            {
                if (AnnotQualityConfigLoader?.ValuesToColors != null)
                {
                    // Indices follow the enumeration order of ValuesToColors. The first pair gets
                    // 0 and the second gets 1, and tiles store these same bytes.
                    byte index = 0;
                    foreach (var item in AnnotQualityConfigLoader.ValuesToColors)
                    {
                        _qualityValuetoIndex[item.Key] = index;
                        _qualityValues[index] = item.Key;
                        QualityColors[index] = item.Value;
                        index++;
                    }
                }
            }

            // This must run last because it reads TrackInfo and MapSetId, which are assigned
            // above, and the wired TrackStore.
            _trackHasQuality = GetTrackOptionsAndDetermineQualityAvailability();
        }

        /// <summary>
        /// COMPRESSED tiles count as data because they still hold the compressed bytes. Only their
        /// decoded dictionary has been dropped.
        /// </summary>
        public bool HaveAnyData()
        {
            lock (SyncRoot)
            {
                return Tiles.Any(t => t.Value.Status == TileStatus.READY || t.Value.Status == TileStatus.COMPRESSED);
            }
        }

        /// <summary>
        /// Preparedness ignores the range; it depends only on provider readiness.
        /// </summary>
        public override bool IsPrepared(Interval nucRange)
        {
            return IsReady;
        }

        protected internal override AnnotQualityTile CreateTile(Interval nucRange, AnnotQualityTile prototype)
        {
            return new AnnotQualityTile(this, nucRange, prototype, TileStatus.EMPTY);
        }

        /// <summary>
        /// The replacement tile shares the old tile's compressed bytes, and its constructor nulls
        /// the decoded dictionary. If no bytes exist, it falls back to EMPTY.
        /// </summary>
        protected override void DiscardTile(AnnotQualityTile tile)
        {
            // we don't discard
            ReplaceTile(tile, new AnnotQualityTile(this, tile.NucRange, tile, TileStatus.COMPRESSED));
        }

        /// <summary>
        /// While not ready, tiles are never queued, so they keep their current status.
        /// </summary>
        protected override void QueueLoadTile(AnnotQualityTile tile)
        {
            if (!IsReady)
            {
                return;
            }

            base.QueueLoadTile(tile);
        }

        /// <summary>
        /// Only options whose TrackName equals this track's name are considered. An option whose
        /// MapSetId matches decides the result and ends the scan, while options for other map sets
        /// are skipped. Options without a map set id set the result but the scan continues, so the
        /// last of them wins unless a matching map-set option follows. With no TrackStore or no
        /// match, the result is false.
        /// </summary>
        private bool GetTrackOptionsAndDetermineQualityAvailability()
        {
            var hasQuality = false;
            if (TrackStore != null)
            {
                var trackOptions = TrackStore.LoadTrackOptions();
                foreach (var current in trackOptions)
                {
                    if (!Equals(current.TrackName, TrackInfo.Name))
                    {
                        continue;
                    }

                    if (current.MapSetId.HasValue)
                    {
                        if (current.MapSetId.Value != MapSetId)
                        {
                            continue;
                        }

                        hasQuality = current.HasQuality;
                        break;
                    }

                    hasQuality = current.HasQuality;
                }
            }

            return hasQuality;
        }

        /// <summary>
        /// The range is snapped to the tile grid from its left end. For example, Left 5,000,000
        /// gives start 4,096,000 and end 6,143,999. A gene crossing a tile boundary is therefore
        /// looked up in the tile holding its start. The result is null when GetTiles yields
        /// nothing.
        /// </summary>
        private AnnotQualityTile GetTile(Interval nucRange)
        {
            var startIndex = (nucRange.Left / AnnotQualityTile.TILE_SIZE) * AnnotQualityTile.TILE_SIZE;
            var endIndex = startIndex + AnnotQualityTile.TILE_SIZE - 1;

            return GetTiles(new Interval(startIndex, endIndex)).FirstOrDefault();
        }

        /// <summary>
        /// The byte index is translated back into the configured value string, or null when none is
        /// known.
        /// </summary>
        public string GetAnnotationQuality(EvvoLia.Annotation.GeneCoords gene)
        {
            var index = GetAnnotationQualityIndex(gene);
            return (index == INVALID_INDEX) ? null : _qualityValues[index];
        }

        /// <summary>
        /// INVALID_INDEX is returned in several cases: the provider is not ready, the span is
        /// missing or invalid, no tile covers the start, or the tile lacks this GeneNo.
        /// </summary>
        public byte GetAnnotationQualityIndex(EvvoLia.Annotation.GeneCoords gene)
        {
            if (IsReady)
            {
                var span = gene.Span;
                if (span != null && span.IsValid)
                {
                    lock (SyncRoot)
                    {
                        var tile = GetTile(span);
                        return tile?.GetQualityIndex(gene.GeneNo) ?? INVALID_INDEX;
                    }
                }
            }

            return INVALID_INDEX;
        }

        /// <summary>
        /// The index is translated into its configured colour, with null standing for no quality.
        /// </summary>
        public Color? GetAnnotationQualityColor(EvvoLia.Annotation.GeneCoords gene)
        {
            var index = GetAnnotationQualityIndex(gene);
            return (index == INVALID_INDEX) ? null : QualityColors[index];
        }

        /// <summary>
        /// With no range, every tile currently held is read. Otherwise the tiles for the range are
        /// fetched or created. An id found in several tiles keeps the value from the last one read.
        /// The result is empty when not ready.
        /// </summary>
        public IDictionary<Qualara.Db.NumId, byte> GetLoadedQualityIndices(Interval nucRange = null)
        {
            var result = new Dictionary<Qualara.Db.NumId, byte>();
            if (IsReady)
            {
                lock (SyncRoot)
                {
                    var tiles = (nucRange == null) ? Tiles.Values : GetOrCreateTiles(nucRange, true);
                    foreach (var pair in GetIdToQualityIndex(tiles))
                    {
                        result[pair.Key] = pair.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This lazily flattens the tiles' entries. Each tile hands out a copy or a freshly decoded
        /// dictionary, so the caller cannot mutate tile state.
        /// </summary>
        private IEnumerable<KeyValuePair<Qualara.Db.NumId, byte>> GetIdToQualityIndex(IEnumerable<AnnotQualityTile> tiles)
        {
            foreach (var tile in tiles)
            {
                foreach (var pair in tile.GetIdToQualityIndexDictionary())
                {
                    yield return pair;
                }
            }
        }
    }
}
