/*
 * Writes an assembled contig with its reads to the CONTIG and CONTIG_READ tables and reads it
 * back. InsertContig inserts the contig row first, takes the CONTIG_ID the database generated from
 * ID_SEQ, and uses it as the foreign key for one CONTIG_READ row per read. LoadContig reverses
 * this with two queries on the same id, the contig row and then all its reads, rebuilding the
 * AceContig through AddRead.
 */
#region using

using System;

using Qualara.Common;
using Qualara.Db;

#endregion

namespace NorveRel
{
    public class AceContigDao
    {
        public static void InsertContig(QualaraDb crsDb, AceContig aceContig)
        {
            if (crsDb == null)
            {
                throw new ArgumentNullException("crsDb");
            }
            if (aceContig == null)
            {
                throw new ArgumentNullException("aceContig");
            }

            const string insContig = @"insert into CONTIG(CONTIG_ID, NAME, LENGTH, SEQ) values (ID_SEQ.NEXTVAL, :name, :length, :seq) returning CONTIG_ID into :contigId<int,out>";


            const string insRead = @"insert into CONTIG_READ(CONTIG_READ_ID, CONTIG_ID, NAME, START_POS, ALIGN_START_POS, ALIGN_END_POS, SEQ, IS_COMPLEMENTED) values (ID_SEQ.NEXTVAL, :contigId, :name, :startPos, :alignStartPos, :alignEndPos, :seq, :isComplemented)";

            // The contig must be inserted before its reads because their CONTIG_ID comes from this
            // returned value, cast to int.
            var contigId = (int)QualaraDbHelper.InsertReturningB(crsDb, insContig, "contigId", 
                "name", aceContig.Name, 
                "length", aceContig.Length,
                "seq", aceContig.Sequence);

            foreach(var read in aceContig.AceReadCollection)
            {
                // Null entries in the read collection are skipped rather than rejected, so the
                // stored read count can be lower than the collection's.
                if(read == null) continue;

                QualaraDbHelper.DmlB(
                    crsDb, insRead,
                    "contigId", contigId,
                    "name", read.Name,
                    "startPos", read.PaddedConsensusStart,
                    "alignStartPos", read.AlignClippingStart,
                    "alignEndPos", read.AlignClippingEnd,
                    "seq", read.Sequence,
                    "isComplemented", read.IsComplemented);
            }


        }


        /// <summary>
        /// Returns null when no CONTIG row matches contigId; reads are attached in whatever order
        /// the query returns them, as no ORDER BY is given.
        /// </summary>
        public static AceContig LoadContig(QualaraDb crsDb, int contigId, bool loadRefSeq)
        {

            if (crsDb == null)
            {
                throw new ArgumentNullException("crsDb");
            }

            AceContig aceContig;

            using (var rsContig = QualaraDbHelper.SelectB(
                crsDb, "select * from CONTIG where CONTIG_ID = :contigId", "contigId", contigId))
            {
                if (!rsContig.NextRow()) return null;
                // The sequence starts empty and is filled only when loadRefSeq is true; otherwise
                // Sequence stays an empty string even though SEQ was selected.
                aceContig = new AceContig(rsContig.GetString("name"), rsContig.GetInt32("length"), "");
                if (loadRefSeq)
                {
                    aceContig.Sequence = rsContig.GetString("seq");
                }
            }

            using (var rsContigRead = QualaraDbHelper.SelectB(
                crsDb, "select * from CONTIG_READ where CONTIG_ID = :contigId", "contigId", contigId))
            {
                while (rsContigRead.NextRow())
                {
                    // Each read keeps its CONTIG_READ_ID as Id, and AddRead files it under its
                    // name.
                    var read = new AceRead
                    {
                        Id = rsContigRead.GetInt32("contig_read_id"),
                        Name = rsContigRead.GetString("name"),
                        PaddedConsensusStart = rsContigRead.GetInt32("start_pos"),
                        AlignClippingStart = rsContigRead.GetInt32("align_start_pos"),
                        AlignClippingEnd = rsContigRead.GetInt32("align_end_pos"),
                        Sequence = rsContigRead.GetString("seq"),
                        IsComplemented = rsContigRead.GetBoolean("is_complemented")
                    };
                    aceContig.AddRead(read.Name, read);
                }
            }
            return aceContig;
        }
    }
}
