/*
 * Parses NCBI BLASTP reports. NcbiBlastP declares the program type and creates NcbiBlastPHsp
 * objects. NcbiBlastPHsp.ParseHeader reads the score and identity lines of each HSP, and its
 * ToString prints them back before the alignment.
 */
using System;
using System.Diagnostics;
using System.Text;
using Qualara.IO;

namespace Qualara.Blast
{
    public sealed class NcbiBlastP : NcbiBlast
    {
        public NcbiBlastP()
        {
        }

        public const string Header = "BLASTP";

        public override BlastTypes BlastType
        {
            get { return BlastTypes.BLASTP; }
        }

        protected override BlastHsp CreateBlastHsp(BlastHspSet set)
        {
            return new NcbiBlastPHsp(set);
        }
    }

    public sealed class NcbiBlastPHsp : BlastPHsp
    {
        public NcbiBlastPHsp(BlastHspSet set)
            : base(set)
        {
        }

         
        /// <summary>
        /// Consumes two lines: the Score/Expect line the reader holds on entry and the Identities
        /// line after it, leaving the reader on the Identities line.
        /// </summary>
        internal override void ParseHeader(QualaraInFile inf)
        {
            var line = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);

            // Example: " Score = 50.1 bits (120)" splits into Score, 50.1, bits and 120, so Score
            // takes the value in parentheses, 120, not the bit score.
            var scoreLine = line[0].Split(new[] {"=", " ", "(", ")"}, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(scoreLine[0] == "Score");
            Score = double.Parse(scoreLine[3]);

            var evalueLine = line[1].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(evalueLine[0] == "Expect");
            Evalue = Common.QualaraUtil.ParseEValue(evalueLine[1]);
            inf.ReadLine();
            line = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);
            var identLine = line[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(identLine[0] == "Identities");
            // The part before the "/" is dropped; from "45/60" only 60 becomes ConsensusLength.
            var partialLine = identLine[1].Split(new[] {"/"}, StringSplitOptions.RemoveEmptyEntries);

            ConsensusLength = int.Parse(partialLine[1]);
            // Parentheses and the percent sign are stripped, so a piece such as "(75%)" gives 75.
            partialLine = identLine[2].Split(new[] {"(", ")", "%"}, StringSplitOptions.RemoveEmptyEntries);
            IdentityPct = double.Parse(partialLine[0]);
        }

        // overridden
        public override string ToString()
        {
            var strHsp = new StringBuilder();

            strHsp.AppendFormat(" Score = {0} bits, Expect = {1}", Score, Evalue);
            strHsp.AppendLine();
            strHsp.AppendFormat(" Identities = {0}%", IdentityPct);
            strHsp.AppendLine();

            strHsp.AppendLine().Append(ToString(1,1, 60));
            return strHsp.ToString();
        }   
    }
}
