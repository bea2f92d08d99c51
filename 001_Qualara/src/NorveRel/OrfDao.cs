/*
 * Reads and writes ORF rows keyed by annot_id in a table named by the caller, and parses ORF
 * results from a text file. Positions are 0-based in Orf and 1-based in the table, so inserts and
 * updates add 1 and LoadOrf subtracts 1. ParseOrf finds each '>' id header and calls
 * ParseSingleOrf to read the lines after it, checking that the parsed id matches the header.
 */
using System;
using System.Text.RegularExpressions;
using EvvoLia;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;

namespace NorveRel {

    public class OrfDao {
        /// <summary>
        /// Delimiters for tokenizing ORF result lines; empty entries are removed, so runs of
        /// delimiters and leading tabs produce no tokens.
        /// </summary>
        private static readonly char[] SEP = new char[] {' ', '[', ']', '(', ')', ':', '\n', '\r', '=', '\t'};

        /// <summary>
        /// The table name is spliced into the SQL text rather than bound, so it is checked first: a
        /// letter or underscore, then letters, digits, _, $, # or dots. Null or empty names skip
        /// the check and are returned as they are.
        /// </summary>
        private static string CheckTableName(string tableName) {
            if (!string.IsNullOrEmpty(tableName) && !Regex.IsMatch(tableName, @"^[A-Za-z_][A-Za-z0-9_$#.]*$")) {
                throw new ArgumentException("Invalid table name", "tableName");
            }
            return tableName;
        }

        public static void InsertOrf(QualaraDb db, string tableName, Orf orf) {
            QualaraDbHelper.DmlB(db, string.Format("insert into {0}\r\n                 (annot_id, orf_start, orf_end, orf_length, seq_length, cds_5_full, cds_3_full, utr_pot, cod_pot, utr_pot_atg)\r\n               values\r\n                 (:annotId, :orfStart, :orfEnd, :orfLength, :seqLength, :cds5full, :cds3full, :utrPot, :codPot, :utrPotAtg)", CheckTableName(tableName)), 
                    "annotId", orf.AnnotId, "orfStart", orf.Start + 1, "orfEnd", orf.End + 1, "orfLength", orf.Length, "seqLength", orf.SeqLength, "cds5full", orf.Cds5full, "cds3full", orf.Cds3full, "utrPot", orf.UtrPot, "codPot", orf.CodPot, "utrPotAtg", orf.UtrPotAtg);
        }

