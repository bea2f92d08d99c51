/*
 * Streams VCF text line by line and turns it into header, line and error events for an
 * IVcfHandler. Lines starting with "##" set the file format or add a contig name. The single "#"
 * line fixes the column layout and which sample columns are kept. Each later line is split into
 * tab columns, its GT and DP subfield indexes are found from the FORMAT column, and each kept
 * sample's genotype becomes a VcfRawSnp. The header event is sent once, just before the first data
 * line. Split buffers and header state live on the instance, and Parse resets the header state at
 * the start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.VCF
{
  public class VcfFormatParser : IVcfParser, IDisposable
  {
    /// <summary>
    /// sample names to retain 
    /// </summary>
    private IList<String> _sampleNames;

    private const byte COMMA_SEPARATOR = ((byte)','),
      COLON_SEPARATOR = ((byte)':'), TAB_SEPARATOR = ((byte)'\t');

    /// <summary>
    /// Lookup tables indexed by byte value that tell SplitToIndices which byte ends a field; the
    /// static constructor sets exactly one entry in each.
    /// </summary>
    private static readonly bool[] SEPARATOR_FLAGS = new bool[256],
      COMMA_SEPARATOR_FLAGS = new bool[256],
      COLON_SEPARATOR_FLAGS = new bool[256];
    

    public IList<String> SampleNames
    {
      get { return _sampleNames; }
      // When a header has already been parsed, setting a filter narrows the current sample list in
      // place. It also recomputes maxContentParts as one past the largest kept column, so samples
      // at columns 9 and 12 give 13. Dropped entries are gone, so a later filter can only remove
      // more. Setting null keeps the list and resets maxContentParts to -1.
      set
      {
        _sampleNames = value;
        maxContentParts = -1;
        if (_sampleNames != null && sampleInfo != null)
        {
          var sampleNameSet = new HashSet<String>(_sampleNames);
          var newSampleInfo = new List<SampleInfo>(sampleNameSet.Count);
          foreach (SampleInfo info in sampleInfo)
          {
            if (sampleNameSet.Contains(info.Id))
            {
              int i = info.Index + 1;
              if (maxContentParts < i)
                maxContentParts = i;
              newSampleInfo.Add(info);
            }
          }
          sampleInfo = newSampleInfo;
        }
      }
    }

    /// <summary>
    /// Only VcfParseException from a line goes to HandleError before parsing continues.
    /// FormatException from header checks, or the exception from a malformed "##" entry, still
    /// propagates.
    /// </summary>
    public Boolean Lenient { get; set; }
    /// <summary>
    /// Parse SNP id (column 3) that is usually "."
    /// </summary>
    public Boolean ParseSnpId { get; set; }
    /// <summary>
    /// Parse depth of coverage of each SNP
    /// </summary>
    public Boolean ParseCoverage { get; set; }
    /// <summary>
    /// Parse Insertion / Deletion / MultiSNP
    /// </summary>
    public Boolean ParseIndels { get; set; }

    static VcfFormatParser()
    {
      SEPARATOR_FLAGS[TAB_SEPARATOR] = true;
      COMMA_SEPARATOR_FLAGS[COMMA_SEPARATOR] = true;
      COLON_SEPARATOR_FLAGS[COLON_SEPARATOR] = true;
    }
    public VcfFormatParser()
    {
      ParseSnpId = true;
      ParseCoverage = true;
      ParseIndels = false;
      hasSamples = false;

      maxContentParts = -1;
      // Starting capacity for a sample's colon subfields; ParseContentLine grows it when GT or DP
      // sits at a higher index.
      fieldParts = new PosLen[100];
    }

    /// <summary>
    /// A data line before the fileformat line or before the "#" column line throws FormatException,
    /// whatever Lenient says. Empty input produces no events, not even a header.
    /// </summary>
    public void Parse(Stream inputStream, IVcfHandler handler, bool leaveOpen = false)
    {
      using (var reader = new ByteStringReader(inputStream, true, 1000000))
      {
        bool headerSent = false;
        long lineNo = 0;
        // Clears header state only; the SampleNames filter and the parse options carry over to the
        // next stream.
        Reset();

        var line = reader.ReadLine();
          while (line != null) {
            lineNo++;
            try {
              if (line.StartsWith("#"))
              {
                ParseHeaderLine(line);
              }
              else
              {
                if (string.IsNullOrEmpty(fileFormat))
                {
                  throw new FormatException("Invalid: No file format is available.");
                }
                if (sampleInfo == null)
                {
                  throw new FormatException("Invalid: No header line is found.");
                }
                // The header goes out lazily, so a file with header lines but no data lines never
                // calls HandleHeader.
                if (!headerSent)
                {
                  handler.HandleHeader(new VcfHeader
                  {
                    FileFormat = fileFormat,
                      Samples = sampleInfo,
                    Contigs = contigs
                  });
                  headerSent = true;
                }
                var vcfLine = ParseContentLine(line, lineNo);
                // Null means a blank line, or a line on which no sample had a called allele and
                // FORMAT had no DP.
                if (vcfLine != null)
                {
                  handler.HandleLine(vcfLine, lineNo);
                }
              }
            }
            catch (VcfParseException vcfException)
            {
              // Lenient mode reports the error with the current line number and moves on to the
              // next line.
              if (Lenient)
                handler.HandleError(new VcfParsingErrorInfo(vcfException.WarningCode, vcfException.Message, lineNo));
              else {
                throw;
              }

            }
            line = reader.ReadLine();
          }
      }
    }
    private void Reset()
    {
      sampleInfo = null;
      fileFormat = null;
      contigs = null;
      contentParts = null;
    }
    private void ParseHeaderLine([NotNull] ByteString line)
    {
      if (line.StartsWith("##"))
      { // header line

        // "##fileformat=VCFv4.2" splits at the first '=' into key fileformat and value VCFv4.2.
        // Keys are compared case-insensitively, and meta keys other than fileformat and contig are
        // ignored.
        KeyValuePair<ByteString, ByteString> pair = SplitKeyValue(line.Substring(2).Trim());
        if (pair.Key.ToString().ToLower() == "fileformat")
        {
          fileFormat = pair.Value.ToString();
          if (!SUPPORTED_FORMATS.Contains(fileFormat))
            throw new FormatException("Invalid: The only supported VCF formats are " + SUPPORTED_FORMATS.JoinString(", ") +
              "; but the file is formatted as \"" + fileFormat + "\".");
        }
        else if (pair.Key.ToString().ToLower() == "contig")
        {
          if (contigs == null)
            contigs = new List<String>();
          contigs.Add(ParseContig(pair.Value));
        }
        return;
      }
      // Only one column header line is accepted per stream.
      if (sampleInfo != null)
      {
        throw new FormatException("Invalid: Found another header line (starts with '#').");
      }

      sampleInfo = new List<SampleInfo>();
      ByteString[] headers = line.Split(TAB_SEPARATOR);
      // Both split buffers are sized from the header's column count and reused for every data
      // line.
      contentParts = new PosLen[headers.Length];
      altParts = new PosLen[headers.Length];
      // skip empty columns
      int beginIdx = 0;
      // Blank columns at either end are skipped, and every later index is offset by beginIdx; a
      // leading tab gives beginIdx 1.
      for (; beginIdx < headers.Length && String.IsNullOrEmpty(headers[beginIdx].ToString().Trim()); beginIdx++) ;

      int endIdx = headers.Length - 1;
      for (; endIdx >= 0 && String.IsNullOrEmpty(headers[endIdx].ToString().Trim()); endIdx--) ;

      int nColumns = endIdx - beginIdx + 1;
      if (nColumns < HEADER_COLUMN_NAMES.Length)
      {
        throw new FormatException(String.Format("Invalid: Not enough columns in the header: expected at least {0} but got {1}.",
          HEADER_COLUMN_NAMES.Length, nColumns));
      }
      // CheckName trims and upper-cases the found name, so "#chrom" matches "#CHROM".
      CheckName(headers[beginIdx], HEADER_COLUMN_NAMES[0]);
      for (int i = 1; i < HEADER_COLUMN_NAMES.Length; i++)
      {
        ByteString trimmedHeader = headers[i + beginIdx];
        if (ByteString.IsNullOrEmpty(trimmedHeader))
        {
          throw new FormatException(String.Format("Invalid: A empty column name is found after {0} in the header.",
            HEADER_COLUMN_NAMES[i - 1]));
        }
        CheckName(trimmedHeader, HEADER_COLUMN_NAMES[i]);
      }
      // With exactly the eight fixed columns there is no FORMAT column, and sampleInfo stays
      // empty.
      if (nColumns == HEADER_COLUMN_NAMES.Length)
      {
        return;
      }

      // From here, with header info
      hasSamples = false;
      ByteString formattedHeader = headers[HEADER_COLUMN_NAMES.Length + beginIdx];
      if (ByteString.IsNullOrEmpty(formattedHeader))
      {
        throw new FormatException(String.Format("Invalid: A empty column name is found after {0} in the header.",
          HEADER_COLUMN_NAMES[HEADER_COLUMN_NAMES.Length - 1]));
      }
      if (formattedHeader.ToString() != "FORMAT")
        throw new FormatException("Invalid: No FORMAT column in the header.");
      

      // Tracks the previous column name for the empty-sample-name message.
      String header = "FORMAT";
      // add sample indexes
      for (int j = HEADER_COLUMN_NAMES.Length + 1; j <= endIdx - beginIdx; j++)
      {
        String sampleId = headers[j + beginIdx].ToString().Trim();
        if (String.IsNullOrEmpty(sampleId))
        {
          throw new FormatException(String.Format("Invalid: an empty sample name is found after column {0} in the header.",
            header));
        }
        // A sample is kept when no filter is set or the filter names it; its Index is the column
        // j.
        if (SampleNames == null || SampleNames.Count == 0 || SampleNames.Contains(sampleId))
        {
          var sample = new SampleInfo(j, sampleId);
          sampleInfo.Add(sample);
        }
        header = sampleId;
      }
      // The next line reads the last entry as the largest column index, which this ordering
      // ensures.
      sampleInfo.Sort((si1, si2) => si1.Index.CompareTo(si2.Index));
      hasSamples = sampleInfo.Count > 0;
      maxContentParts = hasSamples ? sampleInfo[sampleInfo.Count - 1].Index + 1 : -1;
    }


    private static void CheckName(ByteString colName, ByteString expectedName)
    {
      if (expectedName.ToString() != colName.ToString().Trim().ToUpper())
        throw new FormatException(String.Format("Invalid: Expected column {0} header, but found {1}.", expectedName,
          colName));
    }
    
    private VcfLine ParseContentLine(ByteString line, long lineNumber)
    {
      if (line.StartsWith("\t"))
      {
        throw new VcfParseException(VcfWarningCode.LineStart, String.Format("Invalid: Line {0} starts with TAB character.", lineNumber));
      }

      // Splits at tabs into contentParts, stopping after maxContentParts columns, and returns how
      // many were found.
      int columnsCount = line.SplitToIndices(SEPARATOR_FLAGS, contentParts, maxContentParts, 0, -1);
      // A short line that is only whitespace is skipped; any other short line raises
      // NotEnoughColumns.
      if (columnsCount < NREQUIRED_COLS)
      {
        if (line.Trim().Length == 0)
          return null;

        throw new VcfParseException(VcfWarningCode.NotEnoughColumns, String.Format("Not enough columns: expected at least {0} but got {1} on line {3}; full list of columns is [{2}]",
          NREQUIRED_COLS, columnsCount, contentParts.Take(columnsCount).JoinString(", "), lineNumber));
      }

      var contigName = new ByteString(line, contentParts[0]);
      var posSt = new ByteString(line, contentParts[1]);
      var refBs = new ByteString(line, contentParts[3]);
      var altPosLen = contentParts[4];
      // Splits the ALT column at commas; with ALT "A,T", altCount is 2, and allele 2 maps to
      // altParts[1].
      int altCount = line.SplitToIndices(COMMA_SEPARATOR_FLAGS, altParts, altParts.Length, altPosLen.Pos, altPosLen.Length);
      // position is always a 1-based position, no exceptions.
      int pos;
      try
      {
        pos = posSt.ToInt32(true);
      }
      catch
      {
        throw new VcfParseException(VcfWarningCode.EmptyPosition, String.Format(
          "Cannot parse position:{0} in line {1}", posSt, lineNumber));
      }
      // Converts the 1-based VCF position to zero-based.
      pos--;
      var vcfLine = new VcfLine(hasSamples ? sampleInfo.Count : 0, contigName, pos, ParseSnpId ? new ByteString(line, contentParts[2]) : null);
      if (!hasSamples)
      {
        return vcfLine;
      }

      int gtFieldIndex;
      int dpFieldIndex;
      // Column index 8 (NREQUIRED_COLS) is the FORMAT column, and its key order applies to every
      // sample on the line.
      FindInFormat(line, contentParts[NREQUIRED_COLS], lineNumber, out gtFieldIndex, out dpFieldIndex);
      if (gtFieldIndex >= fieldParts.Length || dpFieldIndex > fieldParts.Length)
        fieldParts = new PosLen[Math.Max(gtFieldIndex, dpFieldIndex) + 1];
      bool containsAltIndex = false;
      int vcfIndex = 0;
      foreach (var sample in sampleInfo)
      {
        // A data line with fewer columns than a kept sample's header column fails here.
        if (sample.Index < 0 || sample.Index >= columnsCount)
        {
          throw new VcfParseException(VcfWarningCode.NotEnoughColumns, String.Format("Not enough columns: expected {0} but got {1} on line {2}",
            sample.Index, columnsCount, lineNumber));
        }
        var part = contentParts[sample.Index];
        // Subfields land in fieldParts in FORMAT order, so fieldParts[gtFieldIndex] is this
        // sample's genotype.
        int partsCount = line.SplitToIndices(COLON_SEPARATOR_FLAGS, fieldParts, -1, part.Pos, part.Length);

        var gtfield = fieldParts[gtFieldIndex];
        var record = new VcfRawSnp();
        int allele1 = -1, allele2 = -1;
        var buffer = line.GetBuffer();
        //get allele 1 from gtfield, get allele 2 from gtfield
        int curIndex = gtfield.Pos;
        // A genotype starting with '.' leaves both alleles at -1 and skips allele and indel
        // handling.
        if (buffer[curIndex] != '.')
        {
          // A leading '0' is the reference allele and the cursor moves past it; otherwise a digit
          // run is read, so "12/3" gives allele1 12 with the cursor on '/'.
          if (buffer[curIndex] == '0')
          {
            allele1 = 0;
            curIndex++;
          }
          else if (buffer[curIndex] != '.')
          {
            allele1 = ConvertMultiDigitsToInt(buffer, ref curIndex);
          }

          bool gotFirstAllele = false;
          // Scans for the unphased '/' or phased '|' separator and reads the second allele from
          // the byte after it. "0/1" gives 0 and 1, "1/." gives 1 and -1, and a haploid "1" has no
          // separator, so allele2 stays -1.
          for (int maxRange = gtfield.Pos + gtfield.Length, i = curIndex;
            i < maxRange; i++)
          {
            if (!gotFirstAllele)
            {
              //increment index to find the '/'
              if (buffer[i] == '/' || buffer[i] == '|')
              {
                gotFirstAllele = true;
              }
            }
            else
            {
              if (buffer[i] == '.')
              {
                allele2 = -1;
                break;
              }
              allele2 = ConvertMultiDigitsToInt(buffer, i);
              break;
            }
          }

          // Allele numbers must lie between 0 and the ALT count; with one ALT, "2/0" raises
          // InconsistentAlts.
          if (allele1 < 0 || allele1 > altCount)
          {
            throw new VcfParseException(VcfWarningCode.InconsistentAlts,
              GetAlleleErrorString(altCount, allele1, sample.Id, lineNumber));
          }
          if (allele2 < -1 || allele2 > altCount)
          {
            throw new VcfParseException(VcfWarningCode.InconsistentAlts,
              GetAlleleErrorString(altCount, allele2, sample.Id, lineNumber));
          }
          if (allele2 != -1)
          {
            // Homozygous: only Var1 is set, and IsRef only for 0/0.
            if (allele1 == allele2)
            {
              record.Var2 = null;
              if (allele1 == 0)
              {
                record.Var1 = refBs;
                record.IsRef = true;
              }
              else
              {
                record.Var1 = new ByteString(line, altParts[allele1 - 1]);
              }
            }
            else
            {
              // Heterozygous: "0/1" sets Var1 to REF and Var2 to the first ALT.
              record.IsRef = false;
              record.Var1 = allele1 == 0
                ? refBs : new ByteString(line, altParts[allele1 - 1]);
              record.Var2 = allele2 == 0
                ? refBs : new ByteString(line, altParts[allele2 - 1]);
            }
          }
          else
          {
            // Haploid, or second allele missing: IsRef follows allele1 alone.
            record.IsRef = allele1 == 0;
            if (allele1 != -1)
            {
              record.Var1 = allele1 == 0
                ? refBs : new ByteString(line, altParts[allele1 - 1]);
            }
          }
          //check for indel/del/substitution
          if (record.IsRef == false)
          {
            // A non-reference record whose REF or any called allele is longer than one base counts
            // as an indel. With ParseIndels off, the record keeps no variants and unknown
            // coverage, and the DP step is skipped.
            if (refBs.Length > 1 || record.Var1Length > 1 || record.Var2Length > 1)
            {
              //INDEL
              if (!ParseIndels)
              {
                record.Var1 = null;
                record.Var2 = null;
                record.Coverage = VcfRawSnp.UNKNOWN_COVERAGE;
                vcfLine.SnpArray[vcfIndex++] = record;
                continue;
              }
            }
          }
        }
        //DP
        if (dpFieldIndex >= 0 && partsCount > dpFieldIndex && buffer[fieldParts[dpFieldIndex].Pos] != '.')
        {
          record.Coverage = ConvertMultiDigitsToInt(buffer, fieldParts[dpFieldIndex].Pos);
        }
        else
        {
          record.Coverage = VcfRawSnp.UNKNOWN_COVERAGE;
        }

        //exclude serious unknowns
        if (!containsAltIndex)
        {
          // The line counts as data once any sample has a called allele or FORMAT has DP, even if
          // every DP value is '.'. A "./." everywhere with a GT-only FORMAT drops the line.
          if (allele1 >= 0 || allele2 >= 0 || dpFieldIndex >= 0)
          {
            containsAltIndex = true;
          }

        }
        
        vcfLine.SnpArray[vcfIndex++] = record;
      }
      if (!containsAltIndex)
      {
        return null;

      }
      return vcfLine;
    }

    /// <summary>
    /// Returns the zero-based positions of GT and DP among the colon-separated FORMAT keys. A
    /// missing GT raises the GT warning. DP is looked up only when ParseCoverage is on; otherwise
    /// it stays -1.
    /// </summary>
    private void FindInFormat(ByteString line, PosLen part, long lineNumber, out int gtFieldIndex,
      out int dpFieldIndex)
    {
      gtFieldIndex = -1;
      dpFieldIndex = -1;
      var buffer = line.GetBuffer();
      int curBufferPos = part.Pos;
      // Two bytes are needed to compare against "GT" at the start of the field.
      if (curBufferPos + 1 < line.Length)
      {
        if (buffer[curBufferPos] == GT_SEQUENCE[0] && buffer[curBufferPos + 1] == GT_SEQUENCE[1])
        {
          gtFieldIndex = 0;
        }
        else
          gtFieldIndex = FindCharSeqInBuffer(buffer, curBufferPos, part.Length, GT_SEQUENCE);
      }

      if (gtFieldIndex < 0)
        throw new VcfParseException(VcfWarningCode.GT, "No GT field is found in the format of line " + lineNumber);
      if (ParseCoverage)
      {
        // Looks three bytes past the FORMAT start, which is where DP sits in "GT:DP:...", giving
        // index 1; otherwise it searches the whole field.
        int curBufferPosDP = part.Pos + GT_SEQUENCE.Length + 1;
        if (curBufferPosDP + 1 >= line.Length)
          return;
        if (buffer[curBufferPosDP] == DP_SEQUENCE[0] && buffer[curBufferPosDP + 1] == DP_SEQUENCE[1])
        {
          dpFieldIndex = 1;
          return;
        }
        dpFieldIndex = FindCharSeqInBuffer(buffer, curBufferPos, part.Length, DP_SEQUENCE);

      }
    }
    


    /// <summary>
    /// Counts the colons passed before a match, so it returns a field index rather than a byte
    /// offset. A match must be bounded by the field start or ':' on the left, and by the field end
    /// or ':' on the right, so GT inside PGT is skipped. In "AD:DP:GT", DP returns 1 and GT returns
    /// 2; -1 means not found.
    /// </summary>
    private static int FindCharSeqInBuffer(byte[] buffer, int start, int length, char[] charSeq)
    {
      int counter = 0;
      for (int i = 0; i <= length - charSeq.Length; i++)
      {
        int j = 0;
        for (; j < charSeq.Length; j++)
        {
          if (buffer[start + i + j] != charSeq[j])
            break;
        }
        if (j >= charSeq.Length)
        {
          if (i == 0 || buffer[start + i - 1] == COLON_SEPARATOR) //do not allow prefix before
          {
            if (i == (length - charSeq.Length) || buffer[start + i + charSeq.Length] == COLON_SEPARATOR) // or prefix do not allow suffix after
            {
              return counter;
            }
          }
        }
        if (buffer[start + i] == COLON_SEPARATOR)
        {
          counter++;
        }
      }
      return -1;
    }

    /// <summary>
    /// Reads the decimal run starting at currentIndex and stops at the first non-digit or at the
    /// buffer end; "35:" gives 35.
    /// </summary>
    public static Int32 ConvertMultiDigitsToInt(byte[] buffer, int currentIndex = 0)
    {
      int curIndex = currentIndex;
      return ConvertMultiDigitsToInt(buffer, ref curIndex);
    }
    /// <summary>
    /// Leaves currentIndex on the first byte after the digits, so the caller can keep scanning from
    /// there.
    /// </summary>
    private static int ConvertMultiDigitsToInt(byte[] buffer, ref int currentIndex)
    {

      int result = buffer[currentIndex++] - '0';
      while (currentIndex < buffer.Length)
      {
        int value = buffer[currentIndex] - '0';
        if (value < 0 || value > 9)
          break;
        result = result * 10 + value;
        currentIndex++;
      }
      return result;
    }
    
    /// <summary>
    /// Describes the allowed range as "1" for a single ALT and "from 1 to N" otherwise.
    /// </summary>
    private static string GetAlleleErrorString(int altsCount, int alleleIndex, string sampleId, long lineNumber)
    {
      String altError;
      if (altsCount == 1)
        altError = "1";
      else
      {
        altError = "from 1 to " + altsCount;
      }
      return String.Format(
        "Allele 1 expects either \".\" or number {0} but it is {1} for sample {2} in line {3}",
        altError, alleleIndex, sampleId, lineNumber);
    }

    /// <summary>
    /// Splits at the first '=' and strips one pair of enclosing angle brackets from the value.
    /// "contig=&lt;ID=chr1,length=100&gt;" gives key contig and value "ID=chr1,length=100". A
    /// missing or leading '=' throws.
    /// </summary>
    private static KeyValuePair<ByteString, ByteString> SplitKeyValue([NotNull] ByteString line)
    {
      int indexOfEqual = line.IndexOf('=');
      if (indexOfEqual > 0)
      {
        var key = line.Substring(0, indexOfEqual);
        var value = line.Substring(indexOfEqual + 1);// Assume values are all in the form of <value>
        if (value.StartsWith("<") && value.EndsWith(">"))
          value = value.Substring(1, value.Length - 2);
        return new KeyValuePair<ByteString, ByteString>(key, value);
      }
      throw new System.Exception("Malformed key-value:"+ line);
    }

    /// <summary>
    /// Splits the contig value at commas and returns the ID value, or null when there is none;
    /// every part must contain '='. A non-numeric length is only traced, not thrown.
    /// </summary>
    private static string ParseContig(ByteString value)
    {
      String name = null;
      foreach (var iter in value.Split(COMMA_SEPARATOR))
      {
        var pair = SplitKeyValue(iter);
        if (pair.Key.ToString().ToUpper() == "ID")
        {
          name = pair.Value.ToString();
        }
        else if (pair.Key.ToString().ToLower() == "length")
        {
          int length;
          if (!Int32.TryParse(pair.Value.ToString(), out length))
          {
            Trace.TraceError("Contig length is not a number");
          }
        }
        else if (pair.Key.ToString().ToLower() == "species")
        {
          pair.Value.ToString().Replace("\"", "");
        }
        else if (pair.Key.ToString().ToUpper() == "URL")
        {
          pair.Value.ToString();
        }
      }
      return name;
    }
    /// <summary>
    /// Upper bound on tab columns split per data line: one past the last kept sample's column, or
    /// -1 when no samples are kept.
    /// </summary>
    private int maxContentParts;

    #region IDisposable Members

    public void Dispose()
    {
    }
    #endregion
    /// <summary>
    /// Count of fixed VCF columns; it is also the index of the FORMAT column.
    /// </summary>
    private const int NREQUIRED_COLS = 8;
    private static readonly ByteString[] HEADER_COLUMN_NAMES = new[]
    {
        "#CHROM","POS","ID","REF","ALT","QUAL","FILTER","INFO"
      }.Select(s => new ByteString(s)).ToArray();
    private bool hasSamples;
    private IList<SampleInfo> sampleInfo;
    private string fileFormat;
    private IList<String> contigs;
    /// <summary>
    /// Split buffers reused across lines to avoid allocating per line; sized by the header of the
    /// current stream.
    /// </summary>
    private PosLen[] contentParts;
    private PosLen[] altParts;
    private PosLen[] fieldParts;
    
    /// <summary>
    /// Compared case-sensitively against the exact fileformat value.
    /// </summary>
    private static readonly string[] SUPPORTED_FORMATS = new[] { "VCFv4.0", "VCFv4.1", "VCFv4.2" };
    /// <summary>
    /// Compared byte by byte with FORMAT keys, so matching is case-sensitive.
    /// </summary>
    private static readonly char[] GT_SEQUENCE = new[] { 'G', 'T' }, DP_SEQUENCE = new[] { 'D', 'P' };
  }
}
