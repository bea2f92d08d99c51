using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace NorveRel.Synteny {
    /// <summary>
    /// Loads a user-provided tab-separated (TSV) file of genome alignments consisting of mappings between intervals on two
    /// maps.
    /// <para/>
    /// The interval coordinates are in base pair (bp) coordinates per map. The coordinates are the start and end positions of
    /// a contiguous stretch of sequence in one map mapping to a contiguous stretch of sequence in the other map.  Every source
    /// map must be from the same map set and every target map must also be from the same map set.  Furthermore, all intervals
    /// in any given file must reference maps in the same two map sets, all with the same two map set accessions referenced by
    /// the file's header.
    /// <para/>
    /// The file's format is as follows, based on UCSC's liftOver chain files (http://genome.ucsc.edu/goldenPath/help/chain.html).
    /// Lines starting with '#' are comment lines.  (Generally, comment lines are not persisted by writes: the only comment lines
    /// written are the two header lines.) 
    /// It starts with the two header lines. The first header line has the "from" map set accession, but the "RIBBONS" designator 
    /// may optionally precede it (i.e. at most one space must separate "RIBBONS" from the from-map-set-accession).
    /// The second header line is the to-map-set-accession. The left and right bp coordinates in all remaining lines of the file are
    /// relative to the two given map sets' assembly-versions.
    /// <para/>
    /// Following the headers may be an optional file header line. If any of the first 7 columns are "HEADER" (case insensitive), then
    /// the next line provides the file's header fields (this is precisely what .crsx track ribbon lists files do, in order to avoid
    /// redundant headers for potentially millions of ribbons). If there is no file header line, then the contents of all columns 
    /// past the 9th column is assumed to be a single free-form "optional information" data item: generally, but not necessarily, a name.
    /// <para/>
    /// If there is a file header line, columns with qualifier header names have their data rows parsed into a collection the values
    /// corresponding to the qualifier names.  Qualifier content is a set of key-value pairs corresponding to the header names and the
    /// columns in the data rows.  Presently, however, qualifiers are just read into memory ad stored parallel to the file's HEADER
    /// line columns, so that column 8 corresponds to the first qualifier, column 9 to the second qualifier, etc.  As such, the format
    /// requires that all remaining columns in the file always have the number of columns as in the header, and that column names and
    /// number of columns is consistent across the file.
    /// <para/>
    /// In summary, the file format consists of an optional format designator, followed by exactly two lines with the two map sets' 
    /// accession strings: the first one denotes the "from" maps and the second one denotes the "to" maps in the intervals.  After
    /// the mandatory header and optional file header lines, all remaining lines with content contain zero or more tab separators
    /// and then exactly one line break.  Columns may all be blank, or there may be at most 9 columns; if there are 9 or fewer
    /// columns, the first seven columns are mandatory and the subsequent columns are optional depending on whether the file
    /// has an file header line and the columns that are present. The first 7 mandatory columns are:
    /// <para/>Column 1: From map name<br/>
    /// Column 2: From map start position<br/>
    /// Column 3: From map end position<br/>
    /// Column 4: To map name<br/>
    /// Column 5: To map start position<br/>
    /// Column 6: To map end position<br/>
    /// Column 7: Ribbon name/description, free form
    /// <para/>Columns 8 and beyond are optional, and depend on whether a file header line and other 
    /// columns are/are not present.
    /// </summary>
    public class SyntenyRibbonFileParser {
        /// <summary>The number of columns per map interval.</summary>
        public const int MAP_COLUMN_COUNT = 3;
        /// <summary>What the first column should be in the optional RIBBONS header line.</summary>
        public const string OPTIONAL_FORMAT_PREFIX = "RIBBONS";
        /// <summary>Optional second header field.</summary>
        public const string HEADER_FLAG = "HEADER";
        /// <summary>Minimum fields of file header is from, to, flag, option info plus three track/map pairs.</summary>
        public const int MIN_HEADER_FIELD_COUNT = 7;
        /// <summary>Number of fields of file header is from, to, flag, option info plus three track/map pairs.</summary>
        public const int HEADER_FIELD_COUNT = 8;
        /// <summary>Column separator character in the file.</summary>
        public const char FIELD_SEPARATOR = '\t';
        /// <summary>Character that starts header lines.</summary>
        public const char HEADER_START = '#';
        /// <summary>Character that starts header line.</summary>
        public const string HEADER_START_STRING = "#";
        /// <summary>Characters to trim from header lines.</summary>
        private static readonly char[] HEADER_TRIM = (HEADER_START_STRING + FIELD_SEPARATOR + ' ').ToCharArray();
        /// <summary>Characters to split lines.</summary>
        private static readonly char[] LINE_SPLIT = new char[] { FIELD_SEPARATOR };

        /// <summary>
        /// Gets the number of rows in the input before the parser begins sending data to the <see cref="ISyntenyRibbonFileHandler"/>
        /// for each batch.
        /// </summary>
        public int RibbonBatchCount { get; set; }

        /// <summary>
        /// Gets the number of milliseconds the parser communicates to the <see cref="ISyntenyRibbonFileHandler"/> for each batch
        /// of parsed ribbons.
        /// </summary>
        public int RibbonBatchIntervalMillis { get; set; }

        /// <summary>
        /// Global options hold for when a file stream contains more than one read.
        /// </summary>
        /// <param name="ribbonBatchCount">Number of rows in the input before the parser begins sending data to the <see cref="ISyntenyRibbonFileHandler"/> for each batch.</param>
        /// <param name="ribbonBatchIntervalMillis">Number of milliseconds the parser communicates to the <see cref="ISyntenyRibbonFileHandler"/> for each batch of parsed ribbons.</param>
        public SyntenyRibbonFileParser(int ribbonBatchCount = 1000, int ribbonBatchIntervalMillis = 500) {
            RibbonBatchCount = ribbonBatchCount;
            RibbonBatchIntervalMillis = ribbonBatchIntervalMillis;
        }

        /// <summary>
        /// Parses the data in the input stream and calls on the handler to handle batches of parsed ribbons lines.
        /// </summary>
        /// <param name="inputStream">The stream to read from.</param>
        /// <param name="handler">The handler to process batches of data rows. Note: this is a required non-null parameter: the parser is stateless.</param>
        /// <param name="streamOwner">Whether or not to close the input stream when parsing is complete.</param>
        /// <returns>The number of ribbon lines read from the input stream.</returns>
        public int ParseStream(Stream inputStream, ISyntenyRibbonFileHandler handler, bool streamOwner = true) {
            var stopWatch = new Stopwatch();
            int lineNo = 1;
            int totalCount = 0;
            // When the parser does not own the stream, leaveOpen is true so disposing the reader
            // leaves the stream open. The 1 MiB buffer serves large files.
            using (var r = new StreamReader(inputStream, Encoding.UTF8, false, 1 << 20, !streamOwner)) {
                string line = ReadLine(ref lineNo, r, "the first line in the file");
                string fromMap;
                // The RIBBONS line is optional, so a first line without the prefix is already the
                // from accession.
                if (line.StartsWith(OPTIONAL_FORMAT_PREFIX)) { // the first header line is optional
                    fromMap = ReadLine(ref lineNo, r, "FROM map set accession");
                }
                else {
                    fromMap = line;
                }
                // This header must always be present
                string toMap = ReadLine(ref lineNo, r, "TO map set accession");
                string[] headerFields;
                bool haveHeader;
                string nextLine = ReadLine(ref lineNo, r, "header flag");
                // This matches HEADER exactly and case-sensitively, only as a whole trimmed line.
                if (HEADER_FLAG.Equals(nextLine)) {
                    // Split() with no arguments breaks on any whitespace, not just tabs. The first
                    // 8 tokens, which are the fixed column names, are skipped so only qualifier
                    // names remain.
                    headerFields = ReadLine(ref lineNo, r, "file header").Split().Skip(HEADER_FIELD_COUNT).Select(q => q.Trim(HEADER_TRIM)).ToArray();
                    haveHeader = true;
                    line = ReadLine(ref lineNo, r, null);
                }
                else {
                    headerFields = new string[0];
                    haveHeader = false;
                    line = nextLine;
                }
                // The handler can refuse the header, which stops parsing before any ribbon is read
                // and returns 0.
                if (!handler.HandleHeader(new SyntenyRibbonFileHeader(fromMap, toMap, haveHeader, headerFields))) {
                    return totalCount;
                }
                var chainBuffer = new List<SyntenyRibbonFileItem>(RibbonBatchCount);
                stopWatch.Start();
                while (line != null) {
                    string[] a = line.Split(LINE_SPLIT);
                    // Seven columns are required: two map/start/end triples plus the name. A
                    // shorter line aborts the whole parse.
                    if (a.Length < MIN_HEADER_FIELD_COUNT) { // required min is two groups of map, start, end plus the name
                        throw new ParseException(lineNo, $"Expected at least {MIN_HEADER_FIELD_COUNT} columns, but got {a.Length}");
                    }
                    SyntenyMapInterval from = ParseSyntenyMapInterval(lineNo, a, 0);
                    // The second interval starts at column index 3, which is MAP_COLUMN_COUNT.
                    SyntenyMapInterval to = ParseSyntenyMapInterval(lineNo, a, 3);
                    string name = a[MAP_COLUMN_COUNT*2];
                    int colorArgb = 0;
                    System.Drawing.Color color = default(System.Drawing.Color);
                    // The color column, index 7, is optional; an unparsable value leaves the color
                    // at 0 instead of failing.
                    if (a.Length >= HEADER_FIELD_COUNT && GraphUtil.TryParseRgbColor(a[HEADER_FIELD_COUNT-1], out color, false, true)) {
                        colorArgb = color.ToArgb();
                    }
                    // Qualifier values are the columns after the color column and are null when
                    // there are none, not an empty array.
                    string[] qualifierValues = a.Length > HEADER_FIELD_COUNT ? a.Skip(HEADER_FIELD_COUNT).ToArray() : null;
                    var ribbonItem = new SyntenyRibbonFileItem(from, to, name, colorArgb, qualifierValues, NumId.INVALID_ID);
                    chainBuffer.Add(ribbonItem);
                    ++totalCount;
                    // A batch is flushed on either size or elapsed time, so slow input still
                    // reaches the handler regularly.
                    if (stopWatch.ElapsedMilliseconds > RibbonBatchIntervalMillis || chainBuffer.Count >= RibbonBatchCount) {
                        // ToArray copies the buffer because it is cleared and reused right after.
                        if (!handler.HandleRibbonsBatch(chainBuffer.ToArray())) {   // caller will handle insertion
                            // A false return stops parsing; the count includes the rows of the
                            // refused batch.
                            return totalCount;
                        }
                        chainBuffer.Clear();
                        stopWatch.Restart();
                    }
                    line = ReadLine(ref lineNo, r, null);
                }
                if (chainBuffer.Count > 0) {
                    // The return value of the final flush is ignored because parsing ends either
                    // way.
                    handler.HandleRibbonsBatch(chainBuffer.ToArray()); // caller will handle insertion
                }
            }
            return totalCount;
        }

        /// <summary>
        /// Attempts to read the first couple lines of the given input stream to verify the content is a properly-formatted
        /// synteny ribbon data file.
        /// </summary>
        /// <param name="inputStream">The input stream to read.</param>
        /// <returns>True if the stream's content conforms to at least on part of this file specification.</returns>
        public bool IsCorrectFormat(Stream inputStream) {
            using (var r = new StreamReader(inputStream)) {
                // Only the first two lines are checked, and both must be '#' comment lines.
                for (int i = 0; i < 2; ++i) {
                    string line = r.ReadLine()?.Trim();
                    if (line == null || !line.StartsWith(HEADER_START_STRING) || line.Length < 2) {
                        return false;
                    }
                    if (line.Substring(1).Trim().StartsWith(OPTIONAL_FORMAT_PREFIX)) {
                        // A RIBBONS line on either of the two lines accepts the stream at once.
                        return true; // we don't know how to read a version yet so this is a success
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Parses the data in the input stream into a single result structure in memory. Use for small flat files or for
        /// streams that are already in memory.
        /// </summary>
        /// <param name="inputStream">The stream to read from.</param>
        /// <returns>All the data from the stream related to synteny ribbon information.</returns>
        public SyntenyRibbonFile ParseStream(Stream inputStream) {
            var handler = new InMemoryHandler();
            // The in-memory handler never refuses, so every line is collected.
            ParseStream(inputStream, handler, true);
            return handler.Result;
        }

        private class InMemoryHandler : ISyntenyRibbonFileHandler {
            private SyntenyRibbonFileHeader header;
            private readonly IList<SyntenyRibbonFileItem> ribbons;

            public InMemoryHandler() {
                header = new SyntenyRibbonFileHeader();
                ribbons = new List<SyntenyRibbonFileItem>();
            }

            /// <summary>
            /// Before HandleHeader runs, this holds a default empty header.
            /// </summary>
            public SyntenyRibbonFile Result => new SyntenyRibbonFile(header, ribbons);

            public bool HandleHeader(SyntenyRibbonFileHeader newHeader) {
                header = newHeader;
                return true;
            }

            public bool HandleRibbonsBatch(IEnumerable<SyntenyRibbonFileItem> items) {
                if (items != null) {
                    ribbons.AddRange(items);
                }
                return true;
            }
        }

        /// <summary>
        /// Reads a non-empty line from the input, keeping track of the line number.
        /// </summary>
        /// <param name="lineNo">Current line number which is incremented by this method.</param>
        /// <param name="reader">Where the lines are read from.></param>
        /// <param name="required">Description of what line is expected that will be placed
        /// in an exception message if present. May be null, in which case the end of the stream is permitted.</param>
        /// <returns>The first non-empty text line it encounters, or if <paramref name="required"/> is null: 
        /// the first non-empty line or null if the reader is at the end of the stream.</returns>
        /// <exception cref="ParseException">If <paramref name="required"/> is specified and a
        /// nonempty line is not found.
        /// </exception>
        private string ReadLine(ref int lineNo, StreamReader reader, string required) {
            string line;
            do {
                line = reader.ReadLine();
                if (line == null) {   // no more lines left?
                    if (required != null) {
                        throw new ParseException(lineNo, ("Could not read " + required + ": unexpected end of file"));
                    }
                    return null;
                }
                // Header lines lose leading and trailing '#', tab and space; data lines are only
                // trimmed of whitespace, so tabs at the ends of data lines are removed too.
                line = (required != null ? line.Trim(HEADER_TRIM) : line.Trim());
                // The count is advanced after a line is read, so error messages report the number
                // before this line was counted.
                ++lineNo;
            }
            while (string.IsNullOrEmpty(line));
            return line;
        }

        /// <summary>
        /// Parses a map name, start position and end position starting at <paramref name="offset"/> in
        /// <paramref name="columns"/>.
        /// </summary>
        /// <param name="lineNo">Logging line number.</param>
        /// <param name="columns">Columns from which the data is parsed.</param>
        /// <param name="offset">The index of where the map-related information is.</param>
        /// <returns>An interval of map name plus start|end positions.</returns>
        /// <exception cref="ParseException">If the data in the given columns is unexpected.</exception>
        private SyntenyMapInterval ParseSyntenyMapInterval(int lineNo, string[] columns, int offset) {
            string mapName = columns[offset++];
            if (string.IsNullOrEmpty(mapName)) {
                // Column numbers in messages are 1-based because offset has already been
                // incremented.
                throw new ParseException(lineNo, $"Column {offset}: Map name may not be empty");
            }
            double tryParseStartPos, tryParseEndPos;
            string startPosString = columns[offset++];
            // Parsing uses the current culture, so separators depend on the machine's locale.
            if (!double.TryParse(startPosString, out tryParseStartPos)) {
                throw new ParseException(lineNo,
                    $"Column {offset}: Could not parse start position: expected a number, but got {startPosString}");
            }
            string endPosString = columns[offset++];
            if (!double.TryParse(endPosString, out tryParseEndPos)) {
                throw new ParseException(lineNo,
                    $"Column {offset}: Could not parse end position: expected a number, but got {endPosString}");
            }
            return new SyntenyMapInterval(mapName, tryParseStartPos, tryParseEndPos);
        }
    }
}
