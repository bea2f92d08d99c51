/*
 * Holds the NCBI report parsers for BLASTX, BLASTN and TBLASTN, plus the HSP classes for BLASTX
 * and TBLASTN. The three parsers differ only in BlastType and in the HSP class their factory
 * creates. Both HSP classes parse a three-line header: score and expectation, identities, and an
 * optional frame line passed to ParseHeaderSpecific. They differ in how ToString prints the frame,
 * and in that the TBLASTN class fixes QStep and SStep.
 */
using System;
using System.Diagnostics;
using System.Text;
using Qualara.IO;

namespace Qualara.Blast
{
    public sealed class NcbiBlastX : NcbiBlast
    {
        public NcbiBlastX()
        {
        }

        public const string Header = "BLASTX";

        public override BlastTypes BlastType
        {
            get { return BlastTypes.BLASTX; }
        }

        protected override BlastHsp CreateBlastHsp(BlastHspSet set)
        {
            return new NcbiBlastXHsp(set);
        }
    }

    public sealed class NcbiBlastN : NcbiBlast
    {
        public NcbiBlastN() {}

        public const string Header = "BLASTN";

        public override BlastTypes BlastType
        {
            get { return BlastTypes.BLASTN; }
        }

        /// <summary>
        /// Creates NcbiBlastNHsp; the other two factories in this file follow the same pattern.
        /// </summary>
        protected override BlastHsp CreateBlastHsp(BlastHspSet set)
        {
            return new NcbiBlastNHsp(set);
        }
    }

    public sealed class NcbiTBlastN : NcbiBlast
    {
        public NcbiTBlastN()
        {
        }

        public const string Header = "TBLASTN";

        public override BlastTypes BlastType
        {
            get { return BlastTypes.TBLASTN; }
        }

        protected override BlastHsp CreateBlastHsp(BlastHspSet set)
        {
            return new NcbiTBlastNHsp(set);
        }
    }

    public sealed class NcbiBlastXHsp : BlastXHsp
    {
        public NcbiBlastXHsp(BlastHspSet set)
            : base(set)
        {
        }
        
        /// <summary>
        /// Reads the Score/Expect line on entry, then the Identities line, then one more line. The
        /// reader is left on that third line whether or not it is a frame line.
        /// </summary>
        internal override void ParseHeader(QualaraInFile inf)
        {
            var line = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);

            var scoreLine = line[0].Split(new[] {"=", " ", "(", ")"}, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(scoreLine[0] == "Score");
            Score = double.Parse(scoreLine[3]);

            var evalueLine = line[1].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            // StartsWith, rather than equality, also accepts a label with a suffix such as
            // "Expect(2)".
            Trace.Assert(evalueLine[0].StartsWith("Expect"));
            Evalue = Common.QualaraUtil.ParseEValue(evalueLine[1]);
            inf.ReadLine();
            line = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);
            var identLine = line[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(identLine[0] == "Identities");
            var partialLine = identLine[1].Split(new[] {"/"}, StringSplitOptions.RemoveEmptyEntries);

            ConsensusLength = int.Parse(partialLine[1]);
            partialLine = identLine[2].Split(new[] {"(", ")", "%"}, StringSplitOptions.RemoveEmptyEntries);
            IdentityPct = double.Parse(partialLine[0]);

            inf.ReadLine();
            // Example: " Frame = +2" splits on '=' and ' ' into Frame and +2. Only a line with
            // exactly two tokens like this is passed to ParseHeaderSpecific; any other line is
            // left unparsed.
            line = inf.Line.Split(new[] {'=', ' '}, StringSplitOptions.RemoveEmptyEntries);
            if (line.Length == 2)
            {
                ParseHeaderSpecific(line);
            }
        }

        public override string ToString()
        {
            var strHsp = new StringBuilder();

            strHsp.AppendFormat(" Score = {0} bits, Expect = {1}", Score, Evalue);
            strHsp.AppendLine();
            strHsp.AppendFormat(" Identities = {0}%", IdentityPct);
            strHsp.AppendLine();
            strHsp.AppendFormat(" Frame = +{0}", Frame);
            strHsp.AppendLine();

            // Here QStep and SStep come from BlastXHsp; the TBLASTN class below overrides them.
            strHsp.AppendLine().Append(base.ToString(QStep,SStep, 60));
            return strHsp.ToString();
        }
    }

    public sealed class NcbiTBlastNHsp : BlastXHsp
    {
        public NcbiTBlastNHsp(BlastHspSet set)
            : base(set)
        {
        }
        /// <summary>
        /// TBLASTN aligns a protein query to translated nucleotide sequence, so one query residue
        /// matches three subject positions. ToString passes these steps to the base formatter.
        /// </summary>
        public override int QStep
        {
            get { return 1; }
        }

        public override int SStep
        {
            get { return 3; }
        }
        /// <summary>
        /// Parses the same three-line header as NcbiBlastXHsp.ParseHeader.
        /// </summary>
        internal override void ParseHeader(QualaraInFile inf)
        {
            var line = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);

            var scoreLine = line[0].Split(new[] { "=", " ", "(", ")" }, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(scoreLine[0] == "Score");
            Score = double.Parse(scoreLine[3]);

            var evalueLine = line[1].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(evalueLine[0].StartsWith("Expect"));
            Evalue = Common.QualaraUtil.ParseEValue(evalueLine[1]);
            inf.ReadLine();
            line = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);
            var identLine = line[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            Trace.Assert(identLine[0] == "Identities");
            var partialLine = identLine[1].Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

            ConsensusLength = int.Parse(partialLine[1]);
            partialLine = identLine[2].Split(new[] { "(", ")", "%" }, StringSplitOptions.RemoveEmptyEntries);
            IdentityPct = double.Parse(partialLine[0]);

            inf.ReadLine();
            line = inf.Line.Split(new[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (line.Length == 2)
            {
                ParseHeaderSpecific(line);
            }
        }

        public override string ToString()
        {
            var strHsp = new StringBuilder();

            strHsp.AppendFormat(" Score = {0} bits, Expect = {1}", Score, Evalue);
            strHsp.AppendLine();
            strHsp.AppendFormat(" Identities = {0}%", IdentityPct);
            strHsp.AppendLine();
            // A "+" is added only for positive frames: 2 prints "+2", -1 prints "-1" and 0 prints
            // "0".
            strHsp.AppendFormat(" Frame = {0}{1}", Frame > 0 ? "+" : "", Frame);
            strHsp.AppendLine();

            strHsp.AppendLine().Append(base.ToString(QStep,SStep, 60));
            return strHsp.ToString();
        }
    }
}
