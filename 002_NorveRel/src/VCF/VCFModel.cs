/*
 * Holds the in-memory model that VCF parsing produces, plus a checking handler. A data line
 * becomes a VcfLine holding one VcfRawSnp per kept sample, and the header becomes a VcfHeader
 * whose SampleInfo entries are ordered by column index. VcfTestEventHandler receives header, line
 * and error callbacks and feeds them into a VcfTestResult. That result counts error lines and
 * error codes, keeps the first example of each code, and detects positions or contig names that
 * appear out of order.
 */
using Qualara.Common;
using Qualara.Common.ByteString;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;

namespace NorveRel.VCF
{
  public class VcfLine
  {
    public readonly ByteString SnpId;
    /// <summary>
    /// Sized to the kept sample count when the line is built; the parser fills slot k for the k-th
    /// kept sample.
    /// </summary>
    public readonly VcfRawSnp[] SnpArray;
    public readonly ByteString ContigName;
    /// <summary>
    /// The parser stores this zero-based: it subtracts one from the 1-based VCF POS, so POS 100 is
    /// stored as 99.
    /// </summary>
    public readonly int Pos;

    public VcfLine(int sampleCount, ByteString contigName, int pos, ByteString snpId)
    {
      Pos = pos;
      SnpArray = new VcfRawSnp[sampleCount];
      ContigName = contigName;
      SnpId = snpId;
    }
  }

  public struct VcfRawSnp
  {
    /// <summary>
    /// Set when no depth was taken: the DP field was absent or '.', or an indel record was dropped.
    /// </summary>
    public const int UNKNOWN_COVERAGE = -1;
    public ByteString Var1;
    public ByteString Var2;
    /// <summary>
    /// True for a homozygous reference call or a single allele 0; a heterozygous call such as 0/1
    /// leaves it false.
    /// </summary>
    public bool IsRef;
    public int Coverage;

    /// <summary>
    /// A null variant counts as length zero, so lengths can be compared without null checks; the
    /// parser treats any length above one as an indel.
    /// </summary>
    public int Var1Length
    {
      get { return Var1 != null ? Var1.Length : 0; }
    }


    public int Var2Length
    {
      get { return Var2 != null ? Var2.Length : 0; }
    }
  }
  public struct SampleInfo
  {
    /// <summary>
    /// Column position within the header row, counted after leading blank columns are skipped; with
    /// the eight fixed columns and FORMAT, the first sample gets 9. The parser uses the same number
    /// to pick that sample's column on data lines.
    /// </summary>
    public readonly int Index;
    public readonly string Id;
    public IDictionary<string, string> Qualifiers { get; }
    public SampleInfo(int index, string id)
    {
      Index = index;
      Id = id;
      // Each constructed instance gets its own empty dictionary; default(SampleInfo) would have
      // null Qualifiers instead.
      Qualifiers = new Dictionary<string, string>();
    }

    public static IComparer<SampleInfo> SAMPLE_ORDER_COMPARER = new SampleOrderComparer();
    internal class SampleOrderComparer : IComparer<SampleInfo>
    {
      #region IComparer<SampleInfo> Members

      /// <summary>
      /// Orders by column index alone; the Id plays no part.
      /// </summary>
      public int Compare(SampleInfo x, SampleInfo y)
      {
        return x.Index.CompareTo(y.Index);
      }

      #endregion
    }
  }


  public class VcfHeader
  {
    public string FileFormat { get; set; }
    [NotNull]
    public IList<SampleInfo> Samples { get; set; }
    [CanBeNull]
    public IList<String> Contigs { get; set; }
  }

  public class VcfParsingErrorInfo
  {
    public VcfWarningCode WarningCode { get; private set; }
    public long LineNo { get; private set; }
    public string Message { get; private set; }
    [CanBeNull]
    public VcfParseException VcfParseException { get; set; }
    public VcfParsingErrorInfo()
      : this(default(VcfWarningCode), "", 0)
    {
    }
    public VcfParsingErrorInfo(VcfWarningCode warningCode, string message)
      : this(warningCode, message, 0)
    {
      WarningCode = warningCode;
    }
    public VcfParsingErrorInfo(VcfWarningCode warningCode, string message, long lineNo)
    {
      LineNo = lineNo;
      WarningCode = warningCode;
      Message = message;
    }
  }

