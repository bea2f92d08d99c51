using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.IO;
using EvvoLia;
using EvvoLia.Sequence;
using System.Text.RegularExpressions;

namespace Qualara.Blast {
  /// <summary>
  /// This hsp will never have a frame
  /// </summary>
  public sealed class NcbiBlastNHsp : BlastNHsp {
    public NcbiBlastNHsp(BlastHspSet set) : base(set) { }

    /// <summary>
    /// Parses the two header lines of an NCBI-style hit: score and expectation first, then
    /// identities, followed by an optional strand line. Unlike the base parser, no P value is read
    /// here, so Pvalue stays NaN.
    /// </summary>
    internal override void ParseHeader(QualaraInFile inf) {
      string[] vals = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);
      
      string[] parts = vals[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      Trace.Assert(parts[0] == "Score");
      Score = QualaraUtil.ParseDouble(parts[1], true);
      
      parts = vals[1].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      Trace.Assert(parts[0] == "Expect");
      Evalue = QualaraUtil.ParseEValue(parts[1]);

      // Identity sits on the line after the score line, so the reader must advance before
      // splitting again.
      inf.ReadLine();
      parts = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries)[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      Trace.Assert(parts[0] == "Identities");
      
      // The identities field reads like "54/60"; only the number after the slash is kept as the
      // consensus length.
      string[] consensusParts = parts[1].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
      ConsensusLength = QualaraUtil.ParseInt(consensusParts[1], true);

      // identity % always has two digits (eg 90%, not 9%)
      consensusParts = parts[2].Split(new string[] { "(", ")", "%" }, StringSplitOptions.RemoveEmptyEntries);
      IdentityPct = QualaraUtil.ParseDouble(consensusParts[0], true);
      
      // The strand sits on its own line here; an empty line means no strand was given and the
      // spans keep their orientation.
      inf.ReadLine();

      // a line for frame is not present in blast output
      if( inf.Line.Length > 0) {
        parts = inf.Line.Split(Blast.ccSTRAND_SEP, StringSplitOptions.RemoveEmptyEntries);
        ParseHeaderSpecific(parts);
      }
    }

    /// <summary>
    /// Output header uses bits and two strand words; the alignment body always steps 1 by 1 in rows
    /// of 60.
    /// </summary>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat(" Score = {0} bits, Expect = {1}", Score, Evalue);
      sb.AppendLine();
      sb.AppendFormat(" Identity = {0}%", IdentityPct);
      sb.AppendLine();
      if (TopSpan.Ori == ORI.DIR) sb.AppendFormat(" Strand = {0}", "Plus"); else sb.AppendFormat(" Strand = {0}", "Minus");
      if (BottomSpan.Ori == ORI.DIR) sb.AppendFormat(" / {0}", "Plus"); else sb.AppendFormat(" / {0}", "Minus");
      sb.AppendLine(); sb.AppendLine();
      sb.Append(ToString(1, 1, 60));

