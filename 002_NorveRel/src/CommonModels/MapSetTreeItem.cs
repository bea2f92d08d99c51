/*
 * Holds one map set's organism, identifiers, type text, accession and run data as settable
 * properties. Read-only views parse the type text and repeat organism and accession under second
 * names. Clone returns a shallow memberwise copy.
 */
using System;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class MapSetTreeItem : ICloneable, IMapSetItem
    {
        public const string PHYSICAL = "Physical";
        public const string SCAFFOLD = "Scaffold";

        // Properties.
        public string Organism { get; set; }

        public NumId OrganismId { get; set; }

        public NumId MapSetId { get; set; }

        public string MapSetName { get; set; }

        public string MapType { get; set; }

        public string AccessionNo { get; set; }

        public NumId? GenomeDnaRunId { get; set; }

        /// <summary>Description of the map set run (optional)</summary>
        public string Description { get; set; }

        public string SourceId { get; set; }

        /// <summary>Genome version of this map set (optional)</summary>
        public int? GenomeVersion { get; set; }

        /// <summary>
        /// Id of the map set run.
        /// </summary>
        public NumId RunId { get; set; }

        public Maps.MapType MapTypeValue
        {
            // Enum.Parse here is case-sensitive and throws for a null or unrecognized MapType
            // string. For example, "Genetic" gives MapType.Genetic.
            get { return Maps.MapTypeFromString(MapType); }
        }

        public string OrganismName
        {
            get { return Organism; }
        }

        public string Accession
        {
            get { return AccessionNo; }
        }

        // Members.

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
