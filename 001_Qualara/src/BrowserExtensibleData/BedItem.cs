using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Common;

namespace Qualara.BrowserExtensibleData
{
    /// <summary>
    /// Base for every item BedReader yields. Start and End are kept one higher than the zero-based
    /// values in the file, and ToString subtracts one from both to write them back.
    /// </summary>
    public class BedItem : MapRegion
    {
        public BedItem(string mapName, int start, int end) : base(mapName, start, end)
        {
        }

        /// <summary>
        /// For example, Start 1 and End 101 write as "chr1\t0\t100".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}\t{1}\t{2}", MapName, Start - 1, End - 1);
        }
    }

    /// <summary>
    /// Twelve-column line: name, score, strand, thick range, item colour and blocks.
    /// </summary>
    public class StandardBedItem : BedItem
    {
        private int score;

        /// <summary>
        /// A thick start and end of -1 mean unset. Color is left at its default so that the first
        /// Score assignment picks a grey shade.
        /// </summary>
        public StandardBedItem(string mapName, int start, int end) : base(mapName, start, end)
        {
            Name = string.Empty;
            Strand = '+';
            ThickStart = -1;
            ThickEnd = -1;
            Blocks = new List<Block>();
        }

        /// <summary>
        /// This assigns the score field directly, so neither the 0 to 1000 check nor the shading
        /// done by the Score setter runs here.
        /// </summary>
        public StandardBedItem(string mapName, int start, int end, string name, int score, char strand, int thickStart,
            int thickEnd, Color color, IList<Block> blocks) : base(mapName, start, end)
        {
            Name = name;
            this.score = score;
            Strand = strand;
            ThickStart = thickStart;
            ThickEnd = thickEnd;
            Color = color;
            Blocks = blocks;
        }

        public string Name { get; set; }

        public int Score
        {
            get { return score; }
            set
            {
                // Only 0 to 1000 is accepted. Anything else throws before the field or Color
                // changes.
                if (value < 0 || value > 1000)
                {
                    throw new ArgumentOutOfRangeException("value",
                        "A score is supposed to be between 0 and 1000.");
                }

                score = value;

                // A colour that is already set, including one passed to the constructor, is never
                // replaced by a shade.
                if (Color != default(Color)) return;

                // Nine grey bands of about 111 points each, darker as the score rises. A score of
                // 500 gives (113, 113, 113) and a score of 1000 gives black.
                if (value <= 166)
                {
                    Color = Color.FromArgb(226, 226, 226);
                }
                else if (167 <= score && score <= 277)
                {
                    Color = Color.FromArgb(198, 198, 198);
                }
                else if (278 <= score && score <= 388)
                {
                    Color = Color.FromArgb(170, 170, 170);
                }
                else if (389 <= score && score <= 499)
                {
                    Color = Color.FromArgb(141, 141, 141);
                }
                else if (500 <= score && score <= 611)
                {
                    Color = Color.FromArgb(113, 113, 113);
                }
                else if (612 <= score && score <= 722)
                {
                    Color = Color.FromArgb(85, 85, 85);
                }
                else if (723 <= score && score <= 833)
                {
                    Color = Color.FromArgb(56, 56, 56);
                }
                else if (834 <= score && score <= 944)
                {
                    Color = Color.FromArgb(28, 28, 28);
                }
                else
                {
                    Color = Color.FromArgb(0, 0, 0);
                }
            }
        }

        public char Strand { get; set; }

        public int ThickStart { get; set; }

        public int ThickEnd { get; set; }

        public Color Color { get; set; }

        public IList<Block> Blocks { get; set; }

        /// <summary>
        /// Column layout: the base three columns, then name, score, strand, thick start, thick end,
        /// "R,G,B", and finally block count, sizes and starts. With no blocks the last column is
        /// empty.
        /// </summary>
        public override string ToString()
        {
            var blockSizes = string.Empty;

            if (Blocks.Count > 0)
            {
                // Sizes come from Block.Length. Starts are written as stored, with no shift,
                // matching how Read keeps them.
                blockSizes = string.Format("{0}\t{1}\t{2}", Blocks.Count, string.Join(",",
                    Blocks.Select(x => x.Length)), string.Join(",",
                    Blocks.Select(x => x.Start)));
            }

            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6},{7},{8}\t{9}", base.ToString(), Name, Score, Strand,
                ThickStart, ThickEnd, Color.R, Color.G, Color.B, blockSizes);
        }

        /// <summary>
        /// Block positions are inclusive at both ends.
        /// </summary>
        public class Block
        {
            public int Start { get; set; }

            public int End { get; set; }

            /// <summary>
            /// Inclusive length: Start 0 and End 99 give 100.
            /// </summary>
            public int Length
            {
                get { return End - Start + 1; }
            }
        }
    }

    /// <summary>
    /// Five-column line: the base three columns, a link id and a description.
    /// </summary>
    public class BedDetailItem : BedItem
    {
        public BedDetailItem(string mapName, int start, int end, string linkId, string description) : base(mapName,
            start, end)
        {
            LinkId = linkId;
            Description = description;
        }

        public string LinkId { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Read only yields this type for lines of exactly five whitespace-separated fields, so a
        /// description containing whitespace reads back as another type.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}\t{1}\t{2}", base.ToString(), LinkId, Description);
        }
    }

    /// <summary>
    /// Catch-all for field counts other than 3, 5 and 12. Every field after the third is kept as
    /// raw text.
    /// </summary>
    public class CustomBedItem : BedItem
    {
        public CustomBedItem(string mapName, int start, int end, IList<string> fields) : base(mapName, start, end)
        {
            Fields = fields;
        }

        public IList<string> Fields { get; set; }

        public override string ToString()
        {
            return string.Format("{0}\t{1}", base.ToString(), string.Join("\t", Fields));
        }
    }

    /// <summary>
    ///     Represents a Browser Extensible Data (BED) reader that is specially made to read BED file.
    /// </summary>
    public sealed class BedReader : IDisposable
    {
        private readonly StreamReader sr;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class for the specified stream, with the specified byte
        ///     order mark detection option, the specified character encoding, and the specified buffer size.
        /// </summary>
        /// <param name="stream">The stream to be read.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">
        ///     Indicates whether to look for byte order marks at the beginning of the
        ///     file.
        /// </param>
        /// <param name="bufferSize">The minimum buffer size</param>
        public BedReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            sr = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class for the specified stream, with the specified byte
        ///     order mark detection option and the character encoding.
        /// </summary>
        /// <param name="stream">The stream to be read.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">
        ///     Indicates whether to look for byte order marks at the beginning of the
        ///     file.
        /// </param>
        public BedReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : this(stream, encoding, detectEncodingFromByteOrderMarks, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class for the specified stream with the specified
        ///     character encoding.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public BedReader(Stream stream, Encoding encoding) : this(stream, encoding, false, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class for the specified stream using the system
        ///     default encoding.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        public BedReader(Stream stream) : this(stream, Encoding.Default, false, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class for the specified BED file, with the byte order
        ///     mark detection option.
        /// </summary>
        /// <param name="path">The BED file to read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">
        ///     Indicates whether to look for byte order marks at the beginning of the
        ///     file.
        /// </param>
        /// <param name="bufferSize">The minimum buffer size</param>
        public BedReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            sr = new StreamReader(path, encoding, detectEncodingFromByteOrderMarks, bufferSize);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class for the specified BED file, with the specified
        ///     byte order mark detection option, the specified character encoding, and the default buffer size.
        /// </summary>
        /// <param name="path">The BED file to read.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">
        ///     Indicates whether to look for byte order marks at the beginning of the
        ///     file.
        /// </param>
        public BedReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : this(path, encoding, detectEncodingFromByteOrderMarks, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class with the specified character encoding and using
        ///     the default buffer size.
        /// </summary>
        /// <param name="path">The BED file to read.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public BedReader(string path, Encoding encoding) : this(path, encoding, false, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedReader" /> class using the system default encoding and
        ///     the default buffer size.
        /// </summary>
        /// <param name="path">The BED file to read.</param>
        public BedReader(string path) : this(path, Encoding.Default, false, 1024)
        {
        }

        /// <summary>
        ///     Reads the BED lines of features from the current stream and returns the data as
        ///     <see cref="BedItem" /> objects or any of its derived classes.
        /// </summary>
        /// <returns>A sequence of BED items or any of its derived classes.</returns>
        public IEnumerable<BedItem> Read()
        {
            // Read is an iterator, so Reset runs on the first MoveNext rather than when Read is
            // called. Each new enumeration starts again from the beginning of the stream.
            Reset();

            // Reuses one string instance per map name across all items. The lookup is a linear
            // search.
            var mapNames = new List<string>();

            string line;
            while ((line = sr.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;

                // Splits on each single whitespace character, so a run of spaces or tabs produces
                // empty fields and changes the count used below.
                var data = line.Split();

                var count = data.Length;
                if (count == 0) continue;

                var firstField = data[0];
                // Header lines are skipped, not parsed.
                if (firstField == "browser" || firstField == "track") continue;

                var mapName = string.Empty;
                var start = -1;
                var end = -1;

                // Both positions are shifted up by one, so "chr1 0 100" gives Start 1 and End 101.
                // BedItem.ToString undoes this.
                if (count > 2)
                {
                    if (mapNames.Contains(firstField))
                    {
                        mapName = mapNames[mapNames.IndexOf(firstField)];
                    }
                    else
                    {
                        mapName = firstField;
                        mapNames.Add(mapName);
                    }

                    start = int.Parse(data[1]) + 1;
                    end = int.Parse(data[2]) + 1;
                }

                // The column count alone decides which item type is built.
                switch (count)
                {
                    case 3:
                        yield return new BedItem(mapName, start, end);

                        break;

                    case 12:
                        var name = data[3];
                        var score = int.Parse(data[4]);
                        var strand = data[5][0];
                        var thickStart = int.Parse(data[6]);
                        var thickEnd = int.Parse(data[7]);
                        var colorStr = data[8];

                        var color = default(Color);

                        // A single value is read as a packed ARGB integer, so its top byte becomes
                        // alpha. Three values are R, G and B. Any other count leaves the colour at
                        // its default.
                        var rbgs = colorStr.Split(',');
                        switch (rbgs.Length)
                        {
                            case 1:
                                color = Color.FromArgb(int.Parse(rbgs[0]));

                                break;

                            case 3:
                                var r = int.Parse(rbgs[0]);
                                var g = int.Parse(rbgs[1]);
                                var b = int.Parse(rbgs[2]);

                                color = Color.FromArgb(r, g, b);

                                break;
                        }

                        // blockSizes and blockStarts must each hold at least blockCount entries.
                        // Extra entries, such as the empty one after a trailing comma, are
                        // ignored.
                        var blockCount = int.Parse(data[9]);
                        var blockSizes = data[10].Split(',');
                        var blockStarts = data[11].Split(',');
                        var blocks = new List<StandardBedItem.Block>(blockCount);
                        for (int i = 0; i < blockCount; i++)
                        {
                            var curBlockStart = int.Parse(blockStarts[i]);
                            // Inclusive end: start 0 with size 100 gives End 99, and Block.Length
                            // returns 100 again.
                            var curBlockEnd = curBlockStart + int.Parse(blockSizes[i]) - 1;

                            blocks.Add(new StandardBedItem.Block
                            {
                                Start = curBlockStart,
                                End = curBlockEnd
                            });
                        }

                        // Initializers run in order, so Score first sets a grey shade and the
                        // parsed Color then overwrites it, even when the parsed colour is the
                        // default.
                        yield return new StandardBedItem(mapName, start, end)
                        {
                            Name = name,
                            Score = score,
                            Strand = strand,
                            ThickStart = thickStart,
                            ThickEnd = thickEnd,
                            Color = color,
                            Blocks = blocks
                        };

                        break;

                    case 5:
                        var linkId = data[3];
                        var description = data[4];

                        yield return new BedDetailItem(mapName, start, end, linkId, description);

                        break;

                    default:
                        // Keeps every field after the third, unparsed.
                        var fieldCount = count - 3;
                        if (fieldCount < 0) break;
                        var customFields = new string[fieldCount];
                        Array.Copy(data, 3, customFields, 0, fieldCount);

                        yield return new CustomBedItem(mapName, start, end, customFields);

                        break;
                }
            }
        }

        /// <summary>
        ///     Closes the current BED reader and the underlying stream.
        /// </summary>
        public void Close()
        {
            sr.Close();
        }

        /// <summary>
        ///     Releases all resources used by the current instance of the <see cref="BedReader" /> class.
        /// </summary>
        public void Dispose()
        {
            sr.Dispose();
        }

        /// <summary>
        /// Seeks back only when the stream supports seeking and something was already read.
        /// Buffered data is discarded so the reader does not return stale
        /// characters.
        /// </summary>
        private void Reset()
        {
            if (!sr.BaseStream.CanSeek || sr.BaseStream.Position <= 0) return;

            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            sr.DiscardBufferedData();
        }
    }

    /// <summary>
    ///     Represents a writer specifically for Browser Extensible Data (BED) files.
    /// </summary>
    public sealed class BedWriter : IDisposable
    {
        private readonly StreamWriter sw;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified stream with the specified
        ///     encoding and the buffer size.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="bufferSize">The buffer size in bytes.</param>
        public BedWriter(Stream stream, Encoding encoding, int bufferSize)
        {
            sw = new StreamWriter(stream, encoding, bufferSize);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified stream with the specified
        ///     encoding and the use the default buffer size.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public BedWriter(Stream stream, Encoding encoding) : this(stream, encoding, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified stream using the system
        ///     default encoding.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        public BedWriter(Stream stream) : this(stream, Encoding.Default, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified file on the specified with the
        ///     specified encoding and the specified buffer size.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="append">Determines whether data is to be appended to the file.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="bufferSize">The buffer size in bytes.</param>
        /// <exception cref="System.UnauthorizedAccessException">The caller does not have the required permission.</exception>
        /// <exception cref="System.ArgumentException">
        ///     Path is an empty string (""), contains only white space, or contains one or
        ///     more invalid characters. -or-path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS
        ///     environment.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Path is null.</exception>
        /// <exception cref="System.NotSupportedException">
        ///     Path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in a
        ///     non-NTFS environment.
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid (for example, it is on an unmapped drive).</exception>
        public BedWriter(string path, bool append, Encoding encoding, int bufferSize)
        {
            sw = new StreamWriter(path, append, encoding, bufferSize);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified file on the specified with the
        ///     specified encoding and the default buffer size.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="append">Determines whether data is to be appended to the file.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <exception cref="System.UnauthorizedAccessException">The caller does not have the required permission.</exception>
        /// <exception cref="System.ArgumentException">
        ///     Path is an empty string (""), contains only white space, or contains one or
        ///     more invalid characters. -or-path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS
        ///     environment.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Path is null.</exception>
        /// <exception cref="System.NotSupportedException">
        ///     Path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in a
        ///     non-NTFS environment.
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid (for example, it is on an unmapped drive).</exception>
        public BedWriter(string path, bool append, Encoding encoding) : this(path, append, encoding, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified file on the specified path
        ///     using the system default encoding and the default buffer size.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="append">Determines whether data is to be appended to the file.</param>
        public BedWriter(string path, bool append) : this(path, append, Encoding.Default, 1024)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BedWriter" /> class for the specified file on the specified path
        ///     using the system default encoding and the default buffer size.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        public BedWriter(string path) : this(path, false, Encoding.Default, 1024)
        {
        }

        /// <summary>
        ///     Writes a sequence of <see cref="BedItem" /> objects or any of its derived classes.
        /// </summary>
        /// <param name="bedItems">A sequence of BED items or any of its derived classes.</param>
        /// <param name="doSort">Determines whether unordered items are sorted before writing.</param>
        /// <remarks>Unless doSort is set, you need to make sure bedItems items are already sorted.</remarks>
        public void Write(IEnumerable<BedItem> bedItems, bool doSort = false)
        {
            // A sequence that is already ordered is used as is. Otherwise items are ordered with
            // the default comparer of BedItem.
            if (doSort && !(bedItems is IOrderedEnumerable<BedItem>))
                bedItems = bedItems.OrderBy(x => x);

            // Each item writes its own line through ToString, so the column layout follows the
            // item's runtime type.
            foreach (BedItem item in bedItems)
            {
                // Nothing here flushes, so output stays buffered until Close or Dispose.
                sw.WriteLine(item.ToString());
            }
        }

        /// <summary>
        ///     Closes the current BED writer and the underlying stream.
        /// </summary>
        public void Close()
        {
            sw.Close();
        }

        /// <summary>
        ///     Releases all resources used by the current instance of the <see cref="BedWriter" /> class.
        /// </summary>
        public void Dispose()
        {
            sw.Dispose();
        }
    }
}