      return sb.ToString();
    }
  }

  /// <summary>
  /// An HSP pair.  Every HSP has a query and subject interval, containing a start and end.
  /// The alignment consists of a query alignment line, subject alignment line and optionally an alignment mid line.
  /// </summary>
  public abstract class BlastHsp : Alignment, IExonHsp {

    /// <summary>
    /// Pvalue and Pparam start as NaN so ToString and the base parser can tell whether a P or Sum P
    /// value was read.
    /// </summary>
    public double Score, Evalue;
    public readonly BlastHspSet HspSet;
    public int ConsensusLength;
    private double? complexity;      
    public double Pvalue = Double.NaN, Pparam = Double.NaN;
    /// <summary>
    /// Sentinel for hits with no reading frame; it is stored as null in the database.
    /// </summary>
    public const int UNKNOWN_FRAME = -999999;  // for BLASTN and BLASTP, this is unknown
    /// <summary>
    /// and x-match of -17 means minus 2 (plus 1 for query, minus 3 for subject)
    /// </summary>
    public abstract int QStep { get; }
    public abstract int SStep { get; }
    /// <summary>
    /// Splits a field such as "P(2)" into its parts so the count inside the parentheses can be
    /// read.
    /// </summary>
    protected static readonly char[] digitSep = new char[] { '(', ')', ' ', '=' };
    
    protected internal BlastHsp(BlastHspSet set) {
      HspSet = set;
    }

    protected abstract void ParseHeaderSpecific(string[] vals);

    public Interval Query {
      get { return TopSpan; }
    }

    public Interval Subj {
      get { return BottomSpan; }
    }

    public string QAlign {
      get { return TopAlign; }
    }

    public string SAlign {
      get { return BottomAlign; }
    }
    
    public string Alignment {
      get { return AlignmentLine; }
    }

    public int OrderNo { get; set; }

    public Interval CdnaSpan { get { return TopSpan; } }
    public Interval GdnaSpan { get { return BottomSpan; } }

    public ORI QStrand { get { return Query.Ori; } }
    // utility functions
    public int QStrandInt { get { return Query.IsDir ? 1 : -1; } }
    public int SStrandInt { get { return Subj.IsDir ? 1 : -1; } }

    public ORI SStrand { get { return Subj.Ori; } }

    public virtual int Frame { get { return UNKNOWN_FRAME; } }

    public double HspScore { get { return this.Score; } }
    public double HspComplexity { get { return this.Complexity; } }
    public double HspIdentityPct {  get { return IdentityPct;} }
    public int HspConsensusLength { get { return ConsensusLength; } }

    /// <summary>
    /// Computed once from the query alignment with gap characters removed, then cached; later edits
    /// to QAlign are not reflected.
    /// </summary>
    public double Complexity {
      get {
        if (complexity == null) {
          string qp;
          if (QAlign.IndexOf('-') >= 0) {
            StringBuilder qpsb = new StringBuilder();
            foreach (char c in QAlign) { if (c != '-') qpsb.Append(c); }
            qp = qpsb.ToString();
          } else qp = QAlign;
          complexity = Seq.Complexity(qp);
        }

        return complexity.Value;
      }
    }

    /// <summary>
    /// Returns the subject interval as seen from a plus-strand query: unchanged for plus/plus,
    /// inverted for minus/plus. Any other pairing gives null, so callers must check.
    /// </summary>
    public Interval DirOppSubj() {
      if (QStrand == ORI.DIR && SStrand == ORI.DIR) {
        return Subj;
      } else if (QStrand == ORI.OPP && SStrand == ORI.DIR) {
        return Subj.Inverted();
      } else {
        // opp/opp must be incorrectly assigned, so dir/opp == opp/dir
        return null;
      }
    }

    /// <summary>
    /// To override the identity percent (poorly calculated by Blast), we count
    /// not only identical matches, but also those allowed by IUB ambiguity codes.
    /// This no longer supports translated dna, nor smaller letter
    /// alphabets (like Exon 1,2,3)
    /// </summary>
    public double WildIdentity() {
      // Exact comparison with 100.0 works only because the value is parsed straight from the
      // report text.
      if (IdentityPct == 100.0) {
        // for speed, if identity is 100%, then so is wild identity
        return 1.0;
      }

      // Counts a column when it holds a pipe or when both letters match under ambiguity codes; gap
      // columns count as mismatches but still add to the length. For example, 57 pipe columns plus
      // 2 ambiguity matches over 60 columns gives 59/60, about 0.983.
      int identical = 0;
      for (int i = 0; i < Alignment.Length; i++) {
        if (Alignment[i] == '|') {
          identical++;
        } else {
          // do not count gaps as matching
          if (QAlign[i] != '-' && SAlign[i] != '-') {
            if (Dna.WildMatch(QAlign[i], SAlign[i])) identical++;
          }
        }
      }

      // An empty alignment would divide by zero, so the assertion guards the ratio below. Note
      // that it runs after the loop.
      Trace.Assert(Alignment.Length > 0);
      return ((double)identical / Alignment.Length);
    }

    /// <summary>
    /// Expects a score line of comma-separated "Score = x", "Expect = y" and either "P = z" or "Sum
    /// P(n) = z". If no P value is found, the assertion fails.
    /// </summary>
    internal virtual void ParseHeader(QualaraInFile inf) {
      string[] vals = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);
      string[] parts = vals[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      Trace.Assert(parts[0] == "Score");
      Score = QualaraUtil.ParseDouble(parts[1], true);

      parts = vals[1].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      Trace.Assert(parts[0] == "Expect");
      Evalue = QualaraUtil.ParseEValue(parts[1]);

      parts = vals[2].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      if (parts[0] == "P") Pvalue = QualaraUtil.ParseDouble(parts[1], true);
      else if (parts[0] == "Sum") {
        // For "Sum P(n)", the n inside the parentheses becomes Pparam and the value after it
        // becomes Pvalue.
        string[] otherp = parts[1].Split(digitSep, StringSplitOptions.RemoveEmptyEntries);
        Pparam = QualaraUtil.ParseDouble(otherp[1], true);
        Pvalue = QualaraUtil.ParseDouble(parts[2], true);
      }
      Trace.Assert(!Double.IsNaN(Pvalue));

      // The identities line may carry a third comma field, such as strand or frame, which goes to
      // the subclass parser.
      inf.ReadLine();
      vals = inf.Line.Split(Blast.ccCOMMA, StringSplitOptions.RemoveEmptyEntries);
      
      parts = vals[0].Split(Blast.ccSEPARATOR, StringSplitOptions.RemoveEmptyEntries);
      Trace.Assert(parts[0] == "Identities");
      
      string[] consensusParts = parts[1].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
      ConsensusLength = QualaraUtil.ParseInt(consensusParts[1], true);
      
      // identity % always has two digits (eg 90%, not 9%)
      consensusParts = parts[2].Split(new string[] { "(", ")", "%" }, StringSplitOptions.RemoveEmptyEntries);
      IdentityPct = QualaraUtil.ParseDouble(consensusParts[0], true);

      // a line for frame is not present in blast output
      if (vals.Length > 2) {
        parts = vals[2].Split(Blast.ccSTRAND_SEP, StringSplitOptions.RemoveEmptyEntries);
        ParseHeaderSpecific(parts);
      }
    }

    /// <summary>
    /// Builds the middle line of the alignment. For DCNA_DNA a column gets a pipe on an exact
    /// match; for the other types it gets the matching letter, a plus when the matrix scores the
    /// pair above zero, and a blank otherwise.
    /// </summary>
    public static string ConstructAlignmentLine(string top, string bot, Blast.BlastTypes blastType,
      BioConstants.BlastMatrixName matrix = BioConstants.BlastMatrixName.NONE) {
      // Ungapped hits may have no alignment text; an empty result stands for "no mid line".
      if (String.IsNullOrEmpty(top) || String.IsNullOrEmpty(bot)) return ""; // for ungapped HSPs!
      if (top.Length != bot.Length) {
        throw new QualaraBlastException("Query and subject alignment lines have different length - cannot build alignment");
      }
      char[] algn = new char[top.Length];
      // Upper-casing makes the match test and the matrix lookup case-insensitive.
      top = top.ToUpper();
      bot = bot.ToUpper();

      switch (blastType) {
        case Blast.BlastTypes.DCNA_DNA:
          // NCBI just uses a pipe to signify match
          for (int i = 0; i < top.Length; i++) {
            if (top[i] == bot[i]) algn[i] = '|';
            else algn[i] = ' ';
          }
          break;
        case Blast.BlastTypes.BLASTN:
        case Blast.BlastTypes.BLASTP:
        case Blast.BlastTypes.BLASTX:
        case Blast.BlastTypes.TBLASTN:
          // Letters missing from the matrix raise KeyNotFoundException below and are shown as a
          // blank rather than failing the whole line.
          Dictionary<byte, Dictionary<byte, sbyte>> matArr = BlastMatrix.GetMatrix(matrix).Matrix;
          for (int i = 0; i < top.Length; i++) {
            if (top[i] == bot[i]) algn[i] = top[i];
            else {
              try {
                if (top[i] == '-' || bot[i] == '-') algn[i] = ' ';
                else if (matArr[(byte)top[i]][(byte)bot[i]] > 0) algn[i] = '+';
                else algn[i] = ' ';
              }
              catch (KeyNotFoundException) { algn[i] = ' '; }
            }
          }          
          break;
        default:
          throw new ArgumentOutOfRangeException("blastType");
      }

      return new string(algn);
    }

    
  }

  /// <summary>
  /// For DNA-DNA (BlASTN) alignments, both query and subject strands can be Dir or Opp.
  /// An Opp match will appear as a diagonal line going from the upper right to left hand.
  /// Frame is not applicable in this DNA aln 
  /// </summary>
  public class BlastNHsp : BlastHsp {   
    internal BlastNHsp(BlastHspSet set) : base(set) { }

    public override int QStep { get { return 1; } }
    public override int SStep { get { return 1; } }

    protected override void ParseHeaderSpecific(string[] vals) {
      // Expects exactly three parts: "Strand", then the query strand and the subject strand, each
      // Plus or Minus.
      if (vals.Length != 3 || !"Strand".Equals(vals[0])) {
        throw new QualaraBlastException("Unexpected strand parts " + QualaraUtil.JoinString(vals, ", "));
      }
      // decipher strand
      ORI queryStrd = ORI.NO, subjStrd = ORI.NO;
      // The strands are only checked here and never stored, so TopSpan and BottomSpan orientation
      // must come from elsewhere.
      if (vals[1] == "Minus") queryStrd = ORI.OPP;
      else if (vals[1] == "Plus") queryStrd = ORI.DIR;
      if (vals[2] == "Minus") subjStrd = ORI.OPP;
      else if (vals[2] == "Plus") subjStrd = ORI.DIR;
      Trace.Assert(queryStrd != ORI.NO && subjStrd != ORI.NO);

    }

    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat(" Score = {0}, Expect = {1}, Sum P({2}) = {3}", Score, Evalue, Double.IsNaN(Pparam) ? "?" : Pparam.ToString(), Pvalue);
      sb.AppendLine();
      sb.AppendFormat(" Identity = {0}%, Strand = {1} / {2}", IdentityPct, 
        TopSpan.Ori == ORI.DIR ? "Plus" : "Minus", BottomSpan.Ori == ORI.DIR ? "Plus" : "Minus");
      
      sb.AppendLine(); sb.AppendLine();
      sb.Append(ToString(QStep, SStep, 60));

      return sb.ToString();
    }                       
  }

  /// <summary>
  /// For DNA-protein (BlastX) the query and subj strands must be dir.  The diagonal steps will go over 3 columns.
  /// A -17 match will denote minus 2 subject step forward (1+1-3)
  /// Frame will be + or - and numbered from 1-3.
  /// </summary>
  public class BlastXHsp : BlastHsp {
    private int frame;
    
    /// <summary>
    /// One translated query column covers three bases, so the query advances 3 for each subject
    /// step of 1.
    /// </summary>
    public override int QStep { get { return 3; } }
    public override int SStep { get { return 1; } }

    public override int Frame { get { return frame; } }

    internal BlastXHsp(BlastHspSet set) : base(set) { frame = -1; }

    protected override void ParseHeaderSpecific(string[] vals) {
      Trace.Assert(vals[0] == "Frame");
      // in X-blast, the strand is ignored in this spot in favor of frame
      // frame can become problematic!  If strand is plus, can only be frame 1 2 3
      bool success = QualaraUtil.TryParseInt(vals[1], out frame, true);
      if (!success) throw new QualaraBlastException("Cannot read frame");
      // unnecessary to check frame agreements since its taken from query line directly
    }

    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat(" Score = {0}, Expect = {1}, Sum P({2}) = {3}", Score, Evalue, Double.IsNaN(Pparam) ? "?" : Pparam.ToString(), Pvalue);
      sb.AppendLine();
      // Prints the sign separately, so a frame of -2 shows as "-2" and a frame of 3 shows as "+3".
      sb.AppendFormat(" Identity = {0}%, Frame = {1}{2}", IdentityPct, Frame > 0 ? '+' : '-', Math.Abs(Frame));

      sb.AppendLine(); sb.AppendLine();
      sb.Append(ToString(QStep, SStep, 60));

      return sb.ToString();
    }                       

  }

  /// <summary>
  /// For protein-DNA (TblastN) the query strand must be dir.  The diagonal steps will go over 3 columns.
  /// A -17 match will denote minus 2 query step forward (1+1-3)
  /// Frame will be + or - and numbered from 1-3.
  /// </summary>
  public class TBlastNHsp : BlastHsp {
    private int frame;
    
    public override int QStep { get { return 1; } }
    /// <summary>
    /// The subject is translated DNA, so it advances 3 for each query step of 1.
    /// </summary>
    public override int SStep { get { return 3; } }

    public override int Frame { get { return frame; } }

    internal TBlastNHsp(BlastHspSet set) : base(set) { frame = -1; }

    protected override void ParseHeaderSpecific(string[] vals) {
      Trace.Assert(vals[0] == "Frame");
      // in TBlastN, the strand is ignored in this spot in favor of frame
      // frame can become problematic!  If strand is plus, can only be frame 1 2 3
      bool success = QualaraUtil.TryParseInt(vals[1], out frame, true);
      if (!success) throw new QualaraBlastException("Cannot read frame");

      // a frame with minus means that the subject (dna) must be in minus direction
    }

    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat(" Score = {0}, Expect = {1}, Sum P({2}) = {3}", Score, Evalue, Double.IsNaN(Pparam) ? "?" : Pparam.ToString(), Pvalue);
      sb.AppendLine();
      sb.AppendFormat(" Identity = {0}%, Frame = {1}{2}", IdentityPct, Frame > 0 ? '+' : '-', Math.Abs(Frame));

      sb.AppendLine(); sb.AppendLine();
      sb.Append(ToString(QStep, SStep, 60));

      return sb.ToString();
    }                       
  }

  /// <summary>
  /// No frame for protein
  /// </summary>
  public class BlastPHsp : BlastHsp {
    /// <summary>
    /// Frame stays UNKNOWN_FRAME (no frame) because ParseHeaderSpecific sets nothing.
    /// </summary>
    private int frame;
    
    public override int QStep { get { return 1; } }
    public override int SStep { get { return 1; } }

    public override int Frame { get { return frame; } }

    internal BlastPHsp(BlastHspSet set) : base(set) { frame = UNKNOWN_FRAME; }

    protected override void ParseHeaderSpecific(string[] vals) {    }

    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      if (Double.IsNaN(Pparam)) {
        sb.AppendFormat(" Score = {0}, Expect = {1}, P = {2}", Score, Evalue, Pvalue);
      } else {
        sb.AppendFormat(" Score = {0}, Expect = {1}, Sum P({2}) = {3}", Score, Evalue, Pparam.ToString(), Pvalue);
      }
      sb.AppendLine();
      sb.AppendFormat(" Identity = {0}%", IdentityPct);

      sb.AppendLine(); sb.AppendLine();
      sb.Append(ToString(QStep, SStep, 60));

      return sb.ToString();
    }                       
  }

  /// <summary>
  /// Just a collection of matches with the same subject name
  /// </summary>
  public class BlastHspSet {
    public string Name;    
    public int SubjLength;
    public List<BlastHsp> HspList = new List<BlastHsp>();
    public Blast ParentBlast;

    /// <summary>
    /// Constructing a set registers it in the parent's list, so every instance is inserted by
    /// InsertBlastResults.
    /// </summary>
    public BlastHspSet(Blast blast) {
      ParentBlast = blast;
      blast.HspSetList.Add(this);
    }
  }


  public class BlastDao {

    /// <summary>
    /// Allows only dotted plain identifiers, because table and sequence names are spliced into SQL
    /// text rather than bound.
    /// </summary>
    private static readonly Regex SqlIdentifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)*$");

    private static void CheckIdentifier(string name, string paramName) {
      if (!String.IsNullOrEmpty(name) && !SqlIdentifier.IsMatch(name)) {
        throw new ArgumentException("Invalid SQL identifier", paramName);
      }
    }

    public static DmlInsert CreateInsertStatement(string tableName, string sequenceName) {      
      CheckIdentifier(tableName, "tableName");
      CheckIdentifier(sequenceName, "sequenceName");
      DmlInsert ins = new DmlInsert(tableName);
      // The key comes from the sequence's nextval, and the returning clause hands it back to the
      // caller.
      ins.AddGeneratedColumn("match_id", sequenceName + ".nextval");
      ins.AddColumn("query_name", "queryName");
      ins.AddColumn("subj_name", "subjName");
      ins.AddColumn("score", "score");
      ins.AddColumn("e_value", "eValue");
      ins.AddColumn("log10_e_value", "log10eValue");
      ins.AddColumn("p_value", "pValue");
      ins.AddColumn("log10_p_value", "log10pValue");
      ins.AddColumn("pct_identity", "pctIdentity");
      ins.AddColumn("consensus_length", "consensusLength");
      ins.AddColumn("pct_positives", "pctPositives");
      ins.AddColumn("frame", "frame");
      ins.AddColumn("description", "description");
      ins.AddColumn("query_start", "queryStart");
      ins.AddColumn("query_end", "queryEnd");
      ins.AddColumn("query_length", "queryLength");
      ins.AddColumn("subj_start", "subjStart");
      ins.AddColumn("subj_end", "subjEnd");
      ins.AddColumn("subj_length", "subjLength");
      ins.AddColumn("alignment", "alignment<clob,in>");
      ins.AddReturningClause("match_id", ":matchIdRet<int,out>");
      return ins;
    }

    /// <summary>
    /// Clamps the log to ±999999999 so a zero e-value (log of -infinity) stays storable. NaN input
    /// still gives NaN.
    /// </summary>
    public static double ToLog(double d) {
      double log = Math.Log10(d);
      return Math.Min(999999999, Math.Max(-999999999, log));
    }

    public static int InsertHsp(QualaraDb db, DmlInsert ins, BlastHsp hsp, bool insertAlignment) {
      BlastHspSet set = hsp.HspSet;
      Blast blast = set.ParentBlast;
      ins["queryName"] = blast.QueryName;
      ins["subjName"] = set.Name;
      ins["score"] = hsp.Score;
      ins["eValue"] = hsp.Evalue;
      ins["log10eValue"] = ToLog(hsp.Evalue);
      ins["pValue"] = hsp.Pvalue;
      ins["log10pValue"] = ToLog(hsp.Pvalue);
      ins["pctIdentity"] = hsp.IdentityPct;
      ins["consensusLength"] = hsp.ConsensusLength;
      ins["pctPositives"] = null;
      // The unknown-frame sentinel is stored as null instead of -999999.
      ins["frame"] = hsp.Frame == BlastHsp.UNKNOWN_FRAME ? (int?)null : hsp.Frame;
      // The description is capped at 3500 characters to fit the column.
      ins["description"] = set.Name.Substring(0, Math.Min(set.Name.Length, 3500));
      // Intervals are zero-based, while stored coordinates are one-based: a start of 0 is stored
      // as 1.
      ins["queryStart"] = hsp.Query.Start + 1;
      ins["queryEnd"] = hsp.Query.End + 1;
      ins["queryLength"] = blast.QuerySize;
      ins["subjStart"] = hsp.Subj.Start + 1;
      ins["subjEnd"] = hsp.Subj.End + 1;
      ins["subjLength"] = set.SubjLength;
      // This path stores plain alignment text, not compressed bytes.
      ins["alignment"] = insertAlignment ? hsp.ToString() : null;
      return (int)ins.Execute(db);
    }

    /// <summary>
    /// This is the main entry point for inserting BLAST results into the DB.
    /// When inserting with an alignment, the blast output is first compressed; the result is
    /// inserted into a blob field.  Without alignments, the insert statement is straightforward.
    /// 
    /// The table name and sequence name are passed in explicitly, giving callers more discretion in determining which table to 
    /// insert into and which sequence to use in determining the match_id.
    /// 
    /// </summary>
    public static int InsertHsp(QualaraDb db, string tableName, string sequenceName, BlastHsp hsp, bool insertAlignment) {
      CheckIdentifier(tableName, "tableName");
      CheckIdentifier(sequenceName, "sequenceName");
      BlastHspSet set = hsp.HspSet;
      Blast blast = set.ParentBlast;
      if (insertAlignment) {
        // The text alignment is compressed and bound as bytes; the SQL differs from the
        // non-alignment branch only in the alignment column.
        byte[] blob = QualaraUtil.Compress(hsp.ToString());
        return (int)QualaraDbHelper.InsertReturningB(db,
          string.Format(
           @"insert into {0}
             (match_id, 
              query_name, subj_name, score, e_value, log10_e_value, p_value, log10_p_value, pct_identity, consensus_length, frame, description,
              query_start, query_end, query_length, subj_start, subj_end, subj_length, alignment)
           values
             ({1}.nextval, 
              :queryName, :subjName, :score, :eValue, :log10eValue, :pValue, :log10pValue, :pctIdentity, :consensusLength, :frame<int,in>, :description,
              :queryStart, :queryEnd, :queryLength, :subjStart, :subjEnd, :subjLength, :alignment)
           returning match_id into :matchId<int,out>",
            tableName, sequenceName),
          "matchId",
          "queryName", blast.QueryName,
          "subjName", set.Name,
          "score", hsp.Score,
          "eValue", hsp.Evalue,
          "log10eValue", ToLog(hsp.Evalue),
          "pValue", hsp.Pvalue,
          "log10pValue", ToLog(hsp.Pvalue),
          "pctIdentity", hsp.IdentityPct,
          "consensusLength", hsp.ConsensusLength,
          "frame", hsp.Frame == BlastHsp.UNKNOWN_FRAME ? (int?)null : hsp.Frame,
          "description", set.Name.Substring(0, Math.Min(set.Name.Length, 3500)),
          "queryStart", hsp.Query.Start + 1,
          "queryEnd", hsp.Query.End + 1,
          "queryLength", blast.QuerySize,
          "subjStart", hsp.Subj.Start + 1,
          "subjEnd", hsp.Subj.End + 1,
          "subjLength", set.SubjLength,
          "alignment", blob
          );
      } else {
        return (int)QualaraDbHelper.InsertReturningB(db,
          string.Format(
           @"insert into {0}
             (match_id, 
              query_name, subj_name, score, e_value, log10_e_value, p_value, log10_p_value, pct_identity, consensus_length, frame, description,
              query_start, query_end, query_length, subj_start, subj_end, subj_length)
           values
             ({1}.nextval, 
              :queryName, :subjName, :score, :eValue, :log10eValue, :pValue, :log10pValue, :pctIdentity, :consensusLength, :frame<int,in>, :description,
              :queryStart, :queryEnd, :queryLength, :subjStart, :subjEnd, :subjLength)
           returning match_id into :matchId<int,out>", tableName, sequenceName),
          "matchId",
          "queryName", blast.QueryName,
          "subjName", set.Name,
          "score", hsp.Score,
          "eValue", hsp.Evalue,
          "log10eValue", ToLog(hsp.Evalue),
          "pValue", hsp.Pvalue,
          "log10pValue", ToLog(hsp.Pvalue),
          "pctIdentity", hsp.IdentityPct,
          "consensusLength", hsp.ConsensusLength,
          "frame", hsp.Frame == BlastHsp.UNKNOWN_FRAME ? (int?)null : hsp.Frame,
          "description", set.Name.Substring(0, Math.Min(set.Name.Length, 3500)),
          "queryStart", hsp.Query.Start + 1,
          "queryEnd", hsp.Query.End + 1,
          "queryLength", blast.QuerySize,
          "subjStart", hsp.Subj.Start + 1,
          "subjEnd", hsp.Subj.End + 1,
          "subjLength", set.SubjLength);
      }
    }

    /// <summary>
    /// This method will insert all HSPs of a BLAST record.
    /// sequenceName is the Oracle sequence that was previously created to match the id column (match_id)
    /// </summary>
    /// <returns>number of inserts done</returns>
    public static int InsertBlastResults(QualaraDb db, string tableName, string sequenceName, Blast blast, bool insertAlignment) {
      // Inserts run one by one in set order. A failure part way leaves earlier rows in place
      // unless the caller wraps this in a transaction.
      int count = 0;
      foreach (BlastHspSet hspSet in blast.HspSetList) {
        foreach (BlastHsp hsp in hspSet.HspList) {
          InsertHsp(db, tableName, sequenceName, hsp, insertAlignment);
          count++;
        }
      }
      return count;
    }
  }

}
