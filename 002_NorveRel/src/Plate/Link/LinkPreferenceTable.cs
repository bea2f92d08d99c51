using System;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Db;

// ReSharper disable StringLiteralTypo

namespace NorveRel.Plate.Link
{
    public class LinkPreferenceTable
    {
        public readonly CellBag2D<NumId, NumId, TrackLinkMatrix> LinksForMaps;
        public readonly StringIndex StringIndex;

        public LinkPreferenceTable()
            : this(new StringIndex(), new CellBag2D<NumId, NumId, TrackLinkMatrix>())
        {

        }
        public LinkPreferenceTable(StringIndex stringIndex, CellBag2D<NumId, NumId, TrackLinkMatrix> linksForMaps)
        {
            LinksForMaps = linksForMaps;
            StringIndex = stringIndex;
        }

        /// <summary>
        /// Store a user (or cookie) preference for linking or unlinking a particular pair of tracks.
        /// </summary>
        /// <param name="linkTracks">Whether, after setting this preference, the two tracks should be linked</param>
        /// <param name="pair">A representation of the two tracks</param>
        public void SetMapPreference(TrackLinkPair pair, bool linkTracks)
        {
            pair = pair.Reduce();
            IndexStrings(pair.Track1);
            IndexStrings(pair.Track2);
            // Only pairs where at least one track has no map-set accession are stored; pairs with
            // accessions on both sides are dropped, though their names are still indexed above.
            if (string.IsNullOrEmpty(pair.Track1.MapSetAccession) || string.IsNullOrEmpty(pair.Track2.MapSetAccession))
            {
                var track1 = pair.Track1;
                var track2 = pair.Track2;
                // Keys are stored with the smaller map ID first so that lookups for (a, b) and (b,
                // a) reach the same matrix.
                if (track1.MapId.CompareTo(track2.MapId) > 0)
                {
                    track1 = pair.Track2;
                    track2 = pair.Track1;
                }

                var matrix = LinksForMaps.Get(track1.MapId, track2.MapId);
                if (matrix == null)
                {
                    // The matrix constructor orders the IDs the same way, so its RowMapId matches
                    // the first key.
                    matrix = new TrackLinkMatrix(track1.MapId, track2.MapId);
                    LinksForMaps.Set(track1.MapId, track2.MapId, matrix);
                }
                matrix.SetLinked(pair, linkTracks);
            }
        }

        /// <summary>
        /// Store a set of preferences for linking or unlinking all tracks on a pair of maps.
        /// </summary>
        public void SetMapPreferences(NumId fromMapId, NumId toMapId, TrackLinkMatrix matrix)
        {
            // Same ordering rule as the other methods, so the matrix is stored under the key
            // GetLinkPreferences will look up.
            if (fromMapId.CompareTo(toMapId) > 0)
            {
                var tmp = fromMapId; fromMapId = toMapId; toMapId = tmp;
            }
            foreach (var triple in matrix)
            {
                // Every row and column name in the matrix is indexed so the string index covers
                // all names it holds.
                StringIndex.AddString(triple.Row);
                StringIndex.AddString(triple.Column);
            }
            // Replaces any matrix already stored for this map pair instead of merging with it.
            LinksForMaps.Set(fromMapId, toMapId, matrix);
        }

        /// <summary>
        /// Get the full set of user/cookie preferences for linking or unliking tracks of maps on one map to tracks of maps on the other.
        /// </summary>
        public TrackLinkMatrix GetLinkPreferences(NumId mapId1, NumId mapId2)
        {
            if (mapId1.CompareTo(mapId2) > 0)
            {
                var tmp = mapId1;
                mapId1 = mapId2;
                mapId2 = tmp;
            }
            
            var matrix = LinksForMaps.Get(mapId1, mapId2);
            // A missing entry yields a new empty matrix that is not stored; changes made to it are
            // lost unless it is passed to SetMapPreferences.
            return matrix ?? new TrackLinkMatrix(mapId1, mapId2);
        }
        private void IndexStrings(TrackIdentifier track)
        {
            if (track == null)
                return;
            if (!string.IsNullOrEmpty(track.TrackName))
                StringIndex.AddString(track.TrackName);
        }
    }
}
