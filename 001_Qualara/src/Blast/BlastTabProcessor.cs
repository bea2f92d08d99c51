/*
 * Groups consecutive rows of BLAST tabular output by query name into one NcbiTBlastN result per
 * call. The processor and its parser share one reader, so GetItem parses the line the processor
 * has just read. Within a query, each run of rows with the same subject becomes one BlastHspSet,
 * whose HSPs are built by CreateHsp.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.IO;
using JetBrains.Annotations;

namespace Qualara.Blast
{
    /// <summary>
    /// Links a hit from the "-F" list (Hit1) with a hit from the "-R" list (Hit2).
    /// BlastTabItem.GetAllPairs fills it.
    /// </summary>
    public class BlastItemPair
    {
        public BlastTabItem Hit1;
        public BlastTabItem Hit2;
    }

    public class BlastTabProcessor
    {
        private ILineReader<string> reader;
        private BlastTabParser parser;

        public BlastTabProcessor(ILineReader<string> reader, IList<BlastTabParser.BlastTabFields> fields, string queryNameRegexString)
        {
            this.reader = reader;
            parser = new BlastTabParser(reader, fields, queryNameRegexString);
        }

        /// <summary>
        /// Copies the query and subject spans, alignment strings, e-value, bit score and identity
        /// of one row into a TBlastNHsp and adds it to the set.
        /// </summary>
        private static void CreateHsp([NotNull] BlastTabItem item, [NotNull] BlastHspSet set)
        {
            var hsp = new TBlastNHsp(set)
                          {
                              TopSpan = new Interval(item.QStart, item.QEnd),
                              BottomSpan = new Interval(item.SStart, item.SEnd),
                              TopAlign = item.QSeq,
                              BottomAlign = item.SSeq,
                              Evalue = item.EValue,
                              Score = item.BitScore,
                              IdentityPct = item.PercentIdentity
                          };
            set.HspList.Add(hsp);
        }
        
        /// <summary>
        /// Reads from the reader's current position and skips lines starting with "#". Returns null
        /// when no data row is left. Only the previous subject is compared, so a subject that comes
        /// back after a different one gets a new set.
        /// </summary>
        public NcbiTBlastN GetOneBlast()
        {
            var ncbires = new NcbiTBlastN();
            BlastHspSet curSet = null;
            string curQName = null;
            string curSname = null;
            while (reader.ReadLine() != null)
            {
                
                if (reader.Line.StartsWith("#")) continue;
                var item = parser.GetItem(false);
                
                if (curQName == null)
                {
                    curQName = item.QueryName;
                    curSname = item.Subj;
                    ncbires.QueryName = curQName;
                    curSet = new BlastHspSet(ncbires) {Name = curSname};
                    CreateHsp(item, curSet);
                }
                else
                {
                    if (item.QueryName == curQName)
                    {
                        if (curSname == null || item.Subj != curSname)
                        {
                            curSname = item.Subj;
                            curSet = new BlastHspSet(ncbires) {Name = curSname};
                        }
                        CreateHsp(item, curSet);
                    }
                    else
                    {
                        // we read item from next query.
                        reader.UnReadLine();
                        // Pushing the line back lets the next call start with the first row of
                        // that query.
                        break;
                    }
                }
                
            }
            return curQName == null ? null : ncbires;
        }
    }
}
