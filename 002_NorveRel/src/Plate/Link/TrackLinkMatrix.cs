using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;

// ReSharper disable StringLiteralTypo

namespace NorveRel.Plate.Link
{
    public class AbstractTrackLinkMatrix<T> : CellBag2D<T, T, bool>
    {
        /// <summary>
        /// The ID of the map containing the tracks represented by the rows of the matrix. 
        /// This map ID is guaranteeed to be not-greater-than the <see cref="ColumnMapId"/>
        /// </summary>
        public NumId RowMapId { get; set; }

        /// <summary>
        /// The ID of the map containing the tracks represented by the columns of the matrix. 
        /// </summary>
        public NumId ColumnMapId { get; set; }
      
        /// <summary>
        /// Construct a matric to hold preferences about linking tracks of <paramref name="mapId1"/> with tracks of
        /// <paramref name="mapId2"/>. Reduce order, if needed, so that <see cref="RowMapId"/> is &lt;= 
        /// <see cref="ColumnMapId"/>.
        /// </summary>
        /// <param name="mapId1">Becomes either <see cref="RowMapId"/> or <see cref="ColumnMapId"/></param>
        /// <param name="mapId2">Becomes either <see cref="RowMapId"/> or <see cref="ColumnMapId"/></param>
        protected AbstractTrackLinkMatrix(NumId mapId1, NumId mapId2)
        {
            // Equal IDs take the else branch, which gives the same result; either way RowMapId <=
            // ColumnMapId, e.g. (7, 3) becomes rows 3, columns 7.
            if (mapId1.Value < mapId2.Value)
            {
                RowMapId = mapId1;
                ColumnMapId = mapId2;
            }
            else
            {
                RowMapId = mapId2;
                ColumnMapId = mapId1;
            }
        }

        public AbstractTrackLinkMatrix()
        {
            // Required for de-serialization
        }

        /// <summary>
        /// True if the map IDs in this matrix are the same as those in <paramref name="pair"/>. 
        /// </summary>
        /// <param name="pair">The track pair to test</param>
        /// <returns>True of false</returns>
        public bool IsCompatibleWith(TrackLinkPair pair)
        {
            // Order of the pair does not matter; either orientation matches.
            return RowMapId == pair.Track1.MapId && ColumnMapId == pair.Track2.MapId || 
                   RowMapId == pair.Track2.MapId && ColumnMapId == pair.Track1.MapId;
        }

        /// <summary>
        /// Sets every fromTrack x toTrack cell, transposing when the direction is reversed; with 2
        /// and 3 tracks, six cells are written.
        /// </summary>
        public void SetAllLinked(NumId fromMapId, ICollection<T> fromTracks, NumId toMapId, ICollection<T> toTracks, bool linked)
        {
            if (RowMapId == fromMapId && ColumnMapId == toMapId)
            {
                foreach (var fromTrack in fromTracks)
                {
                    foreach (var toTrack in toTracks)
                    {
                        Set(fromTrack, toTrack, linked);
                    }
                }
            }
            else if (RowMapId == toMapId && ColumnMapId == fromMapId)
            {
                foreach (var toTrack in toTracks)
                {
                    foreach (var fromTrack in fromTracks)
                    {
                        Set(toTrack, fromTrack, linked);
                    }
                }
            }
            else
            {
                // Maps outside this matrix are rejected rather than written to the wrong axis.
                throw new ArgumentException($"Invalid MAP_IDs: expected {RowMapId}x{ColumnMapId}, got {fromMapId}x{toMapId}");
            }
        }
    }

    public class TrackLinkMatrix : AbstractTrackLinkMatrix<string>
    {
        public TrackLinkMatrix(NumId mapId1, NumId mapId2)
            : base(mapId1, mapId2)
        {
        }

        public TrackLinkMatrix() // Required for de-serialization
        {
            
        }
        /// <summary>
        /// Is the bool value in the cell corresponding to the track pair True
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public bool IsLinked(TrackLinkPair pair)
        {
            // Puts the row-map track first so its name indexes the row; throws if the pair's maps
            // do not belong to this matrix.
            pair = FlipIfNeeded(pair);
            return Get(pair.Track1.TrackName, pair.Track2.TrackName);
        }

        /// <summary>
        /// Return true if some value in the matrix corresponding to the given track pair is True. Assume missing values are False, but
        /// a missing track name, which doesn't occur in the matrix at all, corresponds to a wildcard, so return the OR of all values
        /// in the corresponding row or column.
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public bool AnyLinked(TrackLinkPair pair)
        {
            pair = FlipIfNeeded(pair);
            if (string.IsNullOrEmpty(pair.Track1.TrackName))
            {
                if (string.IsNullOrEmpty(pair.Track2.TrackName))
                    return this.Any(c => c.Cell);
                // Only the column track is named, so the row is a wildcard and any true cell in
                // that column counts.
                return GetColumn(pair.Track2.TrackName).Any(c => c.Value);
            }

            if (string.IsNullOrEmpty(pair.Track2.TrackName))
                return GetRow(pair.Track1.TrackName).Any(c => c.Value);

            return Get(pair.Track1.TrackName, pair.Track2.TrackName);
        }

