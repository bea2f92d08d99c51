/*
 * Shared parsing for NCBI text BLAST reports, built on the Blast base class. Parse first scans for
 * the "Query= " and "Database: " headers, handing each one back to the base readers through
 * UnReadLine, and only then loads the hits. Subclasses choose the program type and the HSP class.
 */
using System.Text;
using Qualara.Exceptions;
using Qualara.IO;

namespace Qualara.Blast
{
    public abstract class NcbiBlast : Blast
    {
        protected NcbiBlast()
        {
            // Line prefixes the base class looks for; every subclass inherits these NCBI values.
            ccQUERY = "Query= ";
            ccDATABASE = "Database: ";
            ccSUBJSIZE = "Length=";
        }

        public override bool Parse(QualaraInFile inf)
        {
            bool foundQuery;
            bool foundDatabase = false;
            // A query or database that is already set counts as found, so a later call does not
            // need to read it again.
            foundQuery = (_queryName != null);
            foundDatabase = (_database != null);

            while (inf.ReadLine() != null)
            {
                if (inf.Line.StartsWith(ccQUERY))
                {
                    inf.UnReadLine();
                    foundQuery = ReadQueryName(inf);
                }
                else if (inf.Line.StartsWith(ccDATABASE))
                {
                    inf.UnReadLine();
                    foundDatabase = ReadDatabaseName(inf);
                }
                if (foundQuery & foundDatabase)
                    break;
            }
            // If the input ends before both headers are seen, Parse returns false without loading
            // any content.
            if (!foundQuery || !foundDatabase)
                return false;
            LoadContent(inf);
            return true;
        }

        /// <summary>
        /// The base parse is told to stop at "Length=". If it sets no positive size, the current
        /// and following lines are searched for "Length=" and the rest of that line is parsed; for
        /// example, "Length=350" gives 350. Returns false when no query name was found, the number
        /// does not parse, or the input ends first.
        /// </summary>
        protected override bool ParseQueryNameAndLength(QualaraInFile inf, string[] stopOnLineBeginsWith = null)
        {
            base.ParseQueryNameAndLength(inf, new[] {"Length="});
            if (_queryName == null)
                return false;

            if (_querySize > 0)
                return true;

            do
            {
                if (inf.Line != null && inf.Line.StartsWith("Length="))
                {
                    return int.TryParse(inf.Line.Substring("Length=".Length), out _querySize);
                }
            } while (inf.ReadLine() != null);

            return false;
        }

        /// <summary>
        /// The subject name (trimmed) may wrap over several lines until the "Length=" line. Continuation
        /// lines have all their spaces removed and are joined with a single space. Reaching end of
        /// input or another "&gt;" first throws.
        /// </summary>
        protected override bool ParseHspSubject(QualaraInFile inf, out string subjectName, out string subjectLength)
        {
            // Example: ">sp|X first part", then "  more text", then "Length=120" give the name
            // "sp|X first part moretext" and the length "120".
            var name = new StringBuilder(inf.Line.Substring(1).Trim());
            string line;

            while (true)
            {
                inf.ReadLine();
                if (inf.Line == null || inf.Line.StartsWith(">"))
                    throw new QualaraBlastException("Malformed HSP set header", inf.Line, inf.LineNumber);

                line = inf.Line.Replace(" ", "");

                if (line.StartsWith(ccSUBJSIZE))
                    break;

                name.Append(' ');
                name.Append(line);
            }
            subjectName = name.ToString();
            subjectLength = line.Substring(ccSUBJSIZE.Length);
            return true;
        }
    }
}
