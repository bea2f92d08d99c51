/*
 * Reads tab-separated TeraBLAST hit tables into TeraBlastHsp objects, one per data row.
 * TeraBlastReader wraps a stream or a file opened for reading. Read yields HSPs lazily, taking
 * spans, names and scores from fixed column positions, plus an optional alignment column.
 * TeraBlastHspSet groups HSPs under a cDNA name and a map name; nothing in this file fills it.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using System;
using System.Globalization;

namespace Qualara.Blast
{
    /// <summary>
    /// One alignment row, with coordinates on both sides (CdnaSpan and GdnaSpan) alongside the
    /// alignment strings inherited from Alignment.
    /// </summary>
    public class TeraBlastHsp : Alignment, IExonHsp
    {
        public string QueryText { get; set; }

        public int QueryLength { get; set; }

        public Interval CdnaSpan { get; set; }

        public string TargetLocus { get; set; }

        public string TargetAccession { get; set; }

        public Interval GdnaSpan { get; set; }

        public double Significance { get; set; }

        public double HspScore { get; set; }

        public double HspComplexity { get; set; }

        public double HspIdentityPct { get; set; }

        public int HspConsensusLength { get; set; }

        public override string ToString()
        {
            // The top and bottom alignments are separated by a carriage return only, with no line
            // feed.
            return string.Format("{0}\r{1}", this.TopAlign, this.BottomAlign);
        }
    }

    public class TeraBlastHspSet : IExonHspSet<TeraBlastHsp>
    {
        public string CdnaName { get; set; }

        public int CdnaSeqLength { get; set; }
        
        public string MapName { get; set; }

        public IList<TeraBlastHsp> Hsps { get; set; }
    }

    public class TeraBlastReader : IDisposable
    {
        private readonly System.IO.StreamReader sr;

        public TeraBlastReader(System.IO.Stream stream)
        {
            // The StreamReader takes over the stream, so closing or disposing this reader closes
            // the stream too.
            this.sr = new System.IO.StreamReader(stream);
        }

        public TeraBlastReader(string path)
            : this(new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
        {
        }

        /// <summary>
        /// Lazily yields one HSP per non-empty row after skipping the header row, and needs at
        /// least 43 columns. Decimal number columns are parsed with the invariant culture.
        /// </summary>
        public IEnumerable<TeraBlastHsp> Read()
        {
            // Discards the header row. The stream reader is shared, so enumerating Read a second
            // time continues from the current position and drops one more line as a header.
            this.sr.ReadLine();
            while (!this.sr.EndOfStream)
            {
                var line = this.sr.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    var fields = line.Split('\t');
                    
                    // Column indexes are fixed: score 1, significance 2, length 4, query length
                    // 11, query text 13, target locus 17, accession 18, identity 33, cDNA start
                    // and end 39 and 40, genomic start and end 41 and 42. Integers are parsed with
                    // the current culture.
                    var queryLength = int.Parse(fields[11]);
                    var queryText = fields[13];
                    var cdnaStart = int.Parse(fields[39]);
                    var cdnaEnd = int.Parse(fields[40]);
                    var targetLocus = fields[17];
                    var targetAccession = fields[18];
                    var gdnaStart = int.Parse(fields[41]);
                    var gdnaEnd = int.Parse(fields[42]);
                    var significance = double.Parse(fields[2], CultureInfo.InvariantCulture);
                    var hspscore = double.Parse(fields[1], CultureInfo.InvariantCulture);
                    var length = int.Parse(fields[4]);
                    var identity = double.Parse(fields[33], CultureInfo.InvariantCulture);

                    if (fields.Length > 43)
                    {
                        // Column 43 holds quoted pieces separated by commas, and the quotes are
                        // removed. Pieces 0, 2 and 3 become the top, middle and bottom alignment
                        // lines; piece 1 is not used. Example: "ACG","7","|.|","AGG" gives ACG,
                        // |.| and AGG.
                        var alignmentFields = fields[43]
                            .Split(',')
                            .Select(x => x.Replace("\"", string.Empty))
                            .ToArray();

                        yield return new TeraBlastHsp()
                            {
                                TopAlign = alignmentFields[0],
                                AlignmentLine = alignmentFields[2],
                                BottomAlign = alignmentFields[3],
                                CdnaSpan = new Interval(cdnaStart, cdnaEnd),
                                GdnaSpan = new Interval(gdnaStart, gdnaEnd),
                                QueryText = queryText,
                                QueryLength = queryLength,
                                TargetAccession = targetAccession,
                                TargetLocus = targetLocus,
                                HspScore = hspscore,
                                HspIdentityPct = identity,
                                HspConsensusLength = length,
                                Significance = significance
                            };
                    }
                    else
                    {
                        // Without an alignment column, the alignment strings are left unset.
                        yield return new TeraBlastHsp()
                            {
                                CdnaSpan = new Interval(cdnaStart, cdnaEnd),
                                GdnaSpan = new Interval(gdnaStart, gdnaEnd),
                                QueryText = queryText,
                                QueryLength = queryLength,
                                TargetAccession = targetAccession,
                                TargetLocus = targetLocus,
                                HspScore = hspscore,
                                HspIdentityPct = identity,
                                HspConsensusLength = length,
                                Significance = significance
                            };
                    }
                }
            }
        }

        /// <summary>
        /// Close and Dispose both act on the StreamReader, which also releases the underlying
        /// stream.
        /// </summary>
        public void Close()
        {
            this.sr.Close();
        }

        public void Dispose()
        {
            this.sr.Dispose();
        }
    }
}
