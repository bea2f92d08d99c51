/*
 * Holds one annotation's placement and display data: organism, method and genome version, strand,
 * start and end positions, optional CDS bounds, map set, map and track identifiers, a name, a
 * colour as an ARGB integer and a map translation code.
 */
using System;
using Qualara.Db;

namespace NorveRel.Annot
{
    public class AnnotDetails : ICloneable
    {
        public NumId OrganismId { get; set; }

        public string Method { get; set; }

        public NumId gDnaId { get; set; }

        public NumId AnnotId { get; set; }

        public NumId MapId { get; set; }

        public string Strand { get; set; }

        public int StartPos { get; set; }

        public int EndPos { get; set; }

        public int? CdsStart { get; set; }

        public int? CdsEnd { get; set; }

        public string Organism { get; set; }
        
        public string Cultivar { get; set; }
        
        public int? GenomeVersion { get; set; }

        public bool CdnaFlag { get; set; }

        public string MapSetName { get; set; }

        public string MapSetAccession { get; set; }

        public string MapName { get; set; }

        public NumId MapSetId { get; set; }

        public NumId? GroupId { get; set; }

        public NumId? TrackId { get; set; }

        public string TrackName { get; set; }

        public string Name { get; set; }

        public int ColorArgb { get; set; }

        public int MapTranslationCode { get; set; }

        /// <summary>
        /// Makes a shallow copy: every field is copied as it stands, so any reference-typed value
        /// would be shared by the copy and the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
