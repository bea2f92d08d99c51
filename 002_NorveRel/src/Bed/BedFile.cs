/*
 * Parses one tab-split BED line into a BedRecord. Columns are read left to right, and the parser
 * returns as soon as the column array ends, so a short line yields a record with only its leading
 * fields set. BedFile holds the parsed records together with header lines and a skipped-line
 * count, all supplied by its caller. A record can then be turned into GeneCoords, which converts
 * BED's zero-based half-open ranges into inclusive intervals whose direction follows the strand,
 * or checked for whether its blocks tile the span as exons. Every parse failure surfaces as a
 * ParseException carrying the line number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvvoLia.Annotation;
using EvvoLia.Features;
using Qualara.Common;
using Qualara.Exceptions;

namespace NorveRel.Bed
{
    public class BedFile
    {
        public IList<string> HeaderLines { get; }
        public IList<BedRecord> Records { get; }
        /// <summary>
        /// Number of lines the caller left out of Records; defaults to 0 and is only stored here.
        /// </summary>
        public int SkippedRecordsNum { get; }

        public BedFile(IList<string> headerLines, IList<BedRecord> records, int skippedRecordsNum = 0)
        {
            HeaderLines = headerLines;
            Records = records;
            SkippedRecordsNum = skippedRecordsNum;
        }

        public class BedRecord
        {
            private const int THICK_START_INVALID_VALUE = -1;
            private const string EMPTY_COLUMN = ".";

            public int LineNo { get; private set; }
            public string ChromName { get; private set; }
            public int Start { get; private set; }
            public int End { get; private set; }
            public string Name { get; private set; }
            public int? Score { get; private set; }
            public StrandType Strand { get; private set; }
            /// <summary>
            /// -1 marks that no thick range was accepted; ToGeneCoords adds a CDS span only when
            /// this differs from -1.
            /// </summary>
            public int ThickStart { get; private set; } = THICK_START_INVALID_VALUE;
            /// <summary>
            /// Stays 0 unless column 8 is parsed, and ToGeneCoords treats a ThickEnd of 0 as no
            /// CDS.
            /// </summary>
            public int ThickEnd { get; private set; }
            /// <summary>
            /// Null when column 9 is absent, '.', or the single value '0'; otherwise exactly three
            /// bytes.
            /// </summary>
            public byte[] RGB { get; private set; }
            /// <summary>
            /// Null when there are fewer than 10 columns or column 10 is '.'; each block's Start is
            /// an offset from the record's Start, not an absolute position.
            /// </summary>
            public Block[] Blocks { get; private set; }
            
            /// <summary>
            /// lineNo only labels exceptions. Thick columns 7 and 8 are read only when
            /// parseThickRange is true, but they still occupy their positions, so RGB is always
            /// column 9 and blocks start at column 10.
            /// </summary>
            public static BedRecord CreateFromBedLineColumns(string[] columns, int lineNo = 0, bool parseThickRange = false)
            {
                try
                {
                    // Expects that all important verifications were already performed

                    if (!int.TryParse(columns[1], out var start))
                        throw new ParseException(lineNo, "Can't parse start value");

                    if (!int.TryParse(columns[2], out var end))
                        throw new ParseException(lineNo, "Can't parse end value");

                    if (start < 0)
                        throw new ParseException(lineNo, "Start must be >= 0");

                    // Start 0 is accepted, but end 0 is not.
                    if (end <= 0)
                        throw new ParseException(lineNo, "End must be > 0");

                    BedRecord record = new BedRecord {LineNo = lineNo, ChromName = columns[0], Start = start, End = end};

                    if (columns.Length <= 3) // only mandatory columns
                        return record;

                    if (columns[3] != EMPTY_COLUMN)
                        record.Name = columns[3];

                    if (columns.Length <= 4) // not asked for score
                        return record;

                    // '.' leaves Score null, which ToGeneCoords turns into NaN; for example '7.9'
                    // becomes 7 and '-2.5' becomes -2.
                    if (columns[4] != EMPTY_COLUMN)
                    {
                        // for linear data (GEO) score column contains floats ( == signal ) which are rounded to ints here
                        // rounding for circular data (snp) is questionable but was part here from the start of time

                        if (!float.TryParse(columns[4], out var floatScore))
                            throw new ParseException(lineNo, "Can't parse score value " + columns[4]);

                        // score is stored as an int, the fractional part is truncated
                        record.Score = (int) floatScore;
                    }

                    if (columns.Length <= 5) // not asked for strand
                        return record;

                    // Any strand text other than "+", "-" or "." falls back to Positive rather than
                    // failing the line.
                    StrandType strand = StrandType.Positive; // if strand is invalid, set it to positive
                    if (columns[5] == "+")
                        strand = StrandType.Positive;
                    else if (columns[5] == "-")
                        strand = StrandType.Negative;
                    else if (columns[5] == ".")
                        strand = StrandType.Unknown;

                    record.Strand = strand;


                    if (columns.Length <= 6)    // not asked for Thick Rectangle
                        return record;

                    // Set only once a ThickStart has been parsed, so ThickEnd is read only for a
                    // record that already holds a checked ThickStart.
                    bool thickErrorMember = false;
                    if (parseThickRange)
                    {
                        if (columns[6] != EMPTY_COLUMN)
                        {
                            if (!int.TryParse(columns[6], out var tickStart))
                                throw new ParseException(lineNo, "Can't parse ThickStart value");

                            if (tickStart < 0)
                                throw new ParseException(lineNo, "ThickStart must be >= 0");

                            // For example, with start 100 and end 200, a ThickStart from 100
                            // through 199 passes and 200 fails.
                            if (tickStart < start || tickStart >= end)
                                throw new ParseException(lineNo, "ThickStart must be >= start and < end");

                            record.ThickStart = tickStart;
                            thickErrorMember = true;
                        }

                        if (columns.Length <= 7)    // not asked for Thick Rectangle rest
                            return record;

                        // Both thick columns must be given for the range to be kept; if column 7
                        // or column 8 is '.', ThickStart goes back to -1 and ThickEnd stays 0.
                        if (thickErrorMember && columns[7] != EMPTY_COLUMN)
                        {
                            if (!int.TryParse(columns[7], out var thickEnd))
                                throw new ParseException(lineNo, "Can't parse ThickEnd value");

                            if (thickEnd < record.ThickStart)
                                throw new ParseException(lineNo, "ThickEnd must be >= ThickStart");

                            // ThickEnd may equal end, matching the exclusive end; a ThickEnd equal
                            // to ThickStart is stored but later ignored by ToGeneCoords.
                            if (thickEnd > end)
                                throw new ParseException(lineNo, "ThickEnd must be <= end");

                            record.ThickEnd = thickEnd;
                        }
                        else
                        {
                            record.ThickStart = THICK_START_INVALID_VALUE;
                        }
                    }


                    if (columns.Length <= 8)    // not asked for RGB
                        return record;

                    if (columns[8] != EMPTY_COLUMN)
                    {
                        if (string.IsNullOrEmpty(columns[8]))
                            throw new ParseException(lineNo, "column 9 (RGB) is expected to be non-empty");

                        var rgbString = columns[8].Split(',');

                        // A lone '0' is accepted and leaves RGB null; '255,0,0' gives the bytes
                        // 255, 0, 0, while '255,0' or '1,2,3,4' are rejected.
                        if (rgbString.Length == 1 && rgbString[0] == "0") // wierd but allowed
                        { }
                        else if (rgbString.Length != 3)
                            throw new ParseException(lineNo, "column 9 (RGB) must have exactly 3 components");
                        else
                        {
                            record.RGB = new byte[3];

                            for (int i = 0; i < rgbString.Length; i++)
                            {
                                if (!int.TryParse(rgbString[i], out var component))
                                    throw new ParseException(lineNo, "Can't parse one of RGB components (column 9)");

                                if (component < 0 || component > 255)
                                    throw new ParseException(lineNo, "RGB components (column 9) must be in 0-255 range");

                                record.RGB[i] = (byte) component;
                            }
                        }
                    }


                    if (columns.Length <= 9)    // not asked for Blocks
                        return record;

                    // Columns 10 to 12 come as a group, so a line with 10 or 11 columns fails even
                    // when column 10 is '.'.
                    if (columns.Length < 12)
                        throw new ParseException(lineNo, "there's 10th column (blocks count) so 11th (block sizes) and 12th (block starts) are expected as well");

                    if (columns[9] != EMPTY_COLUMN)
                    {
                        if (!int.TryParse(columns[9], out var blocksCount))
                            throw new ParseException(lineNo, "Can't parse blocks count value");

                        // A trailing comma, as in '10,20,', yields an extra empty item; it is
                        // never parsed because only the first blocksCount items are read.
                        var sizesString = columns[10].Split(',').ToArray();
                        var startsString = columns[11].Split(',').ToArray();

                        if (sizesString.Length < blocksCount ||
                            startsString.Length < blocksCount)
                            throw new ParseException(lineNo, "block sizes array or block starts array have less items than blocks count column states");

                        // A count of 0 gives an empty array, which later code treats like no
                        // blocks; a negative count makes this allocation throw, and the catch
                        // below turns that into a 'wrong format' ParseException.
                        record.Blocks = new Block[blocksCount];
                        for (int i = 0; i < blocksCount; i++)
                        {
                            if (!int.TryParse(sizesString[i], out var size))
                                throw new ParseException(lineNo, $"Can't parse block size value ('{sizesString[i]}')");

                            if (!int.TryParse(startsString[i], out var blockStart))
                                throw new ParseException(lineNo, $"Can't parse block start value ('{startsString[i]}')");

                            record.Blocks[i] = new Block {Start = blockStart, Size = size};
                        }
                    }

                    return record;
                }
                catch (Exception ex)
                {
                    // ParseExceptions pass through unchanged; anything else, such as an index past
                    // the end of a too-short columns array, is wrapped with the line number.
                    if (ex is ParseException)
                        throw;
                    throw new ParseException(lineNo, "wrong format", ex);
                }
            }

            public GeneCoords ToGeneCoords()
            {
                // Unknown strand counts as forward. For a CDS, ThickStart 120 with ThickEnd 180
                // gives the span 120 to 179 on the forward strand and 179 to 120 on the negative
                // strand.
                bool isForwardStrand = Strand != StrandType.Negative;

                GeneCoords coords = new GeneCoords();

                // if ThickStart is specified and is valid, add CDS span
                if (ThickStart != THICK_START_INVALID_VALUE && ThickEnd != 0 && ThickStart < ThickEnd)
                    coords.CdsSpan = isForwardStrand ? new Interval(ThickStart, ThickEnd - 1) : new Interval(ThickEnd - 1, ThickStart);

                if (RGB != null)
                    coords.Color = Color.FromArgb(RGB[0], RGB[1], RGB[2]);

                // A missing score becomes NaN rather than 0.
                coords.Score = Score ?? double.NaN;

                List<Interval> intervals = new List<Interval>();
                // if specified, Blocks are expected to hold exon "bounding boxes"
                if (Blocks != null && Blocks.Length > 0)
                {
                    // Example: Start 1000 with block {Start 50, Size 10} gives 1050 to 1059, or
                    // 1059 to 1050 on the negative strand.
                    foreach (Block block in Blocks)
                        intervals.Add(
                            isForwardStrand ? new Interval(Start + block.Start, Start + block.Start + block.Size - 1) : new Interval(Start + block.Start + block.Size - 1, Start + block.Start)
                        );

                    // else only the spans (start-end) are specified, which is a single-exon cases
                }
                else
                    intervals.Add(isForwardStrand ? new Interval(Start, End - 1) : new Interval(End - 1, Start));

                // Name is set after AssignExons, on the Span that coords exposes at that point.
                coords.AssignExons(intervals);
                coords.Span.Name = Name;

                return coords;
            }

            /// <summary>
            /// Returns true when there are no blocks. Otherwise the blocks must start at offset 0
            /// and end exactly at End - Start, each must have a positive size, and each must start
            /// after the previous block's last base; touching blocks are allowed. Example: with
            /// Start 100, End 200 and blocks {0,30} and {30,70}, the first block ends at 29 and the
            /// second starts at 30 and ends at offset 100, which equals End - Start, so the result
            /// is true.
            /// </summary>
            public bool AreBlocksValidExons()
            {
                if (Blocks == null || Blocks.Length == 0)
                    return true;

                if (Blocks[0].Start != 0)
                    return false;

                if (Blocks[Blocks.Length - 1].Start + Blocks[Blocks.Length - 1].Size != End - Start)
                    return false;

                // -1 so that a first block at offset 0 passes the overlap test.
                int lastBlockEnd = -1;
                for (int i = 0; i < Blocks.Length; i++)
                {
                    if (Blocks[i].Size <= 0)
                        return false;

                    if (Blocks[i].Start <= lastBlockEnd)
                        return false;

                    lastBlockEnd = Blocks[i].Start + Blocks[i].Size - 1;
                }

                return true;
            }

            /// <summary>
            /// Start is relative to the record's Start, and Size is in bases.
            /// </summary>
            public struct Block
            {
                public int Start;
                public int Size;
            }
        }
    }
}
