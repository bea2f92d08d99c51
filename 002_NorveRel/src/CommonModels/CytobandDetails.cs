/*
 * Flattens a Cytoband and the map it sits on into one record of names, ids, coordinates, stain and
 * band parts, copying the parsed parts instead of parsing again. The chromosome name is pulled out
 * of the map name with a regular expression. The nested classes are plain holders for an
 * annotation and a marker placed on a map.
 */
using System.Text.RegularExpressions;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class CytobandDetails
    {
        public string Organism { get; set; }
        public string MapSetName { get; set; }
        public string MapName { get; set; }
        public NumId MapId { get; set; }
        public NumId MarkerId { get; set; }

        public string CytobandName { get; set; }
        /// <summary>
        /// Set only in the constructor, from MapName.
        /// </summary>
        public string ChromosomeName { get; private set; }
        public ChromosomeArm ChromosomeArm { get; set; }
        public char? Band { get; set; }
        public byte? Section { get; set; }
        public byte? SubBand { get; set; }
        public byte? SubSubBand { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public Cytoband.GiemsaStainResult GieStain { get; set; }

        /// <summary>
        /// cytoband and mapName must be non-null: the first is dereferenced and Regex.Match throws
        /// on null input.
        /// </summary>
        public CytobandDetails(Cytoband cytoband, string mapSetName, string mapName, NumId mapId)
        {
            Organism = cytoband.OrganismName;
            MapSetName = mapSetName;
            MapName = mapName;
            MapId = mapId;
            MarkerId = cytoband.MarkerId;

            // The pattern is unanchored, so the first place it matches wins: "chr12" gives "12",
            // "Chromosome X" gives "X", and a name with no match leaves ChromosomeName empty.
            var grp = Regex.Match(MapName, @"([C|c]hr(omosome|om)?[\.\s]?)?(?<chromosomeName>(1[0-9]|2[0-2]|[1-9])|[X|Y|x|y]|M[T|t]?|m[t]?|U[N|n]|u[n]|P[T|t]|p[t])")
                .Groups;
            ChromosomeName = grp["chromosomeName"].Value;
            CytobandName = cytoband.MarkerName;
            Start = cytoband.Start;
            End = cytoband.End;
            GieStain = cytoband.GieStain;

            // Taken as they stand on the cytoband, not recomputed from CytobandName.
            ChromosomeArm = cytoband.ChromosomeArm;
            Band = cytoband.Band;
            Section = cytoband.Section;
            SubBand = cytoband.SubBand;
            SubSubBand = cytoband.SubSubBand;
        }

        /// <summary>
        /// Holds an annotation on a map, with a single-character strand.
        /// </summary>
        public class CytobandAnnot
        {
            public NumId MapId { get; set; }
            public NumId AnnotId { get; set; }
            public string GeneName { get; set; }
            public string Method { get; set; }
            public char Strand { get; set; }
            public int Start { get; set; }
            public int End { get; set; }

            public CytobandAnnot()
            {
            }
        }

        /// <summary>
        /// Holds a marker on a map together with its type text.
        /// </summary>
        public class CytobandMarker
        {
            public NumId MapId { get; set; }
            public NumId MarkerId { get; set; }
            public string MarkerName { get; set; }
            public string Type { get; set; }
            public int Start { get; set; }
            public int End { get; set; }

            public CytobandMarker()
            {
            }
        }
    }
}