  public class VcfTestEventHandler : IVcfHandler, IDisposable
  {
    public VcfTestResult VcfTestResult { get; private set; }
    public VcfTestEventHandler()
    {
      VcfTestResult = new VcfTestResult();
    }
    #region IVcfHandler Members

    public virtual bool HandleHeader(VcfHeader header)
    {
      // Always returns true, as do the other callbacks here; the handler only records and never
      // asks to stop.
      VcfTestResult.SampleNames = header.Samples;
      return true;
    }

    public virtual bool HandleLine(VcfLine vcfLine, long lineNo)
    {
      VcfTestResult.TestMisOrderError(vcfLine, lineNo);
      VcfTestResult.TotalSnpLineCount++;
      return true;
    }

    public virtual bool HandleError(VcfParsingErrorInfo ex)
    {
      VcfTestResult.AddError(ex);
      return true;
    }

    #endregion
    #region IDisposable Members
    public void Dispose()
    {
    }
    #endregion
  }

  public class VcfTestResult
  {
    /// <summary>
    /// For each contig, the largest position seen in order; a lower position is reported and does
    /// not lower this value.
    /// </summary>
    private readonly IDictionary<string, int> maxPos;
    private string lastContig;
    /// <summary>
    /// Starts at 0, so an error with LineNo 0 does not count as a new error line.
    /// </summary>
    private long lastErrorLineNo;

    public bool AllSnpInOrder
    {
      // True when no Disordered error has been counted.
      get { return !ErrorCounts.TryGetValue(VcfWarningCode.Disordered, out var count) || count <= 0; }
    }
    public bool AllContigsInOrder
    {
      get { return !ErrorCounts.TryGetValue(VcfWarningCode.ContigNameRearranged, out var count) || count <= 0; }
    }

    public IList<SampleInfo> SampleNames { get; set; }
    public IList<String> ContigNames { get; set; }
    public long TotalSnpLineCount { get; set; }
    public long TotalErrorLineCount { get; private set; }
    public IDictionary<VcfWarningCode, long> ErrorCounts { get; private set; }
    public IDictionary<VcfWarningCode, VcfParsingErrorInfo> ErrorExamples { get; private set; }

    public VcfTestResult()
    {
      ErrorCounts = new Dictionary<VcfWarningCode, long>();
      ErrorExamples = new Dictionary<VcfWarningCode, VcfParsingErrorInfo>();
      maxPos = new Dictionary<string, int>();
      lastContig = string.Empty;
      lastErrorLineNo = 0;
      TotalSnpLineCount = 0;
      TotalErrorLineCount = 0;
    }

    public void AddError(VcfParsingErrorInfo err)
    {
      if (err.LineNo != lastErrorLineNo)
      {
        TotalErrorLineCount++;
        lastErrorLineNo = err.LineNo;
      }
      VcfWarningCode code = err.WarningCode;
      if (ErrorCounts.ContainsKey(code))
      {
        ErrorCounts[code]++;
      }
      else
      {
        ErrorCounts[code] = 1;
      }
      // Only the first error of each code is kept as an example; later ones only raise the count.
      if (!ErrorExamples.ContainsKey(code))
      {
        ErrorExamples[code] = err;
      }
    }

    public void TestMisOrderError(VcfLine line, long lineNo)
    {
      string contigName = line.ContigName.ToString();
      // Example: chr1 positions 100, 200, 150 report 150 as Disordered, and maxPos stays 200. An
      // equal position is not an error.
      if (maxPos.ContainsKey(contigName) && line.Pos < maxPos[contigName])
      {
        AddError(new VcfParsingErrorInfo(VcfWarningCode.Disordered, String.Format("Position is out of order for Chromosome {0} in line {1}", contigName, lineNo), lineNo));
      }
      else
      {
        maxPos[contigName] = line.Pos;
      }
      if (ContigNames == null)
        ContigNames = new List<String>();
      // A contig seen before but not on the previous line is reported. For chr1, chr2, chr1, the
      // third line is reported; further chr1 lines are not, because lastContig is then chr1.
      if (ContigNames.Contains(contigName))
      {
        if (lastContig != contigName)
        {
          AddError(new VcfParsingErrorInfo(VcfWarningCode.ContigNameRearranged,
            String.Format("Chromosome name {0} is out of order in line {1}", contigName, lineNo), lineNo));
        }
      }
      else
      {
        ContigNames.Add(contigName);
      }
      lastContig = contigName;
    }
  }
}
