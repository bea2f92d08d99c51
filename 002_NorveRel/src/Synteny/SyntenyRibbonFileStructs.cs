using Qualara.Common;
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Synteny {
    /// <summary>
    /// A non-null header of a <see cref="ISyntenyRibbonFileHandler"/>.
    /// </summary>
    public struct SyntenyRibbonFileHeader {
        /// <summary>The map set accession of the from maps on each interval line: may not be empty.</summary>
        public readonly string FromMapSetAccession;
        /// <summary>The map set accession of the to maps on each interval line: may not be empty.</summary>
        public readonly string ToMapSetAccession;
        /// <summary>True if this file has a file header after the two header lines.</summary>
        public readonly bool HasHeader;
        /// <summary>Optional list of column names immediately succeeding the fixed columns. The number of columns is the length of this array.</summary>
        public readonly string[] QualifierNames;

        /// <summary>
        /// Makes a new header from the given parameters.
        /// </summary>
        /// <param name="fromMapSetAccession">The FROM map.</param>
        /// <param name="toMapSetAccession">The TO map.</param>
        /// <param name="hasHeader">True if the file has a file header line.</param>
        /// <param name="qualifierNames">The optional qualifiers header fields.</param>
        public SyntenyRibbonFileHeader(string fromMapSetAccession, string toMapSetAccession, bool hasHeader, string[] qualifierNames) {
            FromMapSetAccession = fromMapSetAccession;
            ToMapSetAccession = toMapSetAccession;
            HasHeader = hasHeader;
            QualifierNames = qualifierNames;
        }

        /// <summary>
        /// Gives a string representation of this item like: [map-set accession 1 x map-set accession 2.]
        /// </summary>
        public override string ToString() {
            return ("[" + FromMapSetAccession + " x " + ToMapSetAccession + "]");
        }
    }

    /// <summary>
    /// Represents a map name with start-end intervals in bp coordinates (base pair) in the synteny ribbon file.
    /// </summary>
    public struct SyntenyMapInterval {
        /// <summary>The non-null map name: may not be empty.</summary>
        public readonly string MapName;
        /// <summary>Start in base pair (BP) coordinates.</summary>
        public readonly double StartPos;
        /// <summary>End in base pair (BP) coordinates.</summary>
        public readonly double EndPos;

        /// <summary>
        /// Creates a new from the given start|end positions.
        /// </summary>
        /// <param name="mapName">The map name.</param>
        /// <param name="startPos">The start position.</param>
        /// <param name="endPos">The end position.</param>
        public SyntenyMapInterval(string mapName, double startPos, double endPos) {
            MapName = mapName;
            StartPos = startPos;
            EndPos = endPos;
        }

        /// <summary>
        /// Creates an integral interval by truncating <see cref="StartPos"/>/<see cref="EndPos"/> to integers, which is a lossy mapping. Keep in mind
        /// the range is -1..(assemblyLength-1) where -1 represents the position before index 0.
        /// </summary>
        public Interval ToBpInterval() {
            // The cast truncates toward zero, so 1.9 becomes 0. A 1-based position of 0 becomes
            // -1.
            return new Interval((int)(StartPos - 1), (int)(EndPos - 1));
        }

        /// <summary>
        /// Returns a QUALARA-style interval with a BP base, in 0-based bp coordinates.
        /// </summary>
        public IntervalD ToBpIntervalD() {
            // This is the same 1-based to 0-based shift with no truncation; for example 10.5..20
            // becomes 9.5..19.
            return new IntervalD(StartPos - 1, EndPos - 1);
        }

        /// <summary>
        /// Gives a string representation of this item like: MAPX:S..E where S..E is the start..end.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}:{1}..{2}", MapName, StartPos, EndPos);
        }
    }

    /// <summary>
    /// Interval that connects from and to pairs of maps in differing map sets.
    /// </summary>
    public struct SyntenyRibbonFileItem {
        /// <summary>End of the lhs in the ribbon.</summary>
        public readonly SyntenyMapInterval From;
        /// <summary>End of the rhs in the ribbon.</summary>
        public readonly SyntenyMapInterval To;
        /// <summary>The name of this ribbon, from the seventh column.</summary>
        public readonly string Name;
        /// <summary>ARGB color expressed in the file, or 0 for no color.</summary>
        public readonly int ColorArgb;
        /// <summary>The non-null, possibly empty, list of values in this chain in order of and corresponding with the file's qualifier names.</summary>
        public readonly IList<string> QualifierValues;
        /// <summary>A database ID for the ribbon in the database.</summary>
        public NumId Id;

        /// <summary>
        /// New all-args constructor for given field values.
        /// </summary>
        /// <param name="from">Lhs of the ribbon: non-null except for ribbons where are from is missing in one of the maps being compared.</param>
        /// <param name="to">Rhs of the ribbon: non-null.</param>
        /// <param name="name">The non-null, possibly empty, name of this ribbon.</param>
        /// <param name="colorArgb">ARGB color expressed in the file, or zero for no color.</param>
        /// <param name="qualifierValues">The non-null, possibly empty, list of values in this chain in order of and corresponding with the file's qualifier names.</param>
        /// <param name="id"><see cref="Id"/>  A database ID for the ribbon in the database.</param>
        public SyntenyRibbonFileItem(SyntenyMapInterval from, SyntenyMapInterval to, string name, int colorArgb, IList<string> qualifierValues, NumId id) {
            From = from;
            To = to;
            Name = name;
            ColorArgb = colorArgb;
            QualifierValues = qualifierValues;
            Id = id;
        }

        /// <summary>
        /// Gives a string representation of this item like: [{From} --> {To}: {Name}]
        /// </summary>
        public override string ToString() {
            return "[" + From + " --> " + To + ": " + Name + "]";
        }
    }

    /// <summary>
    /// Header of a whole file with a collection of the remaining data items in the file.
    /// </summary>
    public struct SyntenyRibbonFile {
        /// <summary>The non-null header of the file.</summary>
        public readonly SyntenyRibbonFileHeader Header;
        /// <summary>The non-null, possibly empty, list of non-null ribbons this file represents.</summary>
        public readonly IList<SyntenyRibbonFileItem> Ribbons;

        /// <summary>
        /// Makes a new file with the given data.
        /// </summary>
        /// <param name="header">The non-null file header.</param>
        /// <param name="ribbons">The non-null ribbons in this file.</param>
        public SyntenyRibbonFile(SyntenyRibbonFileHeader header, IList<SyntenyRibbonFileItem> ribbons) {
            Header = header;
            Ribbons = ribbons;
        }
    }
}