        /// <summary>
        /// Return all track names that are linked with a given track, or an empty collection if it is not found.
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        public IEnumerable<string> GetTracksLinkedWith(TrackIdentifier track)
        {
            IEnumerable<KeyValuePair<string, bool>> linkTracks;
            
            // For a same-map matrix, where RowMapId equals ColumnMapId, the row is always chosen.
            if (track.MapId == RowMapId)
                linkTracks = GetRow(track.TrackName);
            else if (track.MapId == ColumnMapId)
                linkTracks = GetColumn(track.TrackName);
            else
                throw new ArgumentException($"Invalid map for track: expected {RowMapId} or {ColumnMapId}, but got {track.MapId}");
            
            return linkTracks.Where(kvp=>kvp.Value).Select(kvp=>kvp.Key);
        }

        /// <summary>
        /// Return all track name pairs that are linked over in the given direction. 
        /// </summary>
        public IEnumerable<TrackLinkPair> GetAllLinkedPairs(NumId fromMapId, NumId toMapId)
        {
            if (fromMapId == RowMapId && toMapId == ColumnMapId)
            {
                // Rows belong to RowMapId, so each pair is built row-first for this direction and
                // column-first for the reverse.
                return this.Where(triple=>triple.Cell).Select(triple =>
                    new TrackLinkPair(
                        new TrackIdentifier {MapId = RowMapId, TrackName = triple.Row},
                        new TrackIdentifier {MapId = ColumnMapId, TrackName = triple.Column}));
            }

            if (fromMapId == ColumnMapId && toMapId == RowMapId)
            {
                return this.Where(triple => triple.Cell).Select(triple =>
                    new TrackLinkPair(
                        new TrackIdentifier {MapId = ColumnMapId, TrackName = triple.Column},
                        new TrackIdentifier {MapId = RowMapId, TrackName = triple.Row}));
            }

            // Any other map pair yields an empty sequence rather than throwing, unlike the other
            // lookups.
            return Enumerable.Empty<TrackLinkPair>();
        }

        /// <summary>
        /// Set the corresponding cell in the matrix to <paramref name="isLinked"/>
        /// </summary>
        public void SetLinked(TrackLinkPair pair, bool isLinked)
        {
            pair = FlipIfNeeded(pair);
            Set(pair.Track1.TrackName, pair.Track2.TrackName, isLinked);
        }
        /// <summary>
        /// Returns the pair so that Track1 is on RowMapId; throws ArgumentException if the maps do
        /// not match this matrix.
        /// </summary>
        private TrackLinkPair FlipIfNeeded(TrackLinkPair pair)
        {
            if (pair.Track1.MapId == RowMapId && pair.Track2.MapId == ColumnMapId)
                return pair;
            if (pair.Track1.MapId == ColumnMapId && pair.Track2.MapId == RowMapId)
                return new TrackLinkPair(pair.Track2, pair.Track1);

            throw new ArgumentException($"Invalid maps for track pair: expected {RowMapId} x {ColumnMapId}, but got {pair.Track1.MapId} x {pair.Track2.MapId}");
        }

        public bool Matches(NumId mapId1, NumId mapId2)
        {
            return (mapId1 == RowMapId && mapId2 == ColumnMapId) || (mapId2 == RowMapId && mapId1 == ColumnMapId);
        }

        public bool TryGetLinked(TrackLinkPair pair, out bool linked)
        {
            pair = FlipIfNeeded(pair);
            // Returns false when no preference has been stored, so callers can tell "unset" apart
            // from "unlinked".
            return this.TryGetValue(pair.Track1.TrackName, pair.Track2.TrackName, out linked);
        }
    }

    public class TrackIdLinkMatrix : AbstractTrackLinkMatrix<NumId>
    {
        public TrackIdLinkMatrix(NumId mapId1, NumId mapId2)
            : base(mapId1, mapId2)
        {
        }

        public TrackIdLinkMatrix() // Required for de-serialization
        {
        }
        public void SetLinked(NumId fromMapId, NumId fromTrackId, NumId toMapId, NumId toTrackId, bool linked)
        {
            // The nesting is needed: if fromMapId equals RowMapId but toMapId is wrong, control
            // reaches the throw and skips the reversed check.
            if (fromMapId == RowMapId)
            {
                if (toMapId == ColumnMapId)
                {
                    Set(fromTrackId, toTrackId, linked);
                    return;
                }
            }
            else if (fromMapId == ColumnMapId && toMapId == RowMapId)
            {
                Set(toTrackId, fromTrackId, linked);
                return;
            }

            ThrowWrongMaps(fromMapId, toMapId);
        }

        private void ThrowWrongMaps(NumId fromMapId, NumId toMapId)
        {
            throw new ArgumentException($"Invalid MAP_IDs were supplied: expected {RowMapId}x{ColumnMapId}, but got {fromMapId}x{toMapId}");
        }
    }
}
