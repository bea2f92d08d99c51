using Qualara.Common;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace NorveRel.Synteny {
    /// <summary>
    /// Complement to <see cref="SyntenyRibbonFileParser"/>: Static methods for writing a synteny ribbon file.
    /// </summary>
    public class SyntenyRibbonFileWriter {
        /// <summary>
        /// Columns are separated by the parser's own separator so written files parse back.
        /// </summary>
        private const char T = SyntenyRibbonFileParser.FIELD_SEPARATOR;

        /// <summary>
        /// Writes a synteny ribbons data file with the given map sets, qualifiers with which to write the ribbons, and then with the ribbons themselves.
        /// </summary>
        /// <param name="outputStream">The output stream to write to.</param>
        /// <param name="fromMapSet">The from map set accession.</param>
        /// <param name="toMapSet">The to map set accession.</param>
        /// <param name="ribbons">The list of ribbons to write: writes all of them.</param>
        /// <param name="qualifierNames">The names of the qualifiers.</param>
        /// <param name="streamOwner">Whether or not to close the stream when disposing this file.</param>
        public static void WriteRibbons(Stream outputStream, string fromMapSet, string toMapSet, IEnumerable<SyntenyRibbonFileItem> ribbons, string[] qualifierNames = null, bool streamOwner = true) {
            using (var writer = new StreamWriter(outputStream, Encoding.UTF8, 1<<20, !streamOwner)) {
                WriteHeader(writer, fromMapSet, toMapSet, qualifierNames);
                foreach (SyntenyRibbonFileItem ribbon in ribbons) {
                    WriteRibbon(writer, ribbon, ribbon.QualifierValues?.ToArray());
                }
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the header lines for the input stream according to the provided qualifier names.
        /// </summary>
        /// <param name="writer">Where to write lines of text.</param>
        /// <param name="fromMapSet">The from map set accession.</param>
        /// <param name="toMapSet">The to map set accession.</param>
        /// <param name="qualifierNames">The names of the qualifiers.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void WriteHeader(StreamWriter writer, string fromMapSet, string toMapSet, string[] qualifierNames) {
            // Each accession goes on its own '#' line; the parser strips '#' and spaces when it
            // reads header lines.
            writer.WriteLine("{0} {1}", SyntenyRibbonFileParser.HEADER_START, fromMapSet);
            writer.WriteLine("{0} {1}", SyntenyRibbonFileParser.HEADER_START, toMapSet);
            // This column-name line starts with '#', so it is not the exact HEADER line the parser
            // checks for.
            writer.Write("{5}FROM_MAP{0}FROM_START{1}FROM_END{0}TO_MAP{1}TO_START{1}TO_END{0}RIBBON_NAME{0}Color",
                T, T, T, T, T, SyntenyRibbonFileParser.HEADER_START);      // column names
            if (qualifierNames != null) {
                foreach (string qualifierName in qualifierNames) {
                    writer.Write("{0}{1}", T, qualifierName);
                }
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Writes a ribbon to an open stream writer, which must be already composed of a map set header.
        /// </summary>
        /// <param name="writer">Where to write lines of text.</param>
        /// <param name="ribbon">The ribbon to write.</param>
        /// <param name="qualifierValues">Optional related qualifiers.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void WriteRibbon(StreamWriter writer, SyntenyRibbonFileItem ribbon, string[] qualifierValues) {
            WriteMapInterval(writer, ribbon.From);
            writer.Write(T);
            WriteMapInterval(writer, ribbon.To);
            writer.Write("{0}{1}", T, ribbon.Name ?? string.Empty);
            writer.Write(T);
            // A color of 0 writes an empty color column, which keeps the qualifier columns in
            // place.
            if (ribbon.ColorArgb != 0) {
                writer.Write(ColorRGB.FromARGB(ribbon.ColorArgb).Name);
            }
            if (qualifierValues != null) {
                foreach (string qualifierValue in qualifierValues) {
                    writer.Write("{0}{1}", T, qualifierValue);
                }
            }
            writer.WriteLine();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void WriteMapInterval(StreamWriter writer, SyntenyMapInterval ribbon) {
            // Positions are written in the current culture's format, which matches the parser
            // reading them in that culture.
            writer.Write($"{ribbon.MapName}{T}{ribbon.StartPos}{T}{ribbon.EndPos}");
        }
    }
}
