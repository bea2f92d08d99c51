using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Qualara.BrowserExtensibleData
{
    /// <summary>
    /// Two WIG formats are defined: variableStep & fixedStep.
    /// Both WIG formats assume that one sequence is specified at a a time, although
    /// multiple sequences may be contained in a single file.
    /// Once defined for a specific sequence, data values must be monotonically increasing but need not be contiguous.
    /// Data values are entered in wiggle format.
    /// </summary>
    public sealed class WigReader : IDisposable
    {
        /// <summary>
        /// Used by every constructor that takes no explicit size, so each reader allocates a buffer
        /// of roughly 8 MB.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 8024000;    // In Bytes

        private readonly StreamReader sr;
        private string line;

        /// <summary>
        /// Initializes a new instance of the <see cref="WigReader"/> class for the specified stream.
        /// </summary>
        /// <param name="stream">
        /// The stream to be read.
        /// </param>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        /// <param name="bufferSize">
        /// The minimum buffer size, in bytes.
        /// </param>
        /// <param name="detectEncodingFromByteOrderMarks">
        /// Indicates whether to look for byte order marks at the beginning of the file.
        /// </param>
        public WigReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            sr = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize);
        }

        public WigReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : this(stream, encoding, detectEncodingFromByteOrderMarks, DEFAULT_BUFFER_SIZE)
        {

        }

        public WigReader(Stream stream, Encoding encoding)
            : this(stream, encoding, false, DEFAULT_BUFFER_SIZE) 
        { 
        }

        public WigReader(Stream stream)
            : this(stream, Encoding.Default, false, DEFAULT_BUFFER_SIZE)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file by using the specified encoding, byte order mark detection and buffer size.
        /// </summary>
        /// <param name="path">
        /// The complete file path to be read.
        /// </param>
        public WigReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            sr = new StreamReader(path, encoding, detectEncodingFromByteOrderMarks, bufferSize);
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file by using the specified character encoding and byte order mark detection.
        /// </summary>
        /// <param name="path">
        /// The complete file path to be read.
        /// </param>
        /// <param name="detectEncodingFromByteOrderMarks">
        /// Indicates whether to look for byte order marks at the beginning of the file.
        /// </param>
        public WigReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : this(path, encoding, detectEncodingFromByteOrderMarks, DEFAULT_BUFFER_SIZE)
        {

        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file by using the specified encoding and a default buffer size.
        /// </summary>
        /// <param name="path">
        /// The complete file path to be read.
        /// </param>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        public WigReader(string path, Encoding encoding)
            : this(path, encoding, false, DEFAULT_BUFFER_SIZE)
        {

        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file, using the default encoding and the default buffer size.
        /// </summary>
        /// <param name="path">
        /// The complete file path to be read.
        /// </param>
        public WigReader(string path)
            : this(path, Encoding.Default, false, DEFAULT_BUFFER_SIZE)
        {

        }

        /// <summary>
        /// Lazily yields one section per fixedStep or variableStep header, and one section per map
        /// name for each run of four-column lines. Each section's values are read before it is
        /// yielded, so a caller may take all sections before enumerating their values.
        /// </summary>
        public IEnumerable<WigItemSectionBase> Read()
        {
            // Primes the current line. The loop below tests end of stream before handling the
            // current line, so a final line with nothing after it is never dispatched here.
            if (!sr.EndOfStream)
                line = sr.ReadLine();

            var linesCount = 0;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            while (!sr.EndOfStream)
            {
                linesCount++;
                // Progress output only. Dividing by the elapsed seconds can give infinity or NaN
                // when less than a millisecond has passed.
                if (linesCount % 1000 == 0) Console.WriteLine("\r{0,16:N0} lines,    {1,5:N2}", linesCount, linesCount / (sw.ElapsedMilliseconds / 1000f));
                if (string.IsNullOrWhiteSpace(line))
                {
                    line = sr.ReadLine();
                    continue;
                }
                if (line.StartsWith("#"))
                {
                    line = sr.ReadLine();
                    continue;
                }
                // Splitting on an empty separator array splits on whitespace but keeps empty
                // entries. A line with leading whitespace therefore has an empty first word and
                // falls through to the four-column branch.
                var words = line.Split(new char[] { });
                if (words.Length == 0)
                {
                    line = sr.ReadLine();
                    continue;
                }
                var word = words[0];
                switch (word)
                {
                    case "browser":
                    case "track":
                        // The fixedStep and variableStep branches read their values and leave the
                        // current line on the first line that is not a value, which becomes the
                        // next line dispatched here.
                        line = sr.ReadLine();
                        break;
                    case "fixedStep":
                        yield return ReadFixedStepSection();
                        break;
                    case "variableStep":
                        yield return ReadVariableStepSection();
                        break;
                    default:
                        // Anything that is not a recognised header is treated as the start of
                        // four-column region data, including lines that fail to parse.
                        foreach (var section in ReadBedGraphSection())
                            yield return section;
                        break;
                }
            }
        }

        /// <summary>
        /// Scans the rest of the stream and returns every format seen, so a mixed file yields
        /// several values and an empty file yields none. The stream is left at its end, so this
        /// consumes input that Read would otherwise see.
        /// </summary>
        public IEnumerable<WigFormat> PeekWigFormat()
        {
            HashSet<WigFormat> wigFormats = new HashSet<WigFormat>();
            if (!sr.EndOfStream)
                line = sr.ReadLine();
            while (!sr.EndOfStream)
            {
                if (string.IsNullOrEmpty(line))
                {
                    line = sr.ReadLine();
                    continue;
                }
                if (line.StartsWith("#"))
                {
                    line = sr.ReadLine();
                    continue;
                }
                var words = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    line = sr.ReadLine();
                    continue;
                }
                var word = words[0];
                switch (word)
                {
                    case "fixedStep":
                        wigFormats.Add(WigFormat.FixedStep);
                        break;
                    case "variableStep":
                        wigFormats.Add(WigFormat.VariableStep);
                        break;
                    default:
                        // A line counts as four-column only when it splits into exactly four
                        // words; the fields themselves are not parsed here.
                        if (words.Length == 4)
                            wigFormats.Add(WigFormat.BedGraph);
                        break;
                }

                line = sr.ReadLine();
            }

            return wigFormats;
        }

        private void Reset()
        {
            // Seeking needs a seekable base stream, and the buffered data must be discarded, or
            // already-read characters would be returned again.
            if (sr.BaseStream.Position > 0)
            {
                sr.BaseStream.Seek(0, SeekOrigin.Begin);
                sr.DiscardBufferedData();
            }
        }

        private FixedStepWigItemSection ReadFixedStepSection()
        {
            // Keys are matched by prefix and the value is taken after a fixed offset, so "chrom="
            // is assumed to be exactly six characters. A missing start or step stays -1 and a
            // missing span defaults to 1.
            var declaration = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            var mapName = string.Empty;
            var start = -1;
            var step = -1;
            var span = 1;
            foreach (var kvp in declaration)
            {
                if (kvp.StartsWith("chrom"))
                    mapName = kvp.Substring(6, kvp.Length - 6);
                else if (kvp.StartsWith("start"))
                    start = int.Parse(kvp.Substring(6, kvp.Length - 6));
                else if (kvp.StartsWith("step"))
                    step = int.Parse(kvp.Substring(5, kvp.Length - 5));
                else if (kvp.StartsWith("span"))
                    span = int.Parse(kvp.Substring(5, kvp.Length - 5));
            }

            // The values are read now, so the section does not depend on the shared reader.
            return new FixedStepWigItemSection(mapName, start, step, span, this.GetValues().ToList());
        }

        /// <summary>
        /// Yields one float per line and stops at the first line that is not a single number,
        /// leaving that line as the current line for Read. Blank lines are skipped.
        /// </summary>
        private IEnumerable<float> GetValues()
        {
            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    var oneRecord = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                    float x;
                    if (oneRecord.Length == 1 && float.TryParse(oneRecord[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                        yield return x;
                    else
                        yield break;
                }
            }
        }

        private VariableStepWigItemSection ReadVariableStepSection()
        {
            // Only chrom and span are read from the header; any other key is ignored.
            var declaration = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            var mapName = string.Empty;
            var span = 1;
            foreach (var kvp in declaration)
            {
                if (kvp.StartsWith("chrom"))
                    mapName = kvp.Substring(6, kvp.Length - 6);
                else if (kvp.StartsWith("span"))
                    span = int.Parse(kvp.Substring(5, kvp.Length - 5));
            }

            return new VariableStepWigItemSection(mapName, span, this.GetStartValuePairs().ToList());
        }

        /// <summary>
        /// Stops at the first line that is not exactly a start position followed by a value,
        /// leaving that line as the current line.
        /// </summary>
        private IEnumerable<KeyValuePair<int, float>> GetStartValuePairs()
        {
            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    var oneRecord = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                    int start;
                    float value;
                    if (oneRecord.Length == 2
                        && int.TryParse(oneRecord[0], out start)
                        && float.TryParse(oneRecord[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        yield return new KeyValuePair<int, float>(start, value);
                    else
                        yield break;
                }
            }
        }

        /// <summary>
        /// Collects consecutive four-column lines grouped by map name until a fixedStep or
        /// variableStep header or the end of the stream. Lines that fail to parse are skipped
        /// silently.
        /// </summary>
        private IEnumerable<BedGraphWigItemSection> ReadBedGraphSection()
        {
            var words = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);

            // the first line corresponds to the first WigItem
            var mapName = words[0];
            // A dictionary loses the interleaving order of map names, so each map becomes one
            // section with its regions kept in file order.
            var wigItemsPerMap = new Dictionary<string, IList<IValuedRegion<float>>>();
            // The first line's map name is always added, so it can yield an empty section when
            // that line does not parse.
            wigItemsPerMap.Add(mapName, new List<IValuedRegion<float>>());
            IValuedRegion<float> wigItem;
            if (TryParseValuedRegion(words, out wigItem))
                wigItemsPerMap[mapName].Add(wigItem);
            
            var lineCount = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            long lines = 0;
            while (!sr.EndOfStream)
            {
                lineCount++;
                // Counts characters, not bytes, so the Mb/sec figure is approximate.
                lines += line.Length;
                if (lineCount % 1000000 == 0)
                {
                    Console.Write(string.Format("\r{0,16} lines,   {1,5:N2}  lines/sec     {2,5:N2}  Mb/sec     ", lineCount, (lineCount / (( sw.ElapsedMilliseconds / (float)1000.0)))
                        , (((float)lines/1000)/sw.ElapsedMilliseconds) ));
                }
                line = sr.ReadLine();
                if (!string.IsNullOrWhiteSpace(line))
                {
                    words = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                    // A line with leading whitespace gives an empty first word, so it will not
                    // parse as a region.
                    mapName = words[0];

                    // The header line stays as the current line, so Read handles it next. A
                    // "track" or "browser" line here is not matched; it is just skipped as a
                    // failed region.
                    if (mapName == "fixedStep" || mapName == "variableStep")
                        break;
                    if (TryParseValuedRegion(words, out wigItem))
                    {
                        if (!wigItemsPerMap.ContainsKey(mapName))
                            wigItemsPerMap.Add(mapName, new List<IValuedRegion<float>>());
                        wigItemsPerMap[mapName].Add(wigItem);
                    }
                }
            }

            return wigItemsPerMap.Select(item => new BedGraphWigItemSection(item.Key, item.Value));
        }

        private bool TryParseValuedRegion(IList<string> words, out IValuedRegion<float> valuedRegion)
        {
            try
            {               
                int start = int.Parse(words[1]);
                int end = int.Parse(words[2]);
                float value = float.Parse(words[3], CultureInfo.InvariantCulture);
                // Both ends are shifted by one, converting the file's zero-based start to a
                // one-based start. For example, "chr1 0 10 1.5" becomes the region 1 to 11.
                valuedRegion = new InnerWigItem(start + 1, end + 1, value);
                return true;
            }
            catch
            {
                valuedRegion = null;
                return false;
            }
        }

        /// <summary>
        /// Closes the StreamReader object and the underlying stream, and releases any system resources associated with the reader.
        /// </summary>
        public void Close()
        {
            sr.Close();
        }

        public void Dispose()
        {
            sr.Dispose();
        }
    }
}
