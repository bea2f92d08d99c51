using System;
using System.Collections;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using NorveRel.Storage;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Provides additional map definitions and methods
    /// </summary>
    public static class Maps
    {
        #region Map Type and Track Type

        public enum MapType
        {
            Unknown = 0,
            Physical = 1,
            Genetic = 2,
            ScaffoldBpMap = 3,
            Scaffold=4,
            /// <summary>An optical map, which holds no variants.</summary>
            MT_BIONANO = 5,
            /// <summary>A map of several series, which BLAST results are not matched against.</summary>
            Mt_Multiseries_Special = 6
           
        }

		/// <summary>
		/// Enum.Parse is case sensitive and throws on null or unknown text. A numeric string is
		/// accepted even when it matches no member.
		/// </summary>
		public static MapType MapTypeFromString(string mapType)
		{
			return (MapType) Enum.Parse(typeof(MapType), mapType);
		}

	    // These Track types aren't supported in C# -- if we try to create one we get act as if we've gotten an Unknown track type
        // trying to create the track will crash.
        public static TrackType[] UnsupportedTrackTypes = new[] { TrackType.BAM_TRACK };


        // TrackType descriptions.
        /*dotnetDAO - don't change the numbers unless you are changing the statment in readTracks.sql query and trackTypes in updateMapTracksXml.sql*/
        public enum TrackType
        {
            Unknown,
            GENERIC_BP_TRACK,
            DENSE_BP_MARKER_TRACK,
            HEAT_TRACK,
            SCAFFOLD_TRACK,
            SCAFFOLD_BP_TRACK,
            ANNOT_TRACK,
            SYNTENY_TRACK,
            MARKER_TRACK,
            REAL_BLAST_TRACK,
            QTL_TRACK,
            CYTOBAND_TRACK,
            BLAST_RUN_TRACK,
            QUANT_TRACK,
            BAM_TRACK,
            GC_TRACK,
            RULER_TRACK
        }

        /// <summary>
        /// Contianer for some of the simple map properties.
        /// </summary>
        public struct MapDetails
        {
            public NumId Id;
            public string Name;
            public string Accession;
            public NumId? GenomeDnaId;
        }

        /// <summary>
        /// list of the tracks that we consider "marker tracks" (which means generating verticle lines in the map)
        /// </summary>
        public static readonly IList<TrackType> MARKER_TRACKS = new[]
        {
            TrackType.MARKER_TRACK,
            TrackType.DENSE_BP_MARKER_TRACK,
            TrackType.GENERIC_BP_TRACK,
            TrackType.HEAT_TRACK
        };

        /// <summary>
        /// Returns TrackType according to its string form.
        /// </summary>
        /// <param name="trackTypeString">Track type as a string.</param>
        /// <returns>TrackType</returns>
        public static TrackType TrackTypeFromString(string trackTypeString)
        {
            try
            {
                // Unknown or empty text maps to Unknown. A null argument throws
                // ArgumentNullException, which derives from ArgumentException and is caught too.
                // Matching is case sensitive.
                return (TrackType)Enum.Parse(typeof(TrackType), trackTypeString);
            }
            catch (ArgumentException)
            {
                return TrackType.Unknown;
            }
        }

        #endregion

        #region Distance Unit

        /// <summary>
        /// Case-insensitive, so "cM", "CM" and "cm" all give CM_DU. Null or any other text gives
        /// UNKNOWN_DU.
        /// </summary>
        public static Maps.DistanceUnitTypes DistanceUnitFromDbString(string str)
        {
            var lowerStr = str?.ToLower();
            if (lowerStr == "bp")
            {
                return Maps.DistanceUnitTypes.BP_DU;
            }

            if (lowerStr == "cm")
            {
                return Maps.DistanceUnitTypes.CM_DU;
            }

            return Maps.DistanceUnitTypes.UNKNOWN_DU;
        }

        public enum DistanceUnitTypes
        {
            BP_DU,
            CM_DU,
            UNKNOWN_DU,
        }

        /// <summary>
        /// Converts back to the display spelling "bp" or "cM", and "" for unknown. This is not a
        /// round trip of the database text's case.
        /// </summary>
        public static string ToString(DistanceUnitTypes distanceUnit)
        {
            switch (distanceUnit)
            {
                case DistanceUnitTypes.BP_DU: return "bp";
                case DistanceUnitTypes.CM_DU: return "cM";
                default: return "";
            }
        }
        #endregion

        #region Storage
        public static StorageType StorageTypeFromDbString(string type)
        {
            // Case-insensitive parse; unparsable text gives Unknown.
            if (!Enum.TryParse(type, true, out StorageType sType))
            {
                return StorageType.Unknown;
            }
            return sType;
        }
        #endregion

        // If the track type is in the list of MARKER_TRACKS then true otherwise false.
        public static bool IsMarkerTrack(TrackType trackType)
        {
            return MARKER_TRACKS.Contains(trackType);
        }

        public static readonly IComparer<IMapSortable> MAP_DISPLAY_ORDER_COMPARER = new OrderNameLengthComparer();

        /// <summary>
        /// Order: chromosomes before other maps, genetic before non-genetic, then for non-genetic,
        /// non-chromosome maps the longer map first, then OrderNo, then natural name order.
        /// </summary>
        public static int CompareByDisplayOrder(IMapSortable x, IMapSortable y)
        {
            if (x.IsChromosome != y.IsChromosome)
            {
                // chromosomes go first
                return x.IsChromosome ? -1 : 1;
            }

            if (x.IsGenetic != y.IsGenetic)
            {
                // genetic maps go first
                return x.IsGenetic ? -1 : 1;
            }

            var result = 0;

            // After the two checks above, x and y have the same flags here, so checking x alone is
            // enough.
            if (!x.IsChromosome && !x.IsGenetic)
            {
                // non-(chromosome or genetic) maps are sorted by length
                result = -x.GetLength().CompareTo(y.GetLength());
            }

            if (result == 0)
            {
                result = x.OrderNo.CompareTo(y.OrderNo);
            }

            if (result == 0)
            {
                // Natural ordering puts "chr2" before "chr10".
                result = QualaraUtil.NaturalCompare(x.MapName, y.MapName, false);
            }

            return result;
        }

        #region Private methods

        /// <summary>
        /// Returns a numeric value for the mapType which is used to sort maps (physical, then genetic, then unknown and everything else)
        /// </summary>
        /// <param name="mapType">Description for map type.</param>
        /// <returns>The associated numeric value.</returns>
        private static int GetMapTypePriority(MapType mapType)
        {
            switch (mapType)
            {
                case MapType.Physical:
                    return 0;
                case MapType.Genetic:
                    return 1;
                case MapType.Unknown:
                    return 2;
            }
            return 3;
        }

        #endregion

        /// <summary>
        /// Exposes CompareByDisplayOrder through both the generic and the non-generic comparer
        /// interfaces; the object overload throws when its arguments are not IMapSortable.
        /// </summary>
        internal class OrderNameLengthComparer : IComparer<IMapSortable>, IComparer
        {
            public int Compare(IMapSortable x, IMapSortable y)
            {
                return Maps.CompareByDisplayOrder(x, y);
            }

            public int Compare(object x, object y)
            {
                return Compare((IMapSortable)x, (IMapSortable)y);
            }
        }

    }
}
