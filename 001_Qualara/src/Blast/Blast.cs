using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;

namespace Qualara.Blast
{
    /// <summary>
    /// One query's pairwise search report: the query's name and length, the database searched,
    /// and for each subject hit (a line beginning "&gt;") its set of HSPs, each a score header
    /// followed by rows of "Query", mid line and "Sbjct". Subclasses name the report's flavour
    /// and make its HSPs.
    /// </summary>
    public abstract class Blast
    {
        public enum BlastTypes
        {
            BLASTN, BlastN = BLASTN, Blastn = BLASTN, blastn = BLASTN,
            BLASTP, BlastP = BLASTP, blastp = BLASTP,
            BLASTX, BlastX = BLASTX, DNAToProtein = BLASTX,
            TBLASTN, TBlastN = TBLASTN, TblastN = TBLASTN, tblastn = TBLASTN,
            TBLASTX, TBlastX = TBLASTX, TblastX = TBLASTX, Tblastx = TBLASTX, tblastx = TBLASTX,
            DCNA_DNA,
            BlastNParallel,
            megablast,
            MagicBlast,
            BlastPep,
            TBlastNPep
        }

        /// <summary>
        /// How the names of the BLAST databases are made: from the organism's genome alone, or
        /// with the accession of the map set in them.
        /// </summary>
        public enum BlastDbNameTypes
        {
            Organism,
            MapSetAccession
        }

        public static readonly char[] ccCOMMA = { ',' };
        public static readonly char[] ccSEPARATOR = { ' ', '=' };
        public static readonly char[] ccSTRAND_SEP = { ' ', '=', '/' };

        private static readonly Regex LETTERS = new Regex(@"^\(([\d,]+) letters\)");
        private static readonly Regex QUERY_ROW = new Regex(@"^Query:?\s+(\d+)\s*(\S+)\s+(\d+)\s*$");
        private static readonly Regex SUBJECT_ROW = new Regex(@"^Sbjct:?\s+(\d+)\s*(\S+)\s+(\d+)\s*$");

        protected string ccQUERY = "Query=";
        protected string ccDATABASE = "Database:";
        protected string ccSUBJSIZE = "Length=";

        protected string _queryName;
        protected string _database;
        protected int _querySize;

        public readonly List<BlastHspSet> HspSetList = new List<BlastHspSet>();

        public string QueryName { get => _queryName; set => _queryName = value; }

        /// <summary>
        /// The arguments the search was posted with ("param", "seq" ...), when it was run through
        /// a form post; null otherwise.
        /// </summary>
        public Dictionary<string, string> PostArguments { get; set; }
        public int QuerySize => _querySize;
        public string Database => _database;

        public abstract BlastTypes BlastType { get; }

        protected abstract BlastHsp CreateBlastHsp(BlastHspSet set);

        /// <summary>
        /// Reads the report from the reader's next line on; false when it holds no query or no
        /// database line.
        /// </summary>
        public abstract bool Parse(QualaraInFile inf);

        /// <summary>Reads the "Query=" line (the next one) and what follows it.</summary>
        protected bool ReadQueryName(QualaraInFile inf)
        {
            if (inf.ReadLine() == null)
                return false;
            return ParseQueryNameAndLength(inf);
        }

        /// <summary>Reads the database name from the "Database:" line (the next one).</summary>
        protected bool ReadDatabaseName(QualaraInFile inf)
        {
            if (inf.ReadLine() == null)
                return false;
            _database = inf.Line.Substring(ccDATABASE.Length).Trim();
            return _database.Length > 0;
        }

        /// <summary>
        /// The query name is the rest of the "Query=" line and its continuation lines. It ends at
        /// a "(N letters)" line, which gives the length, at a line that begins with one of
        /// <paramref name="stopOnLineBeginsWith"/> (left as the current line), or, when none is
        /// given, at a blank line.
        /// </summary>
        protected virtual bool ParseQueryNameAndLength(QualaraInFile inf, string[] stopOnLineBeginsWith = null)
        {
            var name = new StringBuilder(inf.Line.Substring(ccQUERY.Length).Trim());
            while (inf.ReadLine() != null)
            {
                var line = inf.Line.Trim();
                if (stopOnLineBeginsWith != null && stopOnLineBeginsWith.Any(s => line.StartsWith(s)))
                    break;
                var letters = LETTERS.Match(line);
                if (letters.Success)
                {
                    _querySize = QualaraUtil.ParseInt(letters.Groups[1].Value.Replace(",", ""), true);
                    break;
                }
                if (line.Length == 0)
                {
                    if (stopOnLineBeginsWith == null)
                        break;
                    continue;
                }
                name.Append(' ').Append(line);
            }
            _queryName = name.Length > 0 ? name.ToString() : null;
            return _queryName != null;
        }

