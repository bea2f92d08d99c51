/*
 * Builds BLAST databases from mapset data. In nucleotide mode it writes the genome DNA of the
 * mapset's sequence maps to one FASTA file. In protein mode it writes one FASTA file per
 * annotation method, holding the translated gene models. ExportMapSet drives each export: it makes
 * sure the output directory exists, gets a target path from GetBlastDbFileName, writes the FASTA
 * file there, runs makeblastdb in OutputDirectory, and then deletes the FASTA file unless
 * KeepFasta is set. The DAO properties, SequenceStore and BlastBinDirectory must be assigned
 * before any export. ReParseSeqIds and RenameBlastpFiles are static helpers that work on database
 * files already on disk.
 */
namespace WwwShared.Blast {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using Annotation;
  using Common;
  using NorveRel.Sequence;
  using EvvoLia.Annotation;
  using EvvoLia.Sequence;
  using Qualara.Common;
  using Qualara.Db;
  using Qualara.Exceptions;
  using Dao;
  using Map;

  /// <summary>
  /// This class exports DNA and proteins from mapsets into blast database
  /// </summary>
  public class WwwBlastDbExporter {
    /// <summary>
    /// Line width for sequence text written by WriteFasta, so every body line holds at most 60
    /// residues.
    /// </summary>
    public const int FASTA_COLUMN_SIZE = 60;

    /// <summary>
    /// Make a bigger padding, so gene model analysis will create fewer contigs
    /// </summary>
    private const int PADDING_FOR_CONTIGS = 10000;

    /// <summary>
    /// Proteins shorter than this are rejected by IsGoodProteinComplexity, and the length appears
    /// in the warning about skipped proteins.
    /// </summary>
    private const int PROTEIN_TOO_SHORT = 20;

    /// <summary>
    /// These three are used without null checks during export, so they must be set first.
    /// </summary>
    public IWwwQualaraDbMapDao WwwQualaraDbMapDao { get; set; }
    public IWwwQualaraDbAnnotDao WwwQualaraDbAnnotDao { get; set; }
    public SequenceStore SequenceStore { get; set; }

    /// <summary>
    /// Set to true by the constructor. When it is false, GetBlastDbFileName returns null if the
    /// index file already exists, and that database is skipped.
    /// </summary>
    public bool OverwriteExistingFiles { get; set; }

    public string BlastBinDirectory { get; set; }

    /// <summary>
    /// Output directory where BLAST data files .fasta and *.blast are exported
    /// </summary>
    public string OutputDirectory { get; set; }

    /// <summary>
    /// Never null, because the setter swaps null for a NULLLogger. The instance methods can
    /// therefore call Logger without checks.
    /// </summary>
    private ILogger _logger = new NULLLogger(LoggerMessageType.DEBUG);

    public ILogger Logger {
      get { return _logger; }
      set {
        if (value == null) {
          value = new NULLLogger(LoggerMessageType.DEBUG);
        }
        _logger = value;
      }
    }

    /// <summary>
    /// Should we delete converted .fasta files. makeblastdb input file is deleted after the file is created
    /// </summary>
    public bool KeepFasta { get; set; }

    /// <summary>
    /// Should we extendedo file name or use database id only
    /// </summary>
    public bool FileNameOld { get; set; }


    public WwwBlastDbExporter() {
      OverwriteExistingFiles = true;
    }


    /// <summary>
    /// Make sure that output directory exists
    /// </summary>
    private void CheckOutputDirectory() {
      // A blank directory becomes "", so Path.Combine produces names relative to the current
      // working directory and no directory is created.
      if (string.IsNullOrWhiteSpace(OutputDirectory)) {
        OutputDirectory = "";
      }

      if (OutputDirectory.Length > 0 && !Directory.Exists(OutputDirectory)) {
        Directory.CreateDirectory(OutputDirectory);
      }
    }


    private string GetDebugName(WwwMapSetItem mapSetItem) {
      return string.Format("\"{0}\" (id:{1})", mapSetItem.MapSetName, mapSetItem.MapSetId);
    }

    private string GetDebugName(WwwMapItem mapItem) {
      return string.Format("\"{0}\" (id:{1})", mapItem.MapName, mapItem.GenomeDnaId);
    }


