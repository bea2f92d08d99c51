/*
 * Models a chromosome cytoband as an Interval that also records its marker, mapping id, organism
 * and Giemsa stain class. Setting MarkerName parses the band notation with a regular expression
 * into arm, band, section, sub-band and sub-sub-band, so those parts follow the name instead of
 * being passed in. All constructors funnel into the first one, which assigns MarkerName and so
 * runs the parse; stain text given as a string is turned into the enum by ParseGieStain.
 */
using System.Text.RegularExpressions;
using System.Web;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class Cytoband : Interval
    {
        /// <summary>
        /// ParseGieStain maps lowercase names such as "gpos50" to these members; text it does not
        /// recognise becomes Unknown.
        /// </summary>
        public enum GiemsaStainResult
        {
            Acen, // the stain result of a repetitive region
            GNeg,
            GPos25,
            GPos33,
            GPos50,
            GPos66,
            GPos75,
            GPos100,
            GVar,
            Stalk, // double band/repetitive region, stained (Stalk) or unstained (Gvar) but actually the same repetitive region between chromosome arms
            Unknown
        };

        public NumId MarkerId { get; set; }
        public NumId MappingId { get; set; } // id in MapMarkerModule

        /// <summary>
        /// Written only through the MarkerName setter, which keeps the parsed parts in step with
        /// it.
        /// </summary>
        private string markerName = null;

        public string MarkerName
        {
            get { return markerName; }
            // Each assignment re-parses. A null or empty name returns early and keeps the earlier
            // parsed values, while a non-empty name that fails the pattern sets Band, Section,
            // SubBand and SubSubBand to null but leaves ChromosomeArm unchanged.
            set
            {
                markerName = value;
                ParseCytobandString(markerName);
            }
        }

        public GiemsaStainResult GieStain { get; set; }

        public string OrganismName { get; set; }

        public ChromosomeArm ChromosomeArm { get; set; }
        public char? Band { get; set; }
        public byte? Section { get; set; }
        public byte? SubBand { get; set; }
        public byte? SubSubBand { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// The base interval gets fullName, start and end with ORI.DIR orientation.
        /// </summary>
        public Cytoband(
            string organismName,
            NumId markerId,
            string markerName,
            string fullName,
            int start,
            int end,
            NumId mappingId,
            GiemsaStainResult gieStain = GiemsaStainResult.Unknown)
            : base(fullName, start, end, ORI.DIR)
        {
            OrganismName = organismName;
            MarkerId = markerId;
            // Goes through the property setter, so the band parts are parsed from the name during
            // construction.
            MarkerName = markerName;
            GieStain = gieStain;
            MappingId = mappingId;
            Selected = false;
        }

        /// <summary>
        /// Takes the stain as text; matching is case-sensitive, so "gneg" becomes GNeg but "GNEG"
        /// becomes Unknown.
        /// </summary>
        public Cytoband(
            string organismName,
            NumId markerId,
            string markerName,
            string fullName,
            int start,
            int end,
            string gieStainString,
            NumId mappingId)
            : this(
                organismName, markerId, markerName, fullName, start, end, mappingId,
                ParseGieStain(gieStainString))
        {
        }

        /// <summary>
        /// The overloads without an organism pass null for OrganismName.
        /// </summary>
        public Cytoband(NumId markerId,
                    string markerName,
                    string fullName,
                    int start,
                    int end,
                    NumId mappingId,
                    GiemsaStainResult gieStain = GiemsaStainResult.Unknown)
            : this(null, markerId, markerName, fullName, start, end, mappingId, gieStain)
        {
        }

        public Cytoband(NumId markerId,
            string markerName,
            string fullName,
            int start,
            int end,
            NumId mappingId,
            string gieStainString)
            : this(null, markerId, markerName, fullName, start, end, mappingId,
                ParseGieStain(gieStainString))
        {
        }

        /// <summary>
        /// Invalid ids, a 0..0 interval and a null name, so parsing is skipped and the nullable
        /// band parts stay null.
        /// </summary>
        public Cytoband()
            : this(null, NumId.INVALID_ID, null, null, 0, 0, NumId.INVALID_ID, GiemsaStainResult.Unknown)
        {
        }

        private void ParseCytobandString(string cytobandString)
        {
            if (string.IsNullOrEmpty(cytobandString))
            {
                return;
            }

            // Optional chr, chrom or chromosome prefix with an optional dot or space, an optional
            // chromosome (1–22, X, Y, M or MT, Un, Pt), then a required arm letter (p, q, s or l),
            // one band character, a section digit 1–9, any one separator character, and sub-band
            // and sub-sub-band digits 1–9. E.g. "chr1q21.31" gives arm q, band '2', section 1,
            // sub-band 3, sub-sub-band 1.
            const string regex =
                @"^([C|c]hr(omosome|om)?[\.\s]?)?((1[0-9]|2[0-2]|[1-9])|[X|Y|x|y]|M[T|t]?|m[t]?|U[N|n]|u[n]|P[T|t]|p[t])?(?<chromosomeArm>[pqPQslSL])(?<band>[0-9a-zA-Z]?)(?<section>[1-9]?).?(?<subBand>[1-9]?)(?<subSubBand>[1-9]?)$";

            var grp = Regex.Match(cytobandString, regex).Groups;

            char chromosomeArm;
            // ChromosomeArm changes only when an arm letter matched; s counts as P and l as Q, in
            // either case.
            if (char.TryParse(grp["chromosomeArm"].Value, out chromosomeArm))
            {
                switch (chromosomeArm)
                {
                    case 'P':
                    case 'S':
                    case 'p':
                    case 's':
                        ChromosomeArm = ChromosomeArm.P;
                        break;
                    case 'L':
                    case 'Q':
                    case 'l':
                    case 'q':
                        ChromosomeArm = ChromosomeArm.Q;
                        break;
                    default:
                        ChromosomeArm = ChromosomeArm.Unknown;
                        break;
                }
            }

            char band;
            // Band is kept as a character, so it may be a letter or a digit; an empty group fails
            // TryParse and gives null.
            Band = char.TryParse(grp["band"].Value, out band) ? band : null;

            byte section;
            // Empty groups for section and the sub-bands give null rather than zero.
            Section = byte.TryParse(grp["section"].Value, out section) ? section : null;

            byte subBand;
            SubBand = byte.TryParse(grp["subBand"].Value, out subBand) ? subBand : null;

            byte subSubBand;
            SubSubBand = byte.TryParse(grp["subSubBand"].Value, out subSubBand) ? subSubBand : null;
        }

        /// <summary>
        /// Exact lowercase match; null or any other text falls to Unknown.
        /// </summary>
        private static GiemsaStainResult ParseGieStain(string gieStain)
        {
            switch (gieStain)
            {
                case "acen":
                    return GiemsaStainResult.Acen;
                case "gneg":
                    return GiemsaStainResult.GNeg;
                case "gpos25":
                    return GiemsaStainResult.GPos25;
                case "gpos33":
                    return GiemsaStainResult.GPos33;
                case "gpos50":
                    return GiemsaStainResult.GPos50;
                case "gpos66":
                    return GiemsaStainResult.GPos66;
                case "gpos75":
                    return GiemsaStainResult.GPos75;
                case "gpos100":
                    return GiemsaStainResult.GPos100;
                case "gvar":
                    return GiemsaStainResult.GVar;
                case "stalk":
                    return GiemsaStainResult.Stalk;
                default:
                    return GiemsaStainResult.Unknown;
            }
        }

        /// <summary>
        /// Returns the base Interval's Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
