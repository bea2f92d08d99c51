/*
 * Turns one line of tab-separated BLAST output into a BlastTabItem. The caller supplies a column
 * layout, a list of BlastTabFields in which position i says what column i holds. The caller also
 * supplies a reader, whose current line GetItem parses without advancing it. Two ready-made
 * layouts cover the common twelve columns, with or without two trailing alignment columns.
 * Optionally, a regular expression cuts the query name down, and identity can be recomputed from
 * the alignment strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using EvvoLia.Sequence;
using Qualara.Exceptions;
using Qualara.IO;

namespace Qualara.Blast
{
    public class BlastTabParser
    {
        /// <summary>
        /// Column layout: index i gives the meaning of tab-separated column i. Columns beyond the
        /// layout's length are ignored.
        /// </summary>
        private readonly IList<BlastTabFields> fields;
        private readonly ILineReader<string> reader;
        /// <summary>
        /// A pattern whose first capture group, when present and matched, replaces the raw query
        /// name; null or empty keeps the raw value.
        /// </summary>
        private readonly string queryNameRegexString;

        /// <summary>
        /// The values say what a column holds, not where it sits. Position comes from the layout
        /// list, so these numbers are not column indexes.
        /// </summary>
        public enum BlastTabFields
        {
            QueryName = 0,
            SubjectName = 1,
            PercentIdentity = 2,
            QueryStart = 3,
            QueryEnd = 4,
            SubjectStart = 5,
            SubjectEnd = 6,
            EValue = 7,
            BitScore = 8,
            QueryAlign = 9,
            SubjectAlign = 10,
            AlignmentLength = 11,
            Ignore = 12
        }

        /// <summary>
        /// Twelve columns in the usual BLAST tabular order. The columns at indexes 4 and 5 are
        /// marked Ignore, so their values are never parsed.
        /// </summary>
        public static readonly IList<BlastTabFields> STANDARD_FIELDS = new List<BlastTabFields>
                                                                           {
                                                                               BlastTabFields.QueryName,
                                                                               BlastTabFields.SubjectName,
                                                                               BlastTabFields.PercentIdentity,
                                                                               BlastTabFields.AlignmentLength,
                                                                               BlastTabFields.Ignore,
                                                                               BlastTabFields.Ignore,
                                                                               BlastTabFields.QueryStart,
                                                                               BlastTabFields.QueryEnd,
                                                                               BlastTabFields.SubjectStart,
                                                                               BlastTabFields.SubjectEnd,
                                                                               BlastTabFields.EValue,
                                                                               BlastTabFields.BitScore
                                                                           };

        /// <summary>
        /// The same twelve columns followed by the aligned query and subject strings, which GetItem
        /// needs when asked to recalculate identity.
        /// </summary>
        public static readonly IList<BlastTabFields> STANDARD_FIELDS_WITH_SEQ = new List<BlastTabFields>
                                                                           {
                                                                               BlastTabFields.QueryName,
                                                                               BlastTabFields.SubjectName,
                                                                               BlastTabFields.PercentIdentity,
                                                                               BlastTabFields.AlignmentLength,
                                                                               BlastTabFields.Ignore,
                                                                               BlastTabFields.Ignore,
                                                                               BlastTabFields.QueryStart,
                                                                               BlastTabFields.QueryEnd,
                                                                               BlastTabFields.SubjectStart,
                                                                               BlastTabFields.SubjectEnd,
                                                                               BlastTabFields.EValue,
                                                                               BlastTabFields.BitScore,
                                                                               BlastTabFields.QueryAlign,
                                                                               BlastTabFields.SubjectAlign
                                                                           };

        public BlastTabParser(ILineReader<string> reader, IList<BlastTabFields> fields, string queryNameRegexString)
        {
            this.fields = fields;
            this.reader = reader;
            this.queryNameRegexString = queryNameRegexString;
        }

        /// <summary>
        /// Parses reader.Line, the line the reader currently holds, and returns null when it is
        /// null. Columns are consumed in layout order, so a layout longer than the line throws
        /// QualaraProgrammerException naming the first missing index. Any number that cannot be
        /// parsed throws QualaraBlastException. A null layout yields an item with no fields set.
        /// </summary>
        public BlastTabItem GetItem(bool recalculateIdentity)
        {
            var line = reader.Line;
            var hit = new BlastTabItem();
            if (line != null)
            {
                var splitLine = line.Split('\t');

                var i = 0;
                if (fields != null)
                {
                    foreach (var field in fields)
                    {
                        if (i >= splitLine.Length)
                            throw new QualaraProgrammerException(string.Format("Number of fields in the BLAST file ({0}) is smaller than the requested column ({1})", splitLine.Length, i));

                        var s = splitLine[i];
                        switch (field)
                        {
                            case BlastTabFields.Ignore:
                                break;
                            case BlastTabFields.QueryName:
                                if (string.IsNullOrEmpty(queryNameRegexString))
                                    hit.QueryName = s;
                                else
                                {
                                    // Example: with the pattern "^(\w+)\|" the name "abc|x"
                                    // becomes "abc". A pattern with no group, or one that does not
                                    // match, keeps "abc|x".
                                    var regex = Regex.Match(s, queryNameRegexString);
                                    if (regex.Success && regex.Groups.Count > 1)
                                    {
                                        hit.QueryName = regex.Groups[1].Value;
                                    }
                                    else
                                    {
                                        hit.QueryName = s;
                                    }
                                }
                                break;
                            case BlastTabFields.SubjectName:
                                hit.Subj = s;
                                break;
                            case BlastTabFields.PercentIdentity:
                                // Decimal columns use the invariant culture with NumberStyles.Any,
                                // so "98.5" and "1e-50" parse the same on every machine. The
                                // integer columns below use int.TryParse's defaults.
                                if (!float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out hit.PercentIdentity))
                                    throw new QualaraBlastException("Cannot parse value of percent_identity");
                                break;
                            case BlastTabFields.QueryStart:
                                if (!int.TryParse(s, out hit.QStart))
                                    throw new QualaraBlastException("Cannot parse value of query_start");
                                break;
                            case BlastTabFields.QueryEnd:
                                if (!int.TryParse(s, out hit.QEnd))
                                    throw new QualaraBlastException("Cannot parse value of query_end");
                                break;
                            case BlastTabFields.SubjectStart:
                                if (!int.TryParse(s, out hit.SStart))
                                    throw new QualaraBlastException("Cannot parse value of subj_start");
                                break;
                            case BlastTabFields.AlignmentLength:
                                if (!int.TryParse(s, out hit.AlignLength))
                                    throw new QualaraBlastException("Cannot parse value of alignment_length");
                                break;
                            case BlastTabFields.SubjectEnd:
                                if (!int.TryParse(s, out hit.SEnd))
                                    throw new QualaraBlastException("Cannot parse value of subj_end");
                                break;
                            case BlastTabFields.EValue:
                                if (!double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out hit.EValue))
                                    throw new QualaraBlastException("Cannot parse value of evalue");
                                break;
                            case BlastTabFields.BitScore:
                                if (!float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out hit.BitScore))
                                    throw new QualaraBlastException("Cannot parse value of bit_score");
                                break;
                            case BlastTabFields.QueryAlign:
                                // Whitespace around the alignment strings is trimmed before they
                                // are compared below.
                                hit.QSeq = s?.Trim();
                                break;
                            case BlastTabFields.SubjectAlign:
                                hit.SSeq = s?.Trim();
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        i++;
                    }
                }
                // Recalculation needs both alignment columns in the layout; otherwise
                // QualaraException is thrown.
                if (recalculateIdentity)
                {
                    if (string.IsNullOrEmpty(hit.QSeq) || string.IsNullOrEmpty(hit.SSeq))
                        throw new QualaraException("recalculating idenity: Alignment sequences are not provided");
                    var ident = 0;
                    // Walks the length of SSeq and reads QSeq at the same index. A position counts
                    // as identical when the letters match ignoring case, or when Dna.WildMatch
                    // accepts them. Each wildcard match also adds one to BitScore.
                    for (var j = 0; j < hit.SSeq.Length; j++)
                    {
                        if (char.ToLower(hit.QSeq[j]) == char.ToLower(hit.SSeq[j]))
                        {
                            ident++;
                            continue;
                        }
                        if (Dna.WildMatch(hit.QSeq[j], hit.SSeq[j]))
                        {
                            ident++;
                            hit.BitScore++;
                        }
                    }
                    // Example: QSeq "ACGN" against SSeq "acgt" has three case-insensitive matches.
                    // If Dna.WildMatch accepts N with t, ident is 4 and identity is 100f*4/4 =
                    // 100; otherwise it is 75. The result replaces any parsed PercentIdentity.
                    hit.PercentIdentity = 100f*ident/hit.SSeq.Length;
                }
                return hit;
            }
            return null;
        }
    }
}