    private IList<WwwMapItem> GetSequenceMaps(NumId mapSetId) {
      // Keeps only maps with a valid GenomeDnaId, because only those have a sequence that can be
      // read from SequenceStore.
      return WwwQualaraDbMapDao
             .GetMapItemListForMapSetId(mapSetId, 0, 0, null)
             .Where(x => x.GenomeDnaId.IsValid)
             .ToList();
    }


    /// <summary>
    /// Quotes a value so that it is passed to a command line tool as a single argument
    /// </summary>
    private static string QuoteArgument(string value) {
      // Follows the Windows argument-parsing rules. Backslashes directly before a quote are
      // doubled and the quote is escaped, so a"b becomes "a\"b". Trailing backslashes are doubled
      // so they don't escape the closing quote, so C:\dir\ becomes "C:\dir\\". Null is treated as
      // an empty string.
      string escaped = Regex.Replace(value ?? "", "(\\\\*)\"", "$1$1\\\"");
      escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
      return "\"" + escaped + "\"";
    }


    public static void WriteFasta(StreamWriter destSW, string fastaHeader, string fastaBody) {
      // An empty header writes no ">" line, so the body continues the previous record.
      // ExportGenomesToFastaFile relies on this to write one long sequence in several chunks.
      if (!string.IsNullOrEmpty(fastaHeader)) {
        destSW.WriteLine(">" + fastaHeader);
      }

      string s = fastaBody;
      int size = s.Length;
      int orig = 0;

      // Splits the body into lines of FASTA_COLUMN_SIZE characters. For example, 130 characters
      // give lines of 60, 60 and 10, and an empty body writes nothing.
      while (size > 0) {
        int n = Math.Min(size, FASTA_COLUMN_SIZE);
        destSW.WriteLine(s.Substring(orig, n));
        orig += n;
        size -= n;
      }
    }

