/*
 * Represents an open reading frame as an Interval whose Start and End are the ORF bounds. It also
 * holds the ORF and sequence lengths, completeness flags for both ends and three potential scores.
 * ParseOrf turns one line of orfer output into an Orf. A line marked No_Orf gives a record with
 * only a name. Any other line gives a fully parsed record whose coordinates are shifted down by
 * one. IsFullCds, Utr5 and Utr3 derive the flanks around the ORF from these fields.
 */
using System;
using System.Text.RegularExpressions;

using Qualara.Common;
using Qualara.Exceptions;

namespace EvvoLia
{
    public class Orf : Interval
    {
        private int? annotId;
        public int? AnnotId
        {
            get { return this.annotId; }
            set { this.annotId = value; }
        }

        /// <summary>
        /// OrfStart and OrfEnd are aliases for the inherited Start and End, not separate state.
        /// </summary>
        public int OrfStart
        {
            get { return Start; }
            set { Start = value; }
        }
        public int OrfEnd
        {
            get { return End; }
            set { End = value; }
        }

        private int orfLength;
        public int OrfLength
        {
            get { return this.orfLength; }
            set { this.orfLength = value; }
        }
        
        private int seqLength;
        public int SeqLength
        {
            get { return this.seqLength; }
            set { this.seqLength = value; }

        }
        private bool cds5full;
        public bool Cds5full
        {
            get { return this.cds5full; }
            set { this.cds5full = value; }
        }
        private bool cds3full;
        public bool Cds3full
        {
            get { return this.cds3full; }
            set { this.cds3full = value; }
        }

        private double utrPot;
        public double UtrPot
        {
            get { return this.utrPot; }
            set { this.utrPot = value; }
        }
        private double codPot;
        public double CodPot
        {
            get { return this.codPot; }
            set { this.codPot = value; }
        }
        private double utrPotAtg;
        public double UtrPotAtg
        {
            get { return this.utrPotAtg; }
            set { this.utrPotAtg = value; }
        }
        
        public bool IsFullCds
        {
            get
            {
                // True only when both end flags are set and there is sequence on both sides of the
                // ORF. Example: SeqLength 1000, Start 50 and OrfLength 900 give 950 < 1000, so the
                // result is true.
                return this.cds5full && this.cds3full && Start > 0 && Start + this.orfLength < this.seqLength;
            }
        }

        public int Utr5 => Start;

        /// <summary>
        /// Example: SeqLength 1000 and End 949 give 51.
        /// </summary>
        public int Utr3 => this.seqLength - End;

        //constructor
        public Orf()
        {
            Init();            
        }

        public Orf(int orfStart, int orfEnd): base(orfStart, orfEnd)
        {
            Init();
        }

        void Init()
        {
            // Sets the defaults: -1 for the unset length and scores, null for annotId, and false
            // for both end flags.
            this.annotId = null;
            this.seqLength = -1;
            this.cds5full = false;
            this.cds3full = false;
            this.utrPot = -1d;
            this.codPot = -1d;
            this.utrPotAtg = -1d;
        }

        public static Orf ParseOrf(string orferOutput)
        {
            // A No_Orf line yields an Orf whose Name is the first whitespace-separated token, with
            // its coordinates left as the constructor set them.
            if (orferOutput.IndexOf("No_Orf") >= 0)
            {
                var orf = new Orf();
                var arOrfer = orferOutput.Split();
                if (arOrfer.Length >= 1)
                {
                    orf.Name = arOrfer[0];
                    return orf;
                }
                else
                {
                    throw new QualaraException("Orfer output is in wrong format:" + orferOutput);
                }
            }
            else
            {
                // Expects "id start : end (len) [orfLen] utr5 utr3".
                Regex regex = new Regex(@"(?<id>\w+)+\s(?<start>[-\d]+)\s:\s(?<end>[-\d]+)\s\((?<len>\d+)\)\s\[(?<orfLen>\d+)\]\s(?<utr5>\w+)\s(?<utr3>\w+)");
                Match match = regex.Match(orferOutput);

                // Match searches anywhere in the line, so surrounding text is tolerated, but a
                // line without the pattern throws.
                if (match.Success == false)
                {
                    throw new QualaraException("cannot parse orfer line:" + orferOutput);
                }
                // The initializer runs after Init, so AnnotId and the potentials keep their
                // defaults. Example: 'seq1 11 : 310 (500) [300] Yes5 No3' gives OrfStart 10,
                // OrfEnd 309, SeqLength 500, OrfLength 300, Cds5full true and Cds3full false.
                return new Orf
                               {
                                   Name = match.Groups["id"].Value,
                                   OrfStart = int.Parse(match.Groups["start"].Value) - 1,
                                   OrfEnd = int.Parse(match.Groups["end"].Value) - 1,
                                   SeqLength = int.Parse(match.Groups["len"].Value),
                                   OrfLength = int.Parse(match.Groups["orfLen"].Value),
                                   Cds5full = match.Groups["utr5"].Value == "Yes5",
                                   Cds3full = match.Groups["utr3"].Value == "Yes3",
                               };                
            }
                
        }
    }
}
