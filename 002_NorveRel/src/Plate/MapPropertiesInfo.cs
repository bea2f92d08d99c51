/*
 * Collects a map's identity, extent, distance unit and descriptive fields, plus per-track
 * descriptions keyed by track id. The IMapItem constructor copies fields across and skips absent
 * or invalid values, so those keep their defaults. Clone gives each copy its own track description
 * dictionary.
 */
using System;
using System.Collections.Generic;
using NorveRel.CommonModels;
using Qualara.Db;


namespace NorveRel.Plate
{
    public class MapPropertiesInfo : ICloneable
    {

        public string MapSetName { get; set; }
        public NumId MapId { get; set; }
        public NumId MapSetId { get; set; }
        public string MapName { get; set; }
        public string Accession { get; set; }
        public double MapStart { get; set; }
        public double MapEnd { get; set; }
        public Nullable<NumId> GenomeDnaId { get; set; }
        public int MapTranslationCode { get; set; }
        public Maps.DistanceUnitTypes DistanceUnit { get; set; }
     

        public Nullable<DateTime> DateUpdated { get; set; }

        public string MapDescription { get; set; }

        /// <summary>
        /// Indexed by trackId
        /// </summary>
        public IDictionary<NumId, PlateTrackInfo> TrackDescriptions { get; set; }



        /// <summary>
        /// Starts with an empty dictionary so callers can add tracks without a null check.
        /// </summary>
        public MapPropertiesInfo()
        {
            TrackDescriptions = new Dictionary<NumId, PlateTrackInfo>();
        }

        public MapPropertiesInfo(IMapItem mapItem) : this()
        {
            MapSetName = mapItem.MapSetName;
            MapId = mapItem.MapId;
            MapSetId = mapItem.MapSetId;
            MapName = mapItem.MapName;
            Accession = mapItem.MapAccession;
            // A missing start or end leaves the value at 0.
            if (mapItem.Start != null)
                MapStart = mapItem.Start.Value;
            if (mapItem.End != null)
                MapEnd = mapItem.End.Value;
            // An invalid genome id leaves GenomeDnaId null rather than storing it.
            if (mapItem.GenomeDnaId.IsValid)
                GenomeDnaId = mapItem.GenomeDnaId;
            // An empty unit string keeps the enum's default value instead of being parsed.
            if (!String.IsNullOrEmpty(mapItem.DistanceUnit))
                DistanceUnit = Maps.DistanceUnitFromDbString(mapItem.DistanceUnit);
            MapDescription = mapItem.MapDescription;
            MapTranslationCode = mapItem.MapTranslationCode;
        }


        public object Clone()
        {
            // MemberwiseClone shares references; only TrackDescriptions is replaced below, with
            // each PlateTrackInfo cloned, so edits to a clone's track entries do not reach the
            // original.
            MapPropertiesInfo clonedPropertiesInfo = (MapPropertiesInfo)MemberwiseClone();
            if (TrackDescriptions != null)
            {
                clonedPropertiesInfo.TrackDescriptions = new Dictionary<NumId, PlateTrackInfo>(TrackDescriptions.Count);
                foreach (var trackIdAndTrackDescription in TrackDescriptions)
                    clonedPropertiesInfo.TrackDescriptions[trackIdAndTrackDescription.Key] =
                        (PlateTrackInfo)trackIdAndTrackDescription.Value.Clone();
            }
            return clonedPropertiesInfo;
        }
    }
}