    public static string RunMakeblastdb(bool exportProtein, string inputFileName,
                                        string dbTitle,
                                        string blastBinDirectory, string outputDirectory,
                                        ILogger logger) {
      // Stays null on success. A non-null value is the error text, and ExportMapSet checks for
      // exactly that.
      string errorStr = null;

      using (Process process = new Process()) {
        process.StartInfo.FileName = Path.Combine(blastBinDirectory, "makeblastdb");

        if (!WwwBlastExecuter.IsRunningOnMono) {
          process.StartInfo.FileName += ".exe";
        }

        // Only the file name of the input is passed and the working directory is outputDirectory,
        // so the input file must be in that directory. The database files are written there too,
        // named after the input file.
        process.StartInfo.WorkingDirectory = outputDirectory;

        string dbtype = exportProtein ? "prot" : "nucl";
        string fileName = Path.GetFileName(inputFileName);

        // With -parse_seqids, the FASTA header text (a GenomeDnaId or GeneNo here) becomes the
        // sequence id in the database.
        process.StartInfo.Arguments = "-dbtype " + dbtype + " -in " + QuoteArgument(fileName) + " -parse_seqids";

        if (!WwwBlastExecuter.IsRunningOnMono) {
          // Windows version of makeblastdb is not aware of the new NCBI-v5
          process.StartInfo.EnvironmentVariables["BLASTDB_LMDB_MAP_SIZE"] = "2000000";
        }

        process.StartInfo.UseShellExecute = false;
        // Standard error is redirected and read to the end before WaitForExit, so the child
        // process can't block on a full pipe while this side waits.
        process.StartInfo.RedirectStandardError = true;

        if (!string.IsNullOrEmpty(dbTitle)) {
          process.StartInfo.Arguments += " -title " + QuoteArgument(dbTitle);
        }

        if (logger != null) logger.Log("Run makeblastdb ...", writeNewLine: true);
        if (logger != null) logger.LogMessage(LoggerMessageType.DEBUG, "Run " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

        if (!process.Start()) {
          if (logger != null) logger.LogError("Can not start " + process.StartInfo.FileName);
        }

        string errorOutput = process.StandardError.ReadToEnd();
        process.WaitForExit();
        int exitCode = process.ExitCode;

        if (exitCode != 0) {
          errorStr = string.Format("makeblastdb executing error, exitCode:{0}\n error output: {1}", exitCode, errorOutput);
          if (logger != null) logger.LogError(errorStr);

          string stepStr = "error output: " + process.StandardError.ReadToEnd();
          if (logger != null) logger.LogError(stepStr);
          errorStr += stepStr;

          stepStr = "Tried to run: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments;
          if (logger != null) logger.Log(stepStr, writeNewLine: true);
          errorStr += stepStr;
        }

        process.Close();
      }

      return errorStr;
    }


    public static string ReParseSeqIds(string inputBlastDbBaseName, string blastBinDir, string tempDir, Qualara.IO.IMessageLogger logger) {
      // Rebuilds a protein database so that it carries parsed sequence ids. If a .pog file is
      // present, it returns "" at once and treats the database as done. If the .psq file is
      // missing, it returns an error. Unlike RunMakeblastdb, it signals success with "" rather
      // than null.
      if (File.Exists(inputBlastDbBaseName + ".pog")) {
        return "";
      }

      string inputPsqFile = inputBlastDbBaseName + ".psq";

      if (!File.Exists(inputPsqFile)) {
        return "File " + inputPsqFile + " is missing";
      }

      string errorStr = "";

      string fileName = Path.GetFileName(inputBlastDbBaseName);
      string inputDir = Path.GetDirectoryName(inputBlastDbBaseName);
      // The dump goes to a file in tempDir with the same base name as the database. Step two reads
      // it back from there.
      string outputFasta = Path.Combine(tempDir, fileName);

      using (Process process = new Process()) {
        process.StartInfo.FileName = Path.Combine(blastBinDir, "blastdbcmd");

        if (!WwwBlastExecuter.IsRunningOnMono) {
          process.StartInfo.FileName += ".exe";
        }

        // Relative names are rejected, because the directory part is used as the working directory
        // and as the output location.
        if (string.IsNullOrWhiteSpace(inputDir)) {
          return "Need full path to BLAST index file " + inputBlastDbBaseName;
        }

        process.StartInfo.WorkingDirectory = inputDir;

        process.StartInfo.Arguments = "-dbtype prot -db " + QuoteArgument(fileName) + " -entry all -out " + QuoteArgument(outputFasta);


        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardError = true;

        if (logger != null) logger.WriteLine("Running blastdbcmd on " + inputBlastDbBaseName + "...");
        if (logger != null) logger.WriteLine("Command: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

        if (!process.Start()) {
          if (logger != null) logger.LogError("Cannot start " + process.StartInfo.FileName);
        }

        string errorOutput = process.StandardError.ReadToEnd();
        process.WaitForExit();
        int exitCode = process.ExitCode;

        if (exitCode != 0) {
          errorStr = string.Format("blastdbcmd executing error, exitCode:{0}\n error output: {1}", exitCode, errorOutput);
          if (logger != null) logger.LogError(errorStr);

          string stepStr = "error output: " + process.StandardError.ReadToEnd();
          if (logger != null) logger.LogError(stepStr);
          errorStr += stepStr;

          stepStr = "Tried to run: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments;
          if (logger != null) logger.WriteLine(stepStr);
          errorStr += stepStr;
        }

        process.Close();
      }

      // The database is rebuilt only after blastdbcmd succeeded, so a failed dump never overwrites
      // the existing files.
      if (errorStr.Length > 0) {
        return errorStr;
      }

      using (Process process = new Process()) {
        process.StartInfo.FileName = Path.Combine(blastBinDir, "makeblastdb");

        if (!WwwBlastExecuter.IsRunningOnMono) {
          process.StartInfo.FileName += ".exe";
        }

        process.StartInfo.WorkingDirectory = inputDir;

        string outputBlastBaseName = Path.Combine(inputDir, fileName);

        // -out points back to the original directory and base name, so the new database with
        // parsed ids replaces the old files.
        process.StartInfo.Arguments = "-dbtype prot -in " + QuoteArgument(outputFasta) + " -parse_seqids -out " + QuoteArgument(outputBlastBaseName);

        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardError = true;

        if (logger != null) logger.WriteLine("Running makeblastdb on " + outputFasta + "...");
        if (logger != null) logger.WriteLine("Command: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

        if (!process.Start()) {
          if (logger != null) logger.LogError("Cannot start " + process.StartInfo.FileName);
        }

        string errorOutput = process.StandardError.ReadToEnd();
        process.WaitForExit();
        int exitCode = process.ExitCode;

        if (exitCode != 0) {
          errorStr = string.Format("makeblastdb executing error, exitCode:{0}\n error output: {1}", exitCode, errorOutput);
          if (logger != null) logger.LogError(errorStr);

          string stepStr = "error output: " + process.StandardError.ReadToEnd();
          if (logger != null) logger.LogError(stepStr);
          errorStr += stepStr;

          stepStr = "Tried to run: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments;
          if (logger != null) logger.WriteLine(stepStr);
          errorStr += stepStr;
        }

        process.Close();
      }

      return errorStr;
    }

    private string GetBlastDbFileName(string mapSetId, bool exportProtein, string method = null) {
      // The returned path has no extension. It serves both as the FASTA file name and as the
      // makeblastdb input, from which the database files take their names. A null return means
      // that the database exists and should be skipped.
      string baseName = WwwBlastDao.GetBlastDbName(mapSetId, exportProtein, method);
      string fileName = Path.Combine(OutputDirectory, baseName);

      if (!OverwriteExistingFiles) {
        string outputfile = fileName + (exportProtein ? ".psq" : ".nsq");

        if (File.Exists(outputfile)) {
          Logger.LogMessage(LoggerMessageType.INFO, "   File " + outputfile + " exists, skip");
          return null; // exists
        }

        // Also detects a database split into volumes, whose first volume uses the ".00" name.
        outputfile = fileName + ".00" + (exportProtein ? ".psq" : ".nsq");

        if (File.Exists(outputfile)) {
          Logger.LogMessage(LoggerMessageType.INFO, "   File " + outputfile + " exists, skip");
          return null; // exists
        }
      }

      return fileName;
    }


    /// <summary>
    /// Returns number of genome sequences processed
    /// </summary>
    private int ExportGenomesToFastaFile(string fastaFileName, WwwMapSetItem mapSetItem) {
      // Returns 0 when there are no sequence maps, when a chunk fails to load, or when the written
      // length differs from the map length. ExportMapSet then deletes the partly written file.
      Logger.Log("Export genomes to fasta file " + fastaFileName);
      IList<WwwMapItem> mapItems = GetSequenceMaps(mapSetItem.MapSetId);

      if (mapItems.Count == 0) {
        Logger.Log(string.Format("   MapSet {0} has no sequence maps, skip", mapSetItem.MapSetId));
        return 0;
      }

      Logger.Log(string.Format("Map count: {0}", mapItems.Count));
      int processed = 0;

      using (StreamWriter destSW = new StreamWriter(fastaFileName)) {
        foreach (WwwMapItem mapItem in mapItems) {
          Logger.Log(string.Format("{0,4}/{1} Export sequence {2}, length {3:N0}",
                                   ++processed, mapItems.Count, GetDebugName(mapItem), mapItem.Length));

          int remaining = mapItem.Length;
          int size;
          int start = 0;
          bool firstFragment = true;

          // Reads each sequence in chunks of at most 60,000,000 bases, using inclusive intervals.
          // For example, a length of 130,000,000 gives [0,59999999], [60000000,119999999] and
          // [120000000,129999999], after which size becomes 0 and the loop ends.
          while ((size = Math.Min(remaining, 60000000)) > 0) {
            SequenceFragment sf = SequenceStore.GetSequenceFragment(mapItem.GenomeDnaId, new Interval(start, start + size - 1));

            // Any failed chunk aborts the whole mapset, not just this map.
            if (sf.Exception != null) {
              Logger.LogError("DNA loading error " + GetDebugName(mapItem) + ", " + sf.Exception.Message);
              Logger.LogError("Skip mapset:" + GetDebugName(mapSetItem));
              return 0;
            }

            // Only the first chunk gets the GenomeDnaId header, so all chunks form a single FASTA
            // record.
            WriteFasta(destSW, firstFragment ? mapItem.GenomeDnaId.ToString() : "", sf.Sequence);

            firstFragment = false;
            start += size;
            remaining -= size;
            GC.Collect(); // otherwise out of memory error
          }

          if (start != mapItem.Length) {
            Logger.LogMessage(LoggerMessageType.WARNING,
                              string.Format("The sequence length of {0} differs from map length:{1} != {2}", GetDebugName(mapItem), start, mapItem.Length));
            return 0;
          }
        } // foreach                
      }

      return processed;
    }


    public static List<Interval> CalculateDnaContigs(IEnumerable<Interval> annotsSpan, int padding = PADDING_FOR_CONTIGS) {
      // Sorts the spans by Left, turns each one to direct orientation, and merges a span into the
      // current contig when the gap from the contig's right end to the span's left end is below
      // padding. For example, with padding 10000, [100,500], [5000,6000] and [20000,21000] give
      // gaps of 4500 and 14000. The result is two contigs, [100,6000] and [20000,21000].
      // Overlapping spans have a negative gap and always merge. Empty input gives an empty list.
      List<Interval> res = new List<Interval>();

      var sortedSpans = annotsSpan
        .OrderBy(ano => ano.Left);

      Interval currentContig = new Interval();

      foreach (Interval span in sortedSpans) {
        Interval anoSpan = span;

        anoSpan = anoSpan.ToOri(ORI.DIR);

        if (currentContig.IsValid) {
          if (anoSpan.Left - currentContig.Right < padding) {
            // grow contig
            currentContig.GrowOri(anoSpan);
          }
          else {
            res.Add(currentContig);
            currentContig = (Interval) anoSpan.Clone();
          }
        }
        else {
          currentContig = anoSpan;
        }
      }

      // The last open contig is not added inside the loop, so it is added here.
      if (currentContig.IsValid) {
        res.Add(currentContig);
      }

      return res;
    }


    public static bool IsGoodProteinComplexity(string protein) {
      if (string.IsNullOrWhiteSpace(protein)) {
        return false;
      }

      // Rejects null, blank and short proteins before the complexity check runs. The complexity
      // value must be greater than 2 to pass.
      if (protein.Length < PROTEIN_TOO_SHORT) {
        return false;
      }

      double complexity = Seq.Complexity(protein);
      return complexity > 2;
    }


    public int ExportAnnotProteinToFastaFile(WwwMapSetItem mapSetItem, string fastaFileName, string method) {
      Logger.Log("Method: " + method);

      Logger.Log("Load gene models from mapset " + GetDebugName(mapSetItem) + "... ", false);

      // For methods other than CDS methods, only gene models whose CDS start and end are both
      // valid are kept.
      var annots = WwwQualaraDbAnnotDao
                   .GetAllAnnots(mapSetItem.MapSetId, method, true);

      if (!WwwQualaraDbAnnotDao.IsMethodCDS(method)) {
        annots = annots
                 .Where(an => an.CdsSpan != null && an.CdsSpan.IsStartValid && an.CdsSpan.IsEndValid)
                 .ToList();
      }

      Logger.Log(string.Format("Done, {0} gene models loaded", annots.Count));

      if (annots.Count == 0) {
        return 0;
      }

      Logger.LogMessage(LoggerMessageType.INFO, "Export proteins to fasta file " + fastaFileName);

      // Handles genes one genome sequence at a time. Each sequence has its own translation code
      // and contigs.
      List<NumId> dnaIds = annots.Select(a => a.GenomeDnaId).Distinct().ToList();

      int processed = 0;
      int size = 0;
      int entriesWithLowComplexity = 0;

      using (StreamWriter destSW = new StreamWriter(fastaFileName)) {
        foreach (NumId dnaId in dnaIds) {
          List<GeneCoords> anList = annots
                                    .Where(an => an.GenomeDnaId == dnaId)
                                    .ToList();

          // The sort by Left lets the inner loop stop early. Once a gene starts to the right of
          // the contig, every later gene does too.
          anList.Sort((x, y) => x.Span.Left - y.Span.Left);

          int code = WwwQualaraDbMapDao.GetMapTranslationCode(dnaId);

          // Contigs let one sequence read cover many nearby genes, instead of one read per gene.
          var contigs = CalculateDnaContigs(anList.Select(a => a.Span), PADDING_FOR_CONTIGS);
          contigs.Sort((x, y) => x.Left - y.Left);

          foreach (Interval contig in contigs) {
            // Negative starts are clamped to 0 before the read.
            if (contig.Start < 0) {
              contig.Start = 0;
            }

            // Any failed read or null sequence returns 0. ExportMapSet then skips makeblastdb for
            // this method.
            SequenceFragment fragment = SequenceStore.GetSequenceFragment(dnaId, contig);

            if (fragment.Exception != null) {
              Logger.LogError(string.Format("Could not read sequence for GENOME_DNA_ID:{0}, span:{1}, {2}", dnaId, contig, fragment.Exception.Message));
              return 0;
            }

            var seq = fragment.Sequence;

            if (seq == null) {
              Logger.LogError(string.Format("Could not read sequence for GENOME_DNA_ID:{0}, span:{1}", dnaId, contig));
              return 0;
            }

            // The loop starts from the first gene for each contig. Genes that belong to earlier
            // contigs fail the Contains test and are skipped.
            for (int i = 0; i < anList.Count; i++) {
              GeneCoords an = anList[i];

              Interval anSpan = an.Span.ToOri(ORI.DIR);

              if (an.Span.Left > contig.Right) {
                break;
              }

              if (!contig.Contains(anSpan) || an.CdsSpan == null || !an.CdsSpan.IsValid) {
                continue;
              }

              // Offsets are relative to the fetched contig. For example, with the contig starting
              // at 1000 and the gene at 1500, the gene's DNA starts at index 500 of seq.
              string dna = seq.Substring(anSpan.Start - contig.Start, anSpan.Length);

              // Genes on the reverse strand are passed through Dna.Complement before translation.
              if (!an.Span.IsDir) {
                dna = Dna.Complement(dna);
              }

              // The map's translation code is stored on the gene model so that ToProtein
              // translates with it.
              an.TranslationCode = code;
              string protein = an.ToProtein(dna, false);

              if (protein == null) {
                Logger.Log(String.Format("Could not translate to protein. Annot:{0}", an.GeneNo));
                continue;
              }

              if (!IsGoodProteinComplexity(protein)) {
                // do not put proteins with low-complexity
                entriesWithLowComplexity++;
                continue;
              }

              // Progress is printed on one line using "\r". The total is the count of loaded
              // models, so the final number can stay below it when genes are skipped.
              Logger.Log(string.Format("\r   Export proteins: {0}/{1} ", ++processed, annots.Count), false);

              string header = an.GeneNo.ToString(); //!!! do not use GetGeneSubject(annot.GeneNo, false)

              WriteFasta(destSW, header, protein);
              size += protein.Length;
            }
          }
        }

        if (entriesWithLowComplexity > 0) {
          Logger.LogMessage(LoggerMessageType.WARNING,
            string.Format("{0} proteins were skipped: they are too short (size <{1}) or have low complexity", entriesWithLowComplexity, PROTEIN_TOO_SHORT));
        }
      }

      Logger.LogMessage(LoggerMessageType.DEBUG, string.Format(" size:{0}", size), writeNewLine: false);
      Logger.LogMessage(LoggerMessageType.INFO, "");
      return processed;
    }


    public bool ExportMapSet(WwwMapSetItem mapSetItem, bool exportProtein, string method = null) {
      try {
        Logger.LogMessage(LoggerMessageType.INFO, "Start processing mapset " + GetDebugName(mapSetItem) + ", organism \"" + mapSetItem.OrganismName + "\"", null, true);
        CheckOutputDirectory();

        if (exportProtein) {
          // A null method means every method of the mapset. The list is materialized before the
          // loop.
          IEnumerable<string> methods = method == null ? WwwQualaraDbAnnotDao.GetAllMethods(mapSetItem.MapSetId).ToArray() : new[] {method};
          bool built = true;

          foreach (string m in methods) {
            // A null name means this method's database already exists and overwriting is off. That
            // method is skipped and does not count as a failure.
            string fileName = GetBlastDbFileName(mapSetItem.MapSetId.ToString(), true, m);

            if (fileName == null) {
              continue;
            }

            int processed = ExportAnnotProteinToFastaFile(mapSetItem, fileName, m);

            // When no protein was written, makeblastdb is not run, and the method is not counted
            // as failed.
            if (processed != 0) {
              string makeError = RunMakeblastdb(true, fileName,
                             mapSetItem.MapSetName + "_" + m,
                             BlastBinDirectory, OutputDirectory,
                             Logger);

              if (makeError != null) {
                built = false;
                continue;
              }

              // The FASTA file is removed only after a successful build.
              if (!KeepFasta) File.Delete(fileName);
            }
          }

          // A makeblastdb failure of one method yields false once the other methods are built.
          if (!built) {
            return false;
          }
        }
        else {
          string fileName = GetBlastDbFileName(mapSetItem.MapSetId.ToString(), false, null);

          if (fileName == null) {
            return false; // no need to process
          }

          // A non-empty FASTA file left by an earlier run, for example with KeepFasta set or after
          // a failed build, is reused instead of being exported again.
          if (File.Exists(fileName) && new FileInfo(fileName).Length > 0) {
            Logger.LogMessage(LoggerMessageType.INFO, "- Reusing file with sequences '" + fileName + "'");
          }
          else {
            int processed = ExportGenomesToFastaFile(fileName,
                                                     mapSetItem);

            if (processed == 0) { // error or no sequences loaded
              if (File.Exists(fileName)) File.Delete(fileName);
              return false;
            }
          }

          // A makeblastdb failure yields false and keeps the FASTA file.
          string makeError = RunMakeblastdb(false, fileName,
                         mapSetItem.MapSetName,
                         BlastBinDirectory, OutputDirectory,
                         Logger);

          if (makeError != null) {
            return false;
          }

          if (!KeepFasta)
            File.Delete(fileName);
        }

        return true;
      }
      catch (Exception ex) {
        // Every exception is caught here, so a bad mapset returns false and never stops the batch
        // loops below.
        Logger.LogMessage(LoggerMessageType.ERROR, "Map set "+ GetDebugName(mapSetItem) + " export error", ex);
        return false;
      }
    }


    public bool ExportMapSet(NumId mapSetId, bool exportProtein, string method = null) {
      // Looks the mapset up by id. An unknown id is logged and returns false.
      WwwMapSetItem mapSetItem = WwwQualaraDbMapDao.GetMapSetItem(mapSetId);

      if (mapSetItem == null) {
        Logger.LogMessage(LoggerMessageType.ERROR, string.Format("Map set {0} is not present", mapSetId));
        return false;
      }

      return ExportMapSet(mapSetItem, exportProtein, method);
    }


    public void ExportAllMapSets(bool exportProtein, string method = null) {
      // Results are ignored. Each mapset is exported on its own, and failures appear only in the
      // log.
      IEnumerable<WwwMapSetItem> mapSets = WwwQualaraDbMapDao.GetMapSetItemList(false);

      foreach (WwwMapSetItem mapSetItem in mapSets) {
        ExportMapSet(mapSetItem, exportProtein, method);
      }
    }


    public void ExportOrganism(NumId organismId, bool exportProtein, string method = null) {
      // Same as ExportAllMapSets, limited to the mapsets of one organism.
      IEnumerable<WwwMapSetItem> mapSets = WwwQualaraDbMapDao.GetMapSetItemsForOrganismId(organismId);

      foreach (WwwMapSetItem mapSetItem in mapSets) {
        ExportMapSet(mapSetItem, exportProtein, method);
      }
    }


    #region Upgrade
    //  Renames protein blast files of an annotation method to the file names of a new method name
    public static int RenameBlastpFiles(string blastDataDir, string oldMethod, string newMethod) {
      // Both method names are escaped the same way as in database file names, so the search
      // pattern and the replacement match the names on disk.
      string oldEscaped = WwwBlastDao.EscapeFileName(oldMethod);
      string newEscaped = WwwBlastDao.EscapeFileName(newMethod);

      string[] files = Directory.GetFiles(blastDataDir, "*" + oldEscaped + "_P*");

      foreach (string oldFileName in files) {
        string newFileName = oldFileName.Replace(oldEscaped, newEscaped);

        // Stops at the first name clash. Files already moved by then keep their new names.
        if (File.Exists(newFileName)) {
          throw new QualaraException("Cannot rename file " + oldFileName + " to " + newFileName + ": the file with name " + newFileName + " already exists");
        }

        File.Move(oldFileName, newFileName);
      }

      return files.Length;
    }

    #endregion

  } // end of WwwBlastDbExporter
}