        /// <summary>
        /// Returns null when no row exists; NULL score columns leave those properties at the values
        /// a new Orf starts with.
        /// </summary>
        public static Orf LoadOrf(QualaraDb db, string tableName, int annotId) {
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, "select * from " + CheckTableName(tableName) + " where annot_id = :annotId", "annotId", annotId)) {
                if (!rs.NextRow()) {
                    return null;
                }
                Orf retOrf = new Orf(rs.GetInt32("orf_start") - 1, rs.GetInt32("orf_end") - 1);
                retOrf.AnnotId = annotId;
                retOrf.SeqLength = rs.GetInt32("seq_length");
                retOrf.Cds5full = rs.GetBoolean("cds_5_full");
                retOrf.Cds3full = rs.GetBoolean("cds_3_full");
                if (!rs.IsDBNull("utr_pot")) {
                    retOrf.UtrPot = rs.GetDouble("utr_pot");
                }
                if (!rs.IsDBNull("cod_pot")) {
                    retOrf.CodPot = rs.GetDouble("cod_pot");
                }
                if (!rs.IsDBNull("utr_pot_atg")) {
                    retOrf.UtrPotAtg = rs.GetDouble("utr_pot_atg");
                }
                return retOrf;
            }
        }

        /// <summary>
        /// Returns the count from DmlB, the same value UpdateChromosomeLength tests to detect a
        /// missing row.
        /// </summary>
        public static int UpdateOrf(QualaraDb db, string tableName, Orf orf) {
            return QualaraDbHelper.DmlB(db, string.Format("update {0} set \r\n                    orf_start=:orfStart, orf_end=:orfEnd, orf_length=:orfLength, seq_length=:seqLength,\r\n                    cds_5_full=:cds5full, cds_3_full=:cds3full, utr_pot=:utrPot, cod_pot=:codPot, utr_pot_atg=:utrPotAtg\r\n                where\r\n                    annot_id = :annotId", CheckTableName(tableName)), 
                    "annotId", orf.AnnotId, "orfStart", orf.Start + 1, "orfEnd", orf.End + 1, "orfLength", orf.Length, "seqLength", orf.SeqLength, "cds5full", orf.Cds5full, "cds3full", orf.Cds3full, "utrPot", orf.UtrPot, "codPot", orf.CodPot, "utrPotAtg", orf.UtrPotAtg);
        }

        /// <summary>
        /// Skips lines until one has 7 tokens, whose first token is the annot id with the fields
        /// starting at index 1, or a tab-indented line with 6 tokens, whose fields start at index
        /// 0. Any line containing No_Orf yields null and end of input throws. Positions are taken
        /// as written, with no 1 subtracted; a No5 fifth field sets Cds5full false.
        /// </summary>
        public static Orf ParseSingleOrf(QualaraInFile inf) {
            Orf retOrf = new Orf();
            string line;
            string[] ltT = null;
            string[] ltL;
            int foundState;
            do {
                line = inf.ReadLine();
                if (line == null) {
                    throw new QualaraException("Malformed ORF file: no ORF output line");
                }
                if (line.Contains("No_Orf")) {
                    return null;
                }
                // ltL keeps the previous line's tokens, so the scores can only come from the line
                // just before the matched one.
                ltL = ltT;
                ltT = line.Split(SEP, StringSplitOptions.RemoveEmptyEntries);
                foundState = -1;
                if (ltT.Length == 7) {
                    retOrf.AnnotId = int.Parse(ltT[0]);
                    foundState = 1;
                }
                else if (ltT.Length == 6 && line.StartsWith("\t")) {
                    foundState = 0;
                }
            }
            while (foundState == -1);
            // foundState now serves as the index of the start token, advancing by one per field.
            retOrf.Start = int.Parse(ltT[foundState++]);
            retOrf.End = int.Parse(ltT[foundState++]);
            retOrf.SeqLength = int.Parse(ltT[foundState++]);
            retOrf.Cds5full = !"No5".Equals(ltT[foundState++]);
            retOrf.Cds3full = !"No3".Equals(ltT[foundState++]);
            // A 9-token previous line supplies the three scores from tokens 4, 6 and 8; otherwise
            // all three are 0.0.
            if (ltL != null && ltL.Length == 9) {
                retOrf.UtrPot = double.Parse(ltL[4]);
                retOrf.CodPot = double.Parse(ltL[6]);
                retOrf.UtrPotAtg = double.Parse(ltL[8]);
            }
            else {
                retOrf.UtrPot = 0.0;
                retOrf.CodPot = 0.0;
                retOrf.UtrPotAtg = 0.0;
            }
            return retOrf;
        }

        /// <summary>
        /// Scans to the next '&gt;' header, parses the number after it as the annot id and returns
        /// the ORF read after it; a parsed AnnotId that differs throws with the current line
        /// number. Returns null at end of input.
        /// </summary>
        public static Orf ParseOrf(QualaraInFile inf) {
            while (true) {
                string line = inf.ReadLine();
                if (line == null) {
                    break;
                }
                if (line.StartsWith(">")) {
                    int retId = int.Parse(line.Substring(1));
                    Orf tmp = ParseSingleOrf(inf);
                    // ParseSingleOrf returns null for No_Orf; such entries are skipped.
                    if (tmp == null) {
                        continue;
                    }
                    if (retId != tmp.AnnotId) {
                        throw new QualaraException("Malformed ORF file: annot_id does not match on line " + inf.LineNumber);
                    }
                    return tmp;
                }
            }
            return null;
        }
    }

}
