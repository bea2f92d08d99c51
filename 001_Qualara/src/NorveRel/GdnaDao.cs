/*
 * Moves genome DNA between the database and memory: it reads contig slices from genome_dna_vw,
 * cuts an in-memory Dna into overlapping pieces or intervals, and streams FASTA sequence lines
 * into the CLOB of a new genome_dna_vw or GDNA row. Cut and CutGdnaIntervals split the sequence at
 * runs of more than SPACERSIZE Ns and pass each stretch to SliceFragment or SliceInterval for
 * windowing. The FASTA inserts create the row with an empty CLOB, buffer lines in memory and flush
 * them through DumpDnaBuffer. It also stores GenBank features and chromosomes and merges padded
 * annotation spans into contigs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.IO;

namespace NorveRel {

    public class GdnaDao {
        /// <summary>
        /// Process-wide map shared by all callers; ClearCache empties it and CacheCount reports its
        /// size.
        /// </summary>
        private static readonly IDictionary<NumId, Gdna> cache = new Dictionary<NumId, Gdna>();
        private static readonly QualaraDictionary<NumId, bool> cacheContig = new QualaraDictionary<NumId, bool>();
        public const int SPACERSIZE = 50;
        /// <summary>
        /// Flush threshold for the FASTA inserts: once more than this many sequence characters are
        /// pending, they are written to the CLOB and the buffer is replaced.
        /// </summary>
        private const int SEQ_BUF_SIZE = 10000000;

        /// <summary>
        /// Returns iv.Length characters starting at iv.Left, passed through Dna.Complement when the
        /// interval is on the OPP strand; null when the genome_dna row does not exist.
        /// </summary>
        public static string LoadOrientedGenomeDnaFragment(QualaraDb db, NumId genomeDnaId, Interval iv) {
            string seq = LoadContigFragment(db, genomeDnaId, iv.Left, iv.Length);
            if (seq == null) {
                return null;
            }
            if (iv.Ori == ORI.OPP) {
                return Dna.Complement(seq);
            }
            return seq;
        }

        public static string LoadContigFragment(QualaraDb db, NumId genomeDnaId, int startPos, int length) {
            // Reads only the requested slice of the seq column through GetSubstring rather than
            // the whole sequence; startPos and length are handed over unchanged.
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, "select seq from genome_dna_vw where genome_dna_id=:genomeDnaId", "genomeDnaId", genomeDnaId)) {
                // A missing row for the id gives null instead of an exception.
                if (!rs.MoveNext()) {
                    return null;
                }
                return rs.GetSubstring(0, startPos, length);
            }
        }

        public static void ClearCache() {
            cache.Clear();
        }

        public static int CacheCount {
            get {
                return cache.Count;
            }
        }

        /// <summary>
        /// Defaults: 200000-character pieces with 20000 overlap, discarding pieces not longer than
        /// minGdnaSize.
        /// </summary>
        public static IList<Gdna> Cut(Dna dna, int minGdnaSize) {
            return Cut(dna, minGdnaSize, 200000, 20000, minGdnaSize);
        }

        public static IList<Gdna> Cut(Dna dna, int minGdnaSize, int discardGdnaThreshold) {
            return Cut(dna, minGdnaSize, 200000, 20000, discardGdnaThreshold);
        }

        /// <summary>
        /// The discard threshold defaults to minGdnaSize.
        /// </summary>
        public static IList<Gdna> Cut(Dna dna, int minGdnaSize, int maxGdnaSize, int overlap) {
            return Cut(dna, minGdnaSize, maxGdnaSize, overlap, minGdnaSize);
        }

        /// <summary>
        /// Splits dna at every run of more than SPACERSIZE N or n characters and windows each
        /// stretch between runs with SliceFragment, appending the pieces in order; runs of
        /// SPACERSIZE or fewer Ns stay inside a stretch. Example: bases at 0..99, 60 Ns at
        /// 100..159, bases from 160: the first N sets fragEnd to 99, and at 160 the count 60
        /// exceeds 50, so 0..99 is sliced and the next stretch starts at 160.
        /// </summary>
        public static IList<Gdna> Cut(Dna dna, int minGdnaSize, int maxGdnaSize, int overlap, int gdnaDiscardThreshold) {
            IList<Gdna> retList = new List<Gdna>();
            int nCount = 0;
            int fragStart = 0;
            int fragEnd = -1;
            for (int i = 0; i < dna.Length; i++) {
                char ch = dna.SeqBuf[i];
                if (ch == 'n' || ch == 'N') {
                    nCount++;
                    if (nCount == 1) {
                        // Only the first N of a run marks where the current stretch would end; if
                        // the run turns out to be short, a later run or the final step overwrites
                        // fragEnd.
                        fragEnd = i - 1;
                    }
                }
                else {
                    // The stretch is closed only here, at the first base after a run longer than
                    // SPACERSIZE, and the new stretch begins at this base; a long run at the very
                    // start gives the stretch 0..-1, which has length 0.
                    if (nCount > SPACERSIZE) {
                        SliceFragment(dna, retList, fragStart, fragEnd, minGdnaSize, maxGdnaSize, overlap, gdnaDiscardThreshold);
                        fragStart = i;
                    }
                    nCount = 0;
                }
            }
            // Trailing Ns of any count are dropped from the last stretch, since nCount still holds
            // the length of the final run.
            fragEnd = dna.Length - 1 - nCount;
            SliceFragment(dna, retList, fragStart, fragEnd, minGdnaSize, maxGdnaSize, overlap, gdnaDiscardThreshold);
            return retList;
        }

        public static IList<Interval> CutGdnaIntervals(Dna dna, int minGdnaSize) {
            // Defaults: cut at N runs, 200000-long windows, 20000 overlap.
            return CutGdnaIntervals(dna, minGdnaSize, 200000, 20000, true);
        }

        public static IList<Interval> CutGdnaIntervals(Dna dna, int minGdnaSize, bool cutAtPolyN) {
            return CutGdnaIntervals(dna, minGdnaSize, 200000, 20000, cutAtPolyN);
        }

        /// <summary>
        /// Same N-run splitting as Cut, but records only Interval bounds through SliceInterval.
        /// With cutAtPolyN false, the whole sequence 0..Length-1 is sliced as one stretch with
        /// 200000-long windows and 20000 overlap.
        /// </summary>
        public static IList<Interval> CutGdnaIntervals(Dna dna, int minGdnaSize, int maxGdnaSize, int overlap, bool cutAtPolyN) {
            List<Interval> retList = new List<Interval>();
            int nCount = 0;
            int fragStart = 0;
            int fragEnd = -1;
            if (cutAtPolyN) {
                for (int i = 0; i < dna.Length; i++) {
                    char ch = dna.SeqBuf[i];
                    if (ch == 'n' || ch == 'N') {
                        nCount++;
                        if (nCount == 1) {
                            fragEnd = i - 1;
                        }
                    }
                    else {
                        if (nCount > SPACERSIZE) {
                            SliceInterval(retList, fragStart, fragEnd, minGdnaSize, maxGdnaSize, overlap);
                            fragStart = i;
                        }
                        nCount = 0;
                    }
                }
                fragEnd = dna.Length - 1 - nCount;
                SliceInterval(retList, fragStart, fragEnd, minGdnaSize, maxGdnaSize, overlap);
                return retList;
            }
            SliceInterval(retList, 0, dna.Length - 1, minGdnaSize, 200000, 20000);
            return retList;
        }

        /// <summary>
        /// Windows the inclusive range fragStart..fragEnd into pieces of maxGdnaSize characters,
        /// each starting maxGdnaSize - overlap after the previous one. A window that would pass
        /// fragEnd, or leave a tail of minGdnaSize or less after it, is set to end at fragEnd and
        /// is the last. Example with max 200000, overlap 20000, min 1000 and stretch 0..449999:
        /// pieces 0..199999 and 180000..379999, then 360000..559999 is cut to 360000..449999.
        /// </summary>
        private static void SliceFragment(Dna dna, IList<Gdna> retList, int fragStart, int fragEnd, int minGdnaSize, int maxGdnaSize, int overlap, int gdnaDiscardThreshold) {
            int start;
            bool end = false;
            for (start = fragStart; !end; start += maxGdnaSize - overlap) {
                int subEnd = start + maxGdnaSize - 1;
                if (subEnd > fragEnd || fragEnd - subEnd <= minGdnaSize) {
                    subEnd = fragEnd;
                    end = true;
                }
                // Pieces of gdnaDiscardThreshold characters or fewer are skipped, including the
                // zero-length piece from an empty stretch.
                if (subEnd - start + 1 > gdnaDiscardThreshold) {
                    string subSeq = dna.CutFragment(start, subEnd - start + 1);
                    // Start and end are inclusive 0-based positions in dna.
                    retList.Add(new Gdna(string.Empty, subSeq, start, subEnd));
                }
            }
        }

        /// <summary>
        /// Same windowing as SliceFragment, keeping only intervals longer than minGdnaSize and
        /// copying no sequence.
        /// </summary>
        private static void SliceInterval(IList<Interval> retList, int fragStart, int fragEnd, int minGdnaSize, int maxGdnaSize, int overlap) {
            int start;
            bool end = false;
            for (start = fragStart; !end; start += maxGdnaSize - overlap) {
                int subEnd = start + maxGdnaSize - 1;
                if (subEnd > fragEnd || fragEnd - subEnd <= minGdnaSize) {
                    subEnd = fragEnd;
                    end = true;
                }
                if (subEnd - start + 1 > minGdnaSize) {
                    retList.Add(new Interval(start, subEnd));
                }
            }
        }

        /// <summary>
        /// Creates the genome_dna_vw row with an empty CLOB and SEQ_LEN 0 and hands back the CLOB
        /// as a stream for the caller to write the sequence into; SEQ_LEN stays 0 until
        /// UpdateSeqLen or UpdateAllEmptySeqLen recomputes it.
        /// </summary>
        public static NumId InsertGenomeDna(QualaraDb db, NumId organismId, string sourceId, NumId? chromosomeId, string accessionNo, int versionNo, NumId runId, string description, out Stream stream) {
            IDictionary<string, object> d = db.InsertReaderB("INSERT INTO GENOME_DNA_VW(RUN_ID, ORGANISM_ID, SEQ, SOURCE_ID, SEQ_LEN, ACCESSION_NO, CHROMOSOME_ID, DESCRIPTION, VERSION_NO) \r\n                    VALUES (:runId, :organismId, empty_clob(), :sourceId, 0, :accessionNo, :chromosomeId, :description, :versionNo)\r\n                    RETURNING GENOME_DNA_ID, SEQ INTO :genomeDnaId<numid,out>, :seq<clob,out>", 
                    "runId", runId, "organismId", organismId, "sourceId", sourceId, "accessionNo", accessionNo, "chromosomeId", chromosomeId, "description", description, "versionNo", versionNo);
            stream = d["seq"] as Stream;
            return new NumId(d["genomeDnaId"]);
        }

        /// <summary>
        /// Same insert with the resulting length discarded.
        /// </summary>
        public static NumId InsertGenomeDnaFromFasta(QualaraDb db, GenomeDna genomeDna, ByteStringReader reader, Action<int> progress) {
            int seqLengthOut;
            return InsertGenomeDnaFromFasta(db, genomeDna, reader, progress, out seqLengthOut);
        }

        /// <summary>
        /// Consumes sequence lines up to the next '&gt;' header or end of input, so the caller must
        /// already have read this record's header; the header that ends the record is pushed back
        /// with UnReadLine for the next call. Blank lines are skipped and each line's bytes go into
        /// memBuf, which is flushed to the CLOB whenever more than SEQ_BUF_SIZE characters are
        /// pending and once at the end. seqLength is the length the database reports after writing,
        /// and stays 0 when no CLOB stream came back.
        /// </summary>
        public static NumId InsertGenomeDnaFromFasta(QualaraDb db, GenomeDna genomeDna, ByteStringReader reader, Action<int> progress, out int seqLength, NumId? storageId = null) {
            string columns = "RUN_ID, ORGANISM_ID, SEQ, SOURCE_ID, seq_len, accession_no, chromosome_id,description,version_no";
            string values = ":runId, :organismId, empty_clob(), :sourceId, 0,:accNo,:chrId,:descr,:verNo";
            // STORAGE_ID is only written when an id is given and the storage_config table exists;
            // otherwise the storageId parameter is passed but not referenced in the SQL.
            if (storageId.HasValue && QualaraDbHelper.TablesExist(db, "storage_config")) {
                columns += ", STORAGE_ID";
                values += ", :storageId";
            }
            string q = "INSERT INTO Genome_dna_vw(" + columns + ") VALUES(" + values + ")\r\n                RETURNING Genome_DNA_ID, SEQ INTO :genomeDnaId<numid,out>, :seq<clob,out>";
            IDictionary<string, object> result = QualaraDbHelper.InsertReturningManyB(db, q, "runId", genomeDna.RunId, "organismId", genomeDna.OrganismId, "sourceId", genomeDna.Source, 
                    "accNo", genomeDna.AccessionNo, "chrId", genomeDna.ChromosomeId, "descr", genomeDna.Description, "verNo", genomeDna.VersionNo, "storageId", storageId);
            Stream seqStream = result["seq"] as Stream;
            int len = 0;
            int length = 0;
            seqLength = 0;
            NumId genomeDnaId = new NumId(result["genomeDnaId"]);
            MemoryStream memBuf = new MemoryStream();
            if (seqStream != null) {
                using (seqStream) {
                    while (reader.ReadLine() != null) {
                        if (reader.Line.Length > 0) {
                            if (reader.Line[0] == '>') {
                                reader.UnReadLine();
                                DumpDnaBuffer(memBuf, seqStream, ref len, ref length, progress);
                                seqLength = UpdateSeqLen(db, genomeDnaId);
                                return genomeDnaId;
                            }
                            memBuf.Write(reader.Line.GetBuffer(), 0, reader.Line.Length);
                            length += reader.Line.Length;
                            if (length > SEQ_BUF_SIZE) {
                                DumpDnaBuffer(memBuf, seqStream, ref len, ref length, progress);
                                // DumpDnaBuffer leaves the buffer's contents in place, so a fresh
                                // buffer is needed or the same lines would be written again on the
                                // next flush.
                                memBuf.Dispose();
                                memBuf = new MemoryStream();
                            }
                        }
                    }
                    DumpDnaBuffer(memBuf, seqStream, ref len, ref length, progress);
                    seqLength = UpdateSeqLen(db, genomeDnaId);
                }
            }
            memBuf.Dispose();
            return genomeDnaId;
        }

        /// <summary>
        /// Backfills stored lengths for rows still at the 0 written at insert time, such as rows
        /// created through InsertGenomeDna.
        /// </summary>
        public static void UpdateAllEmptySeqLen(QualaraDb db) {
            QualaraDbHelper.DmlB(db, "update genome_dna_vw set seq_len=length(seq) where seq_len=0");
        }

        public static int UpdateSeqLen(QualaraDb db, NumId genomeDnaId) {
            // The RETURNING clause gives back the length the database computes for the CLOB, so
            // the result reflects what was stored rather than what was counted while writing.
            return db.InsertScalarB<int>("UPDATE GENOME_DNA_VW SET SEQ_LEN=DBMS_LOB.GETLENGTH(SEQ) WHERE GENOME_DNA_ID = :genomeDnaId RETURNING SEQ_LEN into :seqLength<int,out>", "genomeDnaId", genomeDnaId);
        }

        public static void InsertGenomeSequence(QualaraDb db, NumId genomeDnaId, ByteStringReader reader, Action<int> progress = null) {
        }

        /// <summary>
        /// Same streaming as InsertGenomeDnaFromFasta, but into a GDNA row with CONTIG_FLG 1, and
        /// seqLength is the client-side count of characters written (len) rather than a value read
        /// back.
        /// </summary>
        public static NumId InsertGdnaFromFasta(QualaraDb db, NumId organismId, string sourceId, NumId runId, ByteStringReader reader, Action<int> progress, out int seqLength) {
            IDictionary<string, object> result = QualaraDbHelper.InsertReturningManyB(db, "INSERT INTO GDNA(RUN_ID, ORGANISM_ID, SEQ, SOURCE_ID, CONTIG_FLG) \r\n                VALUES(:runId, :organismId, empty_clob(), :sourceId, 1)\r\n                RETURNING GDNA_ID, SEQ INTO :gdnaId<int,out>, :seq<clob,out>", "runId", runId, "organismId", organismId, "sourceId", sourceId);
            Stream seqStream = result["seq"] as Stream;
            int length = 0;
            int len = 0;
            NumId gdnaId = new NumId(result["gdnaId"]);
            MemoryStream memBuf = new MemoryStream();
            if (seqStream != null) {
                using (seqStream) {
                    while (reader.ReadLine() != null) {
                        if (reader.Line.Length > 0) {
                            if (reader.Line[0] == '>') {
                                reader.UnReadLine();
                                DumpDnaBuffer(memBuf, seqStream, ref len, ref length, progress);
                                seqLength = len;
                                return gdnaId;
                            }
                            memBuf.Write(reader.Line.GetBuffer(), 0, reader.Line.Length);
                            length += reader.Line.Length;
                            if (length > SEQ_BUF_SIZE) {
                                DumpDnaBuffer(memBuf, seqStream, ref len, ref length, progress);
                                memBuf.Dispose();
                                memBuf = new MemoryStream();
                            }
                        }
                    }
                    DumpDnaBuffer(memBuf, seqStream, ref len, ref length, progress);
                }
            }
            memBuf.Dispose();
            seqLength = len;
            return gdnaId;
        }

        /// <summary>
        /// Writes the buffered ASCII bytes to the CLOB as UTF-16, two bytes per character, hence
        /// the count bytes.Length * 2; bytes above 127 come out as '?' under Encoding.ASCII.
        /// totalLen grows by the pending character count, length is reset to 0 and progress
        /// receives the running total. An empty buffer changes nothing and reports no progress.
        /// </summary>
        private static void DumpDnaBuffer(MemoryStream memBufFrom, Stream seqStreamTo, ref int totalLen, ref int length, Action<int> progress) {
            byte[] bytes = memBufFrom.ToArray();
            if (bytes.Length == 0) {
                return;
            }
            seqStreamTo.Write(Encoding.Convert(Encoding.ASCII, Encoding.Unicode, bytes), 0, bytes.Length * 2);
            totalLen = totalLen + length;
            length = 0;
            if (progress != null) {
                progress(totalLen);
            }
        }

        /// <summary>
        /// Stores one GenBank feature and its qualifiers. Keys are matched case-insensitively after
        /// ToLower: gene, note and locus_tag fill columns of the feature row, cds and mrna are
        /// dropped when annotId is set, and every other key becomes a genbank_feature_qualifier
        /// row.
        /// </summary>
        internal static NumId InsertFeature(QualaraDb db, string featureName, NumId gdnaId, NumId? annotId, Interval span, NameValueCollection qualifiers) {
            NameValueCollection otherQuals = new NameValueCollection();
            string gene = null;
            string note = null;
            string locus = null;
            foreach (string key in qualifiers.Keys) {
                string lKey = key.ToLower();
                bool handled = false;
                switch (lKey) {
                    case "gene":
                        gene = qualifiers[key];
                        handled = true;
                        break;
                    case "note":
                        note = qualifiers[key];
                        handled = true;
                        break;
                    case "locus_tag":
                        locus = qualifiers[key];
                        handled = true;
                        break;
                    case "cds":
                        if (annotId.HasValue) {
                            handled = true;
                        }
                        break;
                    case "mrna":
                        if (annotId.HasValue) {
                            handled = true;
                        }
                        break;
                }
                if (!handled) {
                    // The 4000-character check runs for all leftover qualifiers before anything is
                    // inserted, so an oversized value aborts the call with no rows written.
                    if (qualifiers[key].Length >= 4000) {
                        throw new CrsDbException(string.Format("Qualifier length for {0}.{1} exceeds 4000 char limit", featureName, key));
                    }
                    otherQuals[key] = qualifiers[key];
                }
            }
            // Span positions are stored 1-based (Start + 1, End + 1) and the strand is the numeric
            // value of span.Ori cast to a char; a null span leaves start, end and strand null.
            NumId featureId = (NumId) QualaraDbHelper.InsertReturningB(db, "insert into genbank_feature\r\n                  (feature_id, feature_name, gdna_id, annot_id, feature_start, feature_end, strand, gene, note, locus_tag)\r\n                values\r\n                  (id_seq.nextval, :featureName, :gdnaId, :annotId, :startPos, :endPos, :strand, :gene, :note, :locus_tag)\r\n                returning feature_id into :featureId<numid,out>", 
                    "featureId", "featureName", featureName, "gdnaId", gdnaId, "annotId", annotId, "startPos", span != null ? span.Start + 1 : (int?) null, "endPos", span != null ? span.End + 1 : (int?) null, "strand", span != null ? (char) (int) span.Ori : (char?) null, 
                    "gene", gene, "note", note, "locus_tag", locus);
            // Enumerating a NameValueCollection yields its keys, each looked up again for its
            // value.
            foreach (string qualName in otherQuals) {
                QualaraDbHelper.DmlB(db, "insert into genbank_feature_qualifier \r\n                        (qual_id, feature_id, qualifier, value)\r\n                      values\r\n                        (id_seq.nextval, :featureId, :qName, :qValue)", "featureId", featureId, "qName", qualName, "qValue", otherQuals[qualName]);
            }
            return featureId;
        }

        /// <summary>
        /// Returns the chromosome_id generated for the new row.
        /// </summary>
        public static NumId InsertChromosome(QualaraDb db, string chromName, int chromLength, int? centroPos, int taxId) {
            return new NumId(QualaraDbHelper.InsertReturningB(db, "insert into chromosome \r\n                    (chrom_length, centro_pos, tax_id, chrom_name)\r\n                  values\r\n                    (:chromLength, :centroPos, :taxId, :chromName)\r\n                  returning chromosome_id into :chromId<numid,out>", "chromId", "chromLength", chromLength, "centroPos", centroPos, "taxId", taxId, "chromName", chromName));
        }

        public static void UpdateChromosomeLength(QualaraDb db, int chromId, int newLength) {
            // A result below 1 means no row had this id, which is reported as an exception rather
            // than ignored.
            if (QualaraDbHelper.DmlB(db, "update chromosome set chrom_length = :newLength where chromosome_id = :chromId", "chromId", chromId, "newLength", newLength) < 1) {
                throw new CrsDbException("Chromosome id " + chromId + " not found");
            }
        }

        /// <summary>
        /// Returns the stored seq_len, which is 0 for rows whose length was never updated; with
        /// lenient set, a missing row gives -1 instead of an exception.
        /// </summary>
        public static int GetContigLength(QualaraDb db, NumId genomeDnaId, bool lenient = false) {
            int result;
            if (!QualaraDbHelper.SelectScalarIntB(db, "select seq_len from genome_dna_vw where genome_dna_id=:genomeDnaId", out result, "genomeDnaId", genomeDnaId)) {
                if (lenient) {
                    return -1;
                }
                throw new CrsDbException("Cannot get length for genome_dna:" + genomeDnaId);
            }
            return result;
        }

        /// <summary>
        /// Merges annotation spans into padded contig intervals. Spans are sorted by Left, turned
        /// to the DIR orientation and widened by padding on both ends; each one that touches the
        /// current interval grows it, otherwise the current one is emitted and a copy of the new
        /// span starts the next. Example: padding 20 turns 100..200 and 230..300 into 80..220 and
        /// 210..320, which overlap, so they are merged.
        /// </summary>
        public static List<Interval> CalculateDnaContigs(IEnumerable<GeneCoords> annots, int padding) {
            List<Interval> retList = new List<Interval>();
            Interval curr = new Interval();
            foreach (Interval span in annots.Select(a => a.Span).OrderBy(ano => ano.Left)) {
                Interval ann = span.ToOri(ORI.DIR);
                ann.Start = ann.Start - padding;
                ann.End = ann.End + padding;
                // curr starts as a default Interval; while it is not valid, the next span simply
                // replaces it.
                if (curr.IsValid) {
                    if (curr.Touches(ann)) {
                        curr.GrowOri(ann);
                    }
                    else {
                        if (curr.IsValid) {
                            retList.Add(curr);
                        }
                        curr = (Interval) ann.Clone();
                    }
                }
                else {
                    curr = ann;
                }
            }
            // The interval still being built is emitted here, since the loop only emits when a gap
            // is found.
            if (curr.IsValid) {
                retList.Add(curr);
            }
            return retList;
        }
    }

}