        /// <summary>
        /// Reads a subject header: the name after the "&gt;" and its continuation lines, up to the
        /// length line.
        /// </summary>
        protected virtual bool ParseHspSubject(QualaraInFile inf, out string subjectName, out string subjectLength)
        {
            var name = new StringBuilder(inf.Line.Substring(1).Trim());
            while (inf.ReadLine() != null)
            {
                var line = inf.Line.Trim();
                if (line.StartsWith(ccSUBJSIZE.Trim()))
                {
                    subjectName = name.ToString();
                    subjectLength = line.Substring(line.IndexOf('=') + 1).Trim();
                    return true;
                }
                if (line.Length > 0)
                    name.Append(' ').Append(line);
            }
            throw new QualaraBlastException("Malformed HSP set header", inf.Line, inf.LineNumber);
        }

        /// <summary>
        /// Reads the subject hits and their HSPs, up to the end of input or the next query, which
        /// is left to be read again.
        /// </summary>
        protected void LoadContent(QualaraInFile inf)
        {
            BlastHspSet set = null;
            while (inf.ReadLine() != null)
            {
                var line = inf.Line;
                if (line.StartsWith(ccQUERY))
                {
                    inf.UnReadLine();
                    break;
                }
                if (line.StartsWith(">"))
                {
                    ParseHspSubject(inf, out var subjectName, out var subjectLength);
                    set = new BlastHspSet(this)
                    {
                        Name = subjectName,
                        SubjLength = QualaraUtil.ParseInt(subjectLength.Replace(",", ""), true)
                    };
                }
                else if (set != null && line.TrimStart().StartsWith("Score"))
                {
                    var hsp = CreateBlastHsp(set);
                    hsp.ParseHeader(inf);
                    ReadAlignmentRows(inf, hsp);
                    // the HSP's place in the report, across its subjects (best first)
                    hsp.OrderNo = HspSetList.Sum(s => s.HspList.Count);
                    set.HspList.Add(hsp);
                }
            }
        }

        /// <summary>
        /// Reads the rows of one HSP: each a "Query" line, the mid line under it and a "Sbjct"
        /// line, blank lines between. The spans run from the first row's start to the last row's
        /// end.
        /// </summary>
        private static void ReadAlignmentRows(QualaraInFile inf, BlastHsp hsp)
        {
            StringBuilder top = new StringBuilder(), mid = new StringBuilder(), bottom = new StringBuilder();
            int topStart = 0, topEnd = 0, bottomStart = 0, bottomEnd = 0;
            while (inf.ReadLine() != null)
            {
                var queryRow = QUERY_ROW.Match(inf.Line);
                if (!queryRow.Success)
                {
                    if (inf.Line.Trim().Length == 0)
                        continue;
                    inf.UnReadLine();
                    break;
                }
                var seq = queryRow.Groups[2];
                if (top.Length == 0)
                    topStart = QualaraUtil.ParseInt(queryRow.Groups[1].Value, true);
                topEnd = QualaraUtil.ParseInt(queryRow.Groups[3].Value, true);
                top.Append(seq.Value);

                var midLine = inf.ReadLine() ?? "";
                mid.Append(midLine.PadRight(seq.Index + seq.Length).Substring(seq.Index, seq.Length));

                var subjectRow = inf.ReadLine() == null ? Match.Empty : SUBJECT_ROW.Match(inf.Line);
                if (!subjectRow.Success)
                    throw new QualaraBlastException("Expected a Sbjct line", inf.Line, inf.LineNumber);
                if (bottom.Length == 0)
                    bottomStart = QualaraUtil.ParseInt(subjectRow.Groups[1].Value, true);
                bottomEnd = QualaraUtil.ParseInt(subjectRow.Groups[3].Value, true);
                bottom.Append(subjectRow.Groups[2].Value);
            }
            if (top.Length == 0)
                throw new QualaraBlastException("HSP without alignment", inf.Line, inf.LineNumber);
            hsp.TopAlign = top.ToString();
            hsp.AlignmentLine = mid.ToString();
            hsp.BottomAlign = bottom.ToString();
            hsp.TopSpan = new Interval(topStart - 1, topEnd - 1);
            hsp.BottomSpan = new Interval(bottomStart - 1, bottomEnd - 1);
        }
    }
}
