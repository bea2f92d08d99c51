/*
 * Holds the descriptive properties of one map set, together with run data and map count and length
 * totals. The parameterless constructor leaves every property at its default. The MapSetItem
 * constructor copies the name, accession, organism, cultivar and description fields and converts
 * the map type and distance unit, leaving the run and count fields for the caller to set.
 */
using System;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using Qualara.Db;

namespace NorveRel.Tree
{
    public class MapSetPropertiesDb
    {
        public string MapSetName { get; set; }

        public string Source { get; set; }

        public string Accession { get; set; }

        public string Organism { get; set; }

        public string AlternativeOrganismId { get; set; }

        public string Cultivar { get; set; }

        public string MapSetDescription { get; set; }

        public string MapType { get; set; }

        /// <summary>
        /// Stays UNKNOWN_DU unless it is set directly or converted from the database string in the
        /// copying constructor.
        /// </summary>
        public DistanceUnitTypes DistanceUnit { get; set; } = DistanceUnitTypes.UNKNOWN_DU;

        public string RunDescription { get; set; }

        public DateTime RunDate { get; set; }

        public NumId RunId { get; set; }

        public int MapsCount { get; set; }
        public long MapsLength { get; set; }
        public int ChromosomeMapsCount { get; set; }
        public long ChromosomeMapsLength { get; set; }

        public MapSetPropertiesDb()
        {
        }

        public MapSetPropertiesDb(MapSetItem mapSetItem)
        {
            MapSetName = mapSetItem.DisplayName;
            Accession = mapSetItem.Accession;
            Organism = mapSetItem.OrganismName;
            AlternativeOrganismId = mapSetItem.AlternativeOrganismId;
            Cultivar = mapSetItem.Cultivar;
            MapSetDescription = mapSetItem.Description;
            // Kept as the map type's string form, not as the type itself.
            MapType = mapSetItem.MapType.ToString();
            DistanceUnit = DistanceUnitFromDbString(mapSetItem.DistanceUnit);
        }
    }
}
