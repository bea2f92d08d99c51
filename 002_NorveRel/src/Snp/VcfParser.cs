/*
 * Reads a VCF file in two phases: a header pass, then a line-by-line pass over the data that
 * groups SNP calls by chromosome and sample. ParseHeader checks the file format, collects INFO and
 * contig metadata, and picks which sample columns to keep. ParseSnpLine, run on each data line,
 * depends on those kept columns. It caches where the GT and DP subfields sit in the FORMAT column
 * and passes each usable call to the Vcf model and the handler. When the chromosome changes, the
 * line is pushed back and the finished chromosome's SNP and coverage tiles are saved through the
 * handler, one sample at a time. Chromosomes must arrive in contiguous runs, because a name seen
 * before stops parsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using NorveRel.SnpModels;
using Qualara.IO;
using Qualara.Collections.Generic;
using Dao.Ngs;
using JetBrains.Annotations;
using Qualara.Common.ByteString;
using Qualara.Threading;
using Qualara.Db;

namespace NorveRel.Snp {

    public class VcfParser {
        #region parsing a VCF snp line
        /// <summary>
        /// These are the fixed VCF columns CHROM through INFO. A data line with fewer columns is
        /// rejected.
        /// </summary>
        private const int NREQUIRED_COLS = 8;
        
        /// <summary>
        /// The separator tables are 256-entry lookups indexed by byte value. A byte splits a field
        /// when its entry is true.
        /// </summary>
        private static readonly bool[] COMMA_SEPARATORS = new bool[256];

        private static readonly bool[] SLASH_SEPARATORS = new bool[256];

        private static readonly bool[] TAB_SEPARATORS = new bool[256];

        /// <summary>
        /// This is the chromosome whose calls are being collected now. It is empty until the first
        /// data line is seen.
        /// </summary>
        private string currentChromName;

        /// <summary>
        /// Set by ParseSnpLine when a line names a different chromosome. It becomes current only
        /// after the finished chromosome is saved.
        /// </summary>
        private string nextChromName;

        /// <summary>
        /// Every chromosome name seen so far. A second run of the same name is treated as out of
        /// order.
        /// </summary>
        private readonly HashSet<string> parsedChroms;

        /// <summary>
        /// Zero-based column positions of the kept samples, in file order, filled while the #CHROM
        /// line is parsed.
        /// </summary>
        private IList<int> sampleIdColumnIndices;

        static VcfParser() {
            COMMA_SEPARATORS[','] = true;
            SLASH_SEPARATORS['/'] = true;
            SLASH_SEPARATORS['|'] = true;
            TAB_SEPARATORS['\t'] = true;
        }
        #endregion

        /// <summary>
        /// Tells the reading loop what a data line meant. A line of a new chromosome returns
        /// NextChrom without being parsed, and any caught failure returns Error.
        /// </summary>
        public enum ParseResult {
            StillInBlock,

            NextChrom,

            NextBlock,

            Error
        }

        public Vcf Vcf { get; private set; }

        public readonly IVcfParseHandler Handler;

        public long ProgressReportIntervalMillis { get; set; }

        public VcfParser(IVcfParseHandler handler) {
            // With this default, progress is sent to the status at most about every 750 ms. The
            // check only runs every PROGRESS_LINE_COUNT lines.
            this.ProgressReportIntervalMillis = 750;
            this.Vcf = new Vcf() ;

            this.Handler = handler;
            this.parsedChroms = new HashSet<string>();
            this.sampleIdColumnIndices = new List<int>();
        }

        #region parse header
        /// <summary>
        /// Read the header of a VCF file
        /// </summary>
        /// <returns><code>true</code> if successful</returns>
        public bool ParseHeader(ILineReader<ByteString> f, IList<string> includedSampleIds = null,
                                IList<string> excludedSampleIds = null) {
            const string msg = "The file is not a VCF file with format v4.0 or v4.1 or v4.2. " +
                               "The first line should start with ##fileformat=";

            // Only the very first line is checked for the format tag. Later lines are trimmed and
            // blank ones skipped.
            var first = true;
            while (f.ReadLine() != null) {
                if (first) {
                    first = false;
                    if (!f.Line.StartsWith("##fileformat=VCFv4.0") &&
                        !f.Line.StartsWith("##fileformat=VCFv4.1") &&
                        !f.Line.StartsWith("##fileformat=VCFv4.2") &&
                        !f.Line.StartsWith("##fileformat=VCFv4.3")) {
                        throw new FormatException(msg);
                    }

                    // The stored format keeps the text after the tag, for example "VCFv4.2".
                    Vcf.FileFormat = f.Line.Substring("##fileformat=".Length).ToString();
                    continue;
                }

                var txt = f.Line.Trim();
                if (txt.Length == 0) {
                    continue;
                }

                // Reaching the #CHROM line ends the header. It returns true and notifies the
                // handler only when at least one sample column was kept, and false otherwise.
                if (txt.StartsWith("#CHROM")) {
                    Vcf.SampleIds = ParseSampleIdsLine(txt, includedSampleIds, excludedSampleIds);
                    if (Vcf.SampleIds != null) {
                        Handler.GotHeader(Vcf.FileFormat, Vcf.SampleIds, Vcf.Contigs, Vcf.Infos);
                        return true;
                    }
                    return false;
                }
                
                if (txt.StartsWith("##")) {
                    // A malformed meta line is ignored unless it is a FILTER, INFO or FORMAT line,
                    // in which case the exception is rethrown to the caller.
                    try {
                        var kvp = SplitKeyValue(txt.Substring(2).Trim());
                        if (kvp.Key == "INFO") {
                            Vcf.Infos.Add(ParseInfo(kvp.Value));
                        } else if (kvp.Key == "contig") {
                            Vcf.Contigs.Add(ParseContig(kvp.Value));
                        }
                    } catch (Exception) {
                        if (txt.StartsWith("##FILTER") || txt.StartsWith("##INFO") || txt.StartsWith("##FORMAT")) {
                            throw;
                        }
                    }
                }
            }

            // The file ended without a #CHROM line, so there is no usable header.
            return false;
        }

        /// <summary>
        /// Continue reading a previously opened file; stop at the first line lesser
        /// that starts the SNPs (i.e. returns false if the file doesn't have SNPs).
        /// EOF of the file passed.
        /// </summary>
        /// <param name="f">The file to be read until we find SNPs.</param>
        /// <returns>true if the file has SNPs.</returns>
        public bool SkipToSNPs(ILineReader<ByteString> f) {
            // Leaves the reader just past the #CHROM line, so the next ReadLine returns the first
            // data line.
            while (f.ReadLine() != null) {
                if (f.Line.Trim().StartsWith("#CHROM")) {
                    return true;
                }
            }
            return false;
        }
        #endregion

        public bool CreateTilesWhileReadingFile(IFileSource fs, string vcfPath, ref List<string> contigs, ICancellableTask status) {
            // This overload hands the whole job to VcfTiler and adds each chromosome it found to
            // contigs. It returns true once MakeTiles returns.
            var tiler = new VcfTiler(VcfFileDao.VcfRootDir, status);
            tiler.PrepareDirectoryForTiles(vcfPath, true);
            tiler.MakeTiles(fs, vcfPath);
            foreach (var ch in tiler.AllChromOrderNos.Keys) {
                contigs.Add(ch.ToString());
            }
            return true;
        }

        /// <summary>
        /// The reader must not already be past the #CHROM line, since SkipToSNPs reads forward to
        /// it. Sample columns come from an earlier ParseHeader call on this parser.
        /// </summary>
        public bool CreateTilesWhileReadingFile(ILineReader<ByteString> f, IFileSource fs, IDictionary<string, VcfContigPairs> pairs, ICancellableTask status) {
            int pct = 0;

            SkipToSNPs(f);

            var watch = new Stopwatch();
            watch.Start();
            while (f.ReadLine() != null) {
                var txt = f.Line.Trim();
                if (txt.Length == 0) {
                    continue;
                }

                // The result is checked below only for NextChrom, so a line that comes back as
                // Error is dropped and reading goes on.
                var parseResult = ParseSnpLine(txt, f.LineNumber, pct, status);

                // Cancellation and file progress are polled once every 10,000 lines rather than on
                // every line.
                if (f.LineNumber % PROGRESS_LINE_COUNT == 0) {
                    if (status.IsCancelled()) {
                        status.Progress = ParseProgress.SignalCancelled();
                        return false;
                    }

                    pct = CalculateProgress(fs);
                    if (watch.ElapsedMilliseconds > ProgressReportIntervalMillis) {
                        status.Progress = ParseProgress.Signal(pct, f.LineNumber);
                        watch.Restart();
                    }
                }

                // Of the four results, only NextChrom gets past this test.
                if (parseResult != ParseResult.StillInBlock && parseResult == ParseResult.NextChrom) {
                    // The line is pushed back so that it is parsed again after currentChromName
                    // switches, and its calls land under the new chromosome instead of being lost.
                    f.UnReadLine();
                    pct = CalculateProgress(fs);
                    if (!SaveChromosomeTiles(currentChromName, Vcf, f.LineNumber, pct, status)) {
                        return false;
                    }
                    currentChromName = nextChromName;
                }
            }
            
            watch.Stop();

            // Saves the last chromosome, which no later NextChrom line closes. Its return value is
            // not checked, but cancellation is tested right after.
            if (!string.IsNullOrEmpty(currentChromName)) {
                SaveChromosomeTiles(currentChromName, Vcf, f.LineNumber, pct, status);
            }

            if (status.IsCancelled()) {
                status.Progress = ParseProgress.SignalCancelled();
                return false;
            }

            // Removal of empty pairs runs only after the last chromosome is saved and the run was
            // not cancelled.
            Handler.DeleteEmptyPairs();
            
            status.Progress = ParseProgress.SignalComplete(true);
            return true;
        }

        private const int PROGRESS_LINE_COUNT = 10000;

        /// <summary>
        /// These are the expected FORMAT prefixes for genotype and depth. The parser below compares
        /// bytes directly rather than using them.
        /// </summary>
        private static ByteString GTstring = new ByteString("GT:");
        private static ByteString DPstring = new ByteString("DP:");

        /// <summary>
        /// ParseSampleIdsLine divides this by the number of kept samples. For example, 4 samples
        /// give 640,000 / 4 = 160,000.
        /// </summary>
        private int minimumBlockSize = 640 * 1000;
        /// <summary>
        /// The cached offsets and field indexes start at the layout "GT:DP": GT at offset 0 and
        /// field 0, DP at offset 3 and field 1. They are searched for again only when a line's
        /// FORMAT does not match the cache.
        /// </summary>
        private int gtOffset;
        private int dpOffset = 3;
        private int gtFieldIndex;
        private int dpFieldIndex = 1;

        /// <summary>
        /// Saves every kept sample's SNP tiles and then its coverage tiles for one chromosome. Each
        /// is cleared from memory once saved. It returns false as soon as cancellation is seen.
        /// </summary>
        private bool SaveChromosomeTiles(string chromName, Vcf vcf, int lineNumber, int pct, ICancellableTask status) {
            if (status.IsCancelled()) {
                status.Progress = ParseProgress.SignalCancelled();
                return false;
            }

            var msg = $"Preparing to save tiles for {chromName}...";
            status.Progress = ParseProgress.Signal(pct, lineNumber, msg);

            int numSnp = 0;

            VcfContigPairs pair;
            try {
                // Pair ids for the chromosome are created through the handler only once and cached
                // in AllPairs. A later save of the same name reuses them.
                if (!vcf.AllPairs.TryGetValue(chromName, out pair)) {
                    pair = new VcfContigPairs(chromName);
                    var handlerPairIds = Handler.CreatePairs(chromName, vcf.OrderToDnaLibId);
                    pair.PairIds.AddRange(handlerPairIds);
                    vcf.AllPairs[chromName] = pair;
                }
            } catch (KeyNotFoundException) {
                // When the lookup or creation throws KeyNotFoundException, a pair built from the
                // chromosome name is registered in Contigs instead.
                pair = new VcfContigPairs(chromName, 0, 0);
                vcf.Contigs.Add(pair);
            }

            if (status.IsCancelled()) {
                status.Progress = ParseProgress.SignalCancelled();
                return false;
            }
            
            for (int sampleNo = 0; sampleNo < Vcf.SampleIds.Count; ++sampleNo) {
                if (!pair.PairIds.Any()) {
                    continue;
                }

                // The sample's order number is mapped to its DNA library id, and that id indexes
                // the pair ids. A negative pair id means the sample has nothing to store.
                long pairId = pair.PairIds[Vcf.OrderToDnaLibId[sampleNo]];
                if (pairId < 0) {
                    continue;
                }

                var snpTiles = vcf.GetSnpTiles(chromName, sampleNo);
                foreach (var tile in snpTiles) {
                    var snpCount = tile.SnpCount;
                    if (status.IsCancelled()) {
                        status.Progress = ParseProgress.SignalCancelled();
                        return false;
                    }

                    msg = $"Encoded {numSnp:N0} SNPs for {chromName} #{sampleNo}, nuc {tile.TileStart + 1:N0}";
                    status.Progress = ParseProgress.Signal(pct, lineNumber, msg);
                    Handler.SaveSnpTile(pairId, snpCount, tile);
                    // The SNP count is added to both the chromosome's total and the running total
                    // used in the progress text.
                    pair.SnpCount += snpCount;
                    numSnp += snpCount;

                    status.Progress = ParseProgress.SignalContigUpdated(pct, chromName, snpCount, msg);
                }

                // The SNP tiles and then the coverage tiles are cleared as soon as each set is
                // saved, and a collection is forced. This keeps only one sample's tiles of one
                // chromosome in memory at a time.
                Vcf.ClearSnpTiles(chromName, sampleNo);

                msg = $"Encoding coverage for {chromName} #{sampleNo}...";
                status.Progress = ParseProgress.Signal(pct, lineNumber, msg);

                var coverageTiles = vcf.GetCoverageTiles(chromName, sampleNo);
                foreach (var tile in coverageTiles) {
                    if (status.IsCancelled()) {
                        status.Progress = ParseProgress.SignalCancelled();
                        return false;
                    }

                    Handler.SaveCoverageTile(pairId, chromName, sampleNo, tile);
                }

                status.Progress = ParseProgress.Signal(pct, lineNumber, "Done encoding coverage for " + chromName);

                Vcf.ClearCoverageTiles(chromName, sampleNo);
                GC.Collect();
            }

            // The handler is closed after each chromosome, not only at the end of the file.
            Handler.Close();
            return true;
        }

        private int CalculateProgress(IFileSource fs) {
            // Turns the source's fractional progress into a whole percent. For example, 0.425
            // gives 42.
            return (int)(100.0f * fs.GetCurrentFileProgress());
        }

        /// <summary>
        /// Parse an SNP data line from a VCF file
        /// </summary>
        /// <param name="line">an SNP data line</param>
        /// <param name="lineNo">line number, 0 is the first line</param>
        /// <param name="pct">0-100 file parse completion</param>
        /// <param name="status">user status monitor</param>
        public ParseResult ParseSnpLine(ByteString line, int lineNo = 0, int pct = 0, ICancellableTask status = null) {
            var chromOutOfOrder = false;
            try {
                // The column indices split the line into fields (tab-separated per VCF). idxs[k]
                // gives the start and length of field k in the shared buffer buf.
                var idxs = line.SplitToIndices();
                var buf = line.GetBuffer();
                if (idxs.Length < NREQUIRED_COLS) {
                    throw new FormatException("SNP line does not have all necessary columns");
                }

                var lowCoverage = false;

                var chromName = new ByteString(line, idxs[0]);
                var posStr = new ByteString(line, idxs[1]);
                var refCodeStr = new ByteString(line, idxs[3]);
                var altCodesStr = new ByteString(line, idxs[4]);
                // The ALT alleles are split on commas, so allele number n in a genotype maps to
                // altCodes[n - 1].
                var altCodes = altCodesStr.Split(COMMA_SEPARATORS);

                int pos;
                try {
                    pos = posStr.ToInt32();
                } catch (FormatException e) {
                    throw new FormatException($"LineNo:{lineNo}\n{e.Message}");
                } //pos is 1-based in the file
                pos--; // pos gets translated to 0-based

                // organize blocks
                if (string.IsNullOrEmpty(currentChromName)) {
                    // first time ever
                    currentChromName = chromName.ToString();
                    parsedChroms.Add(currentChromName);
                } else if (chromName != currentChromName) {
                    nextChromName = chromName.ToString();
                    if (!parsedChroms.Add(nextChromName)) {
                        // The flag lets this FormatException get past the catch filter at the end,
                        // so out-of-order input stops the whole parse instead of coming back as
                        // Error.
                        chromOutOfOrder = true;
                        throw new FormatException($"Line {lineNo:N0}: chromosomes out of order; cannot proceed.");
                    }
                    // The line is not parsed here. The caller saves the current chromosome, pushes
                    // the line back, and it is parsed again under the new name.
                    return ParseResult.NextChrom;
                }

                // Make sure we are looking at the genotype samples and not nocalls for a line
                if (idxs.Length > 8) {
                    var gtfi = idxs[8].Pos;
                    // First tries the cached GT offset. For "GT:AD" at offset 0 it matches at once
                    // and no search is done.
                    var gtPos = gtfi + gtOffset;
                    if (gtPos + 1 >= line.Length) {
                        throw new FormatException("Cannot find GT: field");
                    }

                    var szgts = buf[gtPos] == 'G' && buf[gtPos + 1] == 'T';

                    if (!szgts) {
                        gtOffset = -1;
                        // gtFieldIndex is reset before this search and counts the fields before GT.
                        gtFieldIndex = 0;
                        // Searches FORMAT for "GT" while counting colons, so gtFieldIndex becomes
                        // GT's position among the subfields. For "AD:GT:DP" one colon comes before
                        // the match, giving offset 3 and field 1.
                        for (var i = 0; i < idxs[8].Length - 2; i++) {
                            if (line[gtfi + i] == 'G' && buf[gtfi + i + 1] == 'T') {
                                gtOffset = i;
                                break;
                            }

                            if (buf[gtfi + i] == ':') {
                                gtFieldIndex++;
                            }
                        }

                        if (gtOffset == -1) {
                            throw new FormatException($"No GT: field in the format for a SNP: {idxs[8]}");
                        }
                    }

                    // check for coverage data
                    var dpPos = idxs[8].Pos + dpOffset;
                    if (dpPos + 1 < line.Length) {
                        if (buf[dpPos] == 'D' && buf[dpPos + 1] == 'P') {
                            // lowCoverage only marks that a DP subfield was found, so a depth is
                            // read for each sample. When the line is too short to test, it stays
                            // false.
                            lowCoverage = true;
                        } else {
                            dpOffset = -1;
                            dpFieldIndex = 0;
                            for (var i = 0; i <= idxs[8].Length - 2; i++) {
                                if (buf[gtfi + i] == 'D' && buf[gtfi + i + 1] == 'P') {
                                    if (i == 0 || buf[gtfi + i - 1] == ':') {
                                        if (i == idxs[8].Length - 2 || buf[gtfi + i + 2] == ':') {
                                            dpOffset = i;
                                            break;
                                        }
                                    }
                                }

                                if (buf[gtfi + i] == ':') {
                                    dpFieldIndex++;
                                }
                            }

                            if (dpOffset > -1) {
                                lowCoverage = true;
                            }
                        }
                    }

                    // may holds whether the previous recorded sample on this line raised a
                    // warning. Passing !may means a warning is shown only if the one before it had
                    // none.
                    var may = false;
                    var genotypeOrderNo = -1;
                    // genotypeOrderNo counts kept samples in order and is the genotype order number handed on,
                    // not the column number.
                    foreach (var i in sampleIdColumnIndices) {
                        genotypeOrderNo++;
                        // Each kept sample's column is split on ':' and picked apart by the cached
                        // field indexes. A genotype starting with '.' is a no-call and is skipped.
                        var items = new ByteString(line, idxs[i]).Split((byte) ':');
                        var gt = items[gtFieldIndex];
                        if (gt[0] == '.') {
                            continue;
                        }

                        var sgt = gt.GetBuffer();
                        var snp = new VcfSnp {Pos = pos};

                        var j = 0;
                        var allele1 = -1;
                        // Reads allele1 as a decimal number. A leading '0' ends after one digit.
                        // Otherwise digits are read up to the first non-digit, so "10/2" gives 10,
                        // and a leading '.' leaves -1.
                        if (sgt[j] == '0') {
                            allele1 = 0;
                            ++j; // in case of 0/0 its one char hence the ++j
                        } else if (sgt[j] != '.') {
                            allele1 = sgt[j++] - '0';
                            for (; j < sgt.Length; j++) {
                                // in case of 10/2
                                var z = sgt[j] - '0';
                                if (z < 0 || z > 9) {
                                    break;
                                }
                                allele1 = allele1 * 10 + z;
                            }
                        }

                        var sep = false;
                        var allele2 = -1; // if(gt1==gt2) then allele1==allele2
                        // Skips ahead to the first '/' or '|' and reads the next number as
                        // allele2. For "1/2" this gives allele2 = 2. A haploid "1" or a missing
                        // second allele "1/." leaves -1.
                        for (var k = j; k < gt.Length; k++) {
                            if (!sep) {
                                if (sgt[k] == '/' || sgt[k] == '|') {
                                    sep = true;
                                }
                            } else if (sgt[k] != '.') {
                                allele2 = sgt[k] - '0';
                                k++;
                                for (; k < sgt.Length; k++) {
                                    var z = sgt[k] - '0';
                                    if (z < 0 || z > 9) {
                                        break;
                                    }

                                    allele2 = allele2 * 10 + z;
                                }

                                break;
                            }
                        }

                        if (lowCoverage) {
                            // Reads the leading digits of the DP subfield as a read count, so "23"
                            // gives 23. It stops at the first non-digit, and the count is stored
                            // in the form SnpDao.EncodeReadCount returns.
                            var coverages = items[dpFieldIndex].GetBuffer();
                            var l = 0;
                            var ch = coverages[l++];
                            var coverage = 0;
                            while (ch >= '0' && ch <= '9') {
                                var z = ch - '0';
                                coverage = coverage * 10 + z;
                                if (l >= coverages.Length) {
                                    break;
                                }
                                ch = coverages[l++];
                            }

                            snp.LogCoverage = SnpDao.EncodeReadCount(coverage);
                        }

                        // we have both gts, there is a snp
                        if (allele2 != -1)
                        {
                            // both alleles have similar snp
                            if (allele1 == allele2)
                            {
                                // For a homozygous call only Var1 is set. Allele 0 means the REF
                                // sequence, and n means the n-th ALT.
                                snp.Var2 = null;
                                if (allele1 == 0)
                                {
                                    snp.Var1 = refCodeStr;
                                    snp.IsRef = true;
                                }
                                else
                                {
                                    snp.Var1 = altCodes[allele1 - 1];
                                }
                            }
                            else
                            { // alleles are different
                                snp.IsRef = false;
                                snp.Var1 = allele1 == 0 ? refCodeStr : altCodes[allele1 - 1];
                                snp.Var2 = allele2 == 0 ? refCodeStr : altCodes[allele2 - 1];
                            }
                            // Because && binds tighter than ||, a call is kept when it is a
                            // reference call, or when REF and both variants are at most one base
                            // long. Longer calls such as insertions are dropped.
                            if (snp.IsRef || refCodeStr.Length <= 1 && snp.Var1Length <= 1 && snp.Var2Length <= 1)
                            {
                                may = AddContigSnp(Vcf, currentChromName, genotypeOrderNo, snp, pct, lineNo, !may, status);
                            }
                        }
                        else {
                            // A single allele is kept under the same length rule, with Var2 left
                            // unset.
                            snp.IsRef = allele1 == 0;
                            if (allele1 != -1) {
                                snp.Var1 = allele1 == 0 ? refCodeStr : altCodes[allele1 - 1];
                                if (snp.IsRef || refCodeStr.Length <= 1 && snp.Var1Length <= 1 && snp.Var2Length <= 1) {
                                    may = AddContigSnp(Vcf, currentChromName, genotypeOrderNo, snp, pct, lineNo, !may, status);
                                }
                            }
                        }
                    }
                }
            } catch when (!chromOutOfOrder) {
                // Any other failure, including a bad position or a missing GT field, makes only
                // this line return Error.
                return ParseResult.Error;
            }

            return ParseResult.StillInBlock;
        }

        /// <summary>
        /// Stores the call in the Vcf model and always forwards it to the handler with any warning.
        /// A warning is given a line number and sent to the status only when a status is present,
        /// and to the status only when doWarn is set.
        /// </summary>
        private bool AddContigSnp(Vcf vcf, string chromName, int genotypeOrderNo, VcfSnp snp, int pct, int lineNo, bool doWarn, ICancellableTask status) {
            var w = vcf.AddContigSnp(chromName, genotypeOrderNo, snp);
            var doesHaveWarning = w != null;
            if (w != null && status != null) {
                w.LineNo = lineNo;
                if (doWarn) {
                    status.Progress = ParseProgress.SignalWarning(pct, w);
                }
            }
            Handler.GotSnpLine(genotypeOrderNo, snp, w);
            return doesHaveWarning;
        }

        #region parse header

        /// <summary>
        /// Parsed only the sample id line 
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [CanBeNull]
        private IList<string> ParseSampleIdsLine(ByteString line, IList<string> includedSampleIds = null, IList<string> excludedSampleIds = null) {
            // The first eight header columns must match the fixed VCF names exactly, or a
            // FormatException is thrown. Sample names start at column index 9, after FORMAT.
            var split = line.Split(TAB_SEPARATORS);
            const string CHROM = "#CHROM",
                         POS = "POS",
                         ID = "ID",
                         REF = "REF",
                         ALT = "ALT",
                         QUAL = "QUAL",
                         FILTER = "FILTER",
                         INFO = "INFO";

            if (split.Length >= 8) {
                var names = new[] { CHROM, POS, ID, REF, ALT, QUAL, FILTER, INFO };
                for (int i = 0; i < names.Length; i++) {
                    CheckName(split[i].ToString(), names[i]);
                }
            }

            if (split.Length > 8 && split[8] == "FORMAT") {
#region filters
                var list = new List<string>();
                for (int i=9; i< split.Length; ++i) {
                    var id = split[i].ToString();
                    // With no include list, every sample not excluded is kept. With one, a sample
                    // must be included and not excluded. Each kept name's column index is recorded
                    // in step with the returned list.
                    if (includedSampleIds == null) {
                        if (excludedSampleIds == null || !excludedSampleIds.Contains(id)) {
                            list.Add(id);
                            sampleIdColumnIndices.Add(i);
                        }
                    } else {
                        if (includedSampleIds.Contains(id)) {
                            if (excludedSampleIds == null || !excludedSampleIds.Contains(id)) {
                                list.Add(id);
                                sampleIdColumnIndices.Add(i);
                            }
                        }
                    }
                }

                // Returns null when there is no FORMAT column or no sample survives the filters.
                // ParseHeader then returns false.
                if (sampleIdColumnIndices.Count==0) {
                    return null;
                }
#endregion
                minimumBlockSize /= sampleIdColumnIndices.Count;
                return list;
            }
            return null;
        }

        private static void CheckName(string colName, string correctName) {
            if (colName != correctName) {
                throw new FormatException($"No {correctName} column in the header");
            }
        }

        private const string ID_KEY = "ID";

        /// <summary>
        /// Matches comma-separated key=value pairs where the value is bare or double-quoted. Quoted
        /// values may contain commas, such as Description="a, b".
        /// </summary>
        private static readonly Regex RX_INFO = new Regex(@"(((?<key>[^=""]+)[\s]*=[\s]*(?<value>[^,""]+))|((?<key2>[^=""]+)[\s]*=[\s]*""(?<value2>[^""]+)""))[\s]*,?", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        private static VcfInfo ParseInfo([NotNull] ByteString value) {
            var info = new VcfInfo();

            var matchLine = RX_INFO.Match(value.ToString());

            // Walks the pairs only until the ID key is found. For
            // ID=DP,Number=1,Description="Depth" this sets Id to "DP". Without an ID key, Id stays
            // unset.
            while (matchLine.Success) {
                string key = null;
                string line = null;
                if (matchLine.Groups["key"].Success) {
                    key = matchLine.Groups["key"].Value;
                    line = matchLine.Groups["value"].Value;
                } else if (matchLine.Groups["key2"].Success) {
                    key = matchLine.Groups["key2"].Value;
                    line = matchLine.Groups["value2"].Value;
                }

                if (Equals(ID_KEY, key)) {
                    info.Id = line;
                    break;
                }

                matchLine = matchLine.NextMatch();
            }

            return info;
        }

        static VcfContigPairs ParseContig(ByteString value) {
            string id = null;
            int length = 0;
            string species = null;
            string url = null;

            // Splits on every comma. A quoted value that contains a comma would be cut in two,
            // with the second piece sent to SplitKeyValue on its own.
            var split = value.Split(COMMA_SEPARATORS);
            foreach (var item in split) {
                var kvp = SplitKeyValue(item);
                if (kvp.Key == ID_KEY) {
                    id = kvp.Value.ToString();
                } else if (kvp.Key == "length") {
                    int parsedLength;
                    if (int.TryParse(kvp.Value.ToString(), out parsedLength)) {
                        length = parsedLength;
                    } else {
                        Trace.TraceError("Contig length is not a number");
                        // A length that is not a number is recorded as -1 and traced, rather than
                        // failing the header.
                        length = -1;
                    }
                } else if (kvp.Key == "species") {
                    species = kvp.Value.ToString().Replace("\"", "");
                } else if (kvp.Key == "URL") {
                    url = kvp.Value.ToString();
                }
            }

            return new VcfContigPairs(id, 0, length, species, url);
        }

        static KeyValuePair<ByteString, ByteString> SplitKeyValue([NotNull] ByteString line) {
            // Splits at the first '=' and then strips one pair of enclosing angle brackets.
            // "INFO=<ID=DP,Number=1>" gives key INFO and value "ID=DP,Number=1". With no '=', or
            // one at position 0, an exception is thrown.
            int i = line.IndexOf('=');
            // odd results are expected when there are more then one = in the line
            if (i > 0) {
                var key = line.Substring(0, i);
                var val = line.Substring(i + 1);

                if (val.StartsWith("<") && val.EndsWith(">")) {
                    val = val.Substring(1, val.Length - 2);
                }

                return new KeyValuePair<ByteString, ByteString>(key, val);
            }

            throw new Exception((string)((ByteString)"Malformed key-value:" + line));
        }

        /// <summary>
        /// This is the string version of the same split, used by ParseInfo's caller path to give
        /// string keys and values. It has the same first-'=' and bracket rules.
        /// </summary>
        static KeyValuePair<string, string> SplitKeyValue([NotNull] string line) {
            int i = line.IndexOf('=');
            if (i > 0) {
                var key = line.Substring(0, i);
                var val = line.Substring(i + 1);

                if (val.StartsWith("<") && val.EndsWith(">")) {
                    val = val.Substring(1, val.Length - 2);
                }

                return new KeyValuePair<string, string>(key, val);
            }

            throw new Exception("Wrongly formed key-value:" + line);
        }

        #endregion
    }
}
