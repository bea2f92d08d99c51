/*
 * Stores and reads BLAST results: runs, the sequences they aligned, hits placed on map tracks, and
 * the HSPs of each hit with their coordinates, scores and compressed alignment text. Writers go
 * top-down: a run and its aligned sequences are inserted first, then hits on a track, with each
 * hit inserting its own HSPs. Readers regroup flat joined rows into hits and HSPs by watching for
 * a change of id between consecutive ordered rows. GetBlastHitDetails gathers several of these
 * reads according to flag bits, and DeleteBlastRun removes a run's rows from child tables up to
 * the run itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvvoLia.Sequence;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;

namespace NorveRel.Blast
{
	/// <summary>
	/// Provides database methods for blast run tracks.
	/// </summary>
	public class QualaraDbBlastRunTrackDao : CrsDbDao, IBlastRunTrackDaoInternal
	{
	    #region Constants

	    /// <summary>
	    /// Character that splits alignment lines in the text of an HSP. InsertBlastHsp swaps each
	    /// one for a carriage return before it compresses the text.
	    /// </summary>
	    public const char ALIGNMENT_LINES_SEPARATOR = '.';

        /// <summary>
        /// These are the HSP columns that PopulateHspBase reads from a result row.
        /// </summary>
        public const string BASE_HSP_COLUMNS = "BLAST_HSP_ID, " +
                                               "ALIGNED_SEQ_START, ALIGNED_SEQ_END, GENOME_SEQ_START, GENOME_SEQ_END, PERCENT_IDENTITY ";

	    /// <summary>
	    /// Adds the score columns to the base set, which together match what PopulateHspBase and
	    /// PopulateHspScore read.
	    /// </summary>
	    public const string ALL_HSP_COLUMNS = BASE_HSP_COLUMNS + ", " +
                                               "SCORE, LOG10_EVALUE, LOG10_PVALUE";

	    #endregion

        /// <summary>
        /// Inserts the BLAST_RUN_TRACK track type in the database unless it already exists.
        /// </summary>
        public void InsertBlastRunTrackType()
        {
            // The existence check and the insert run on the same connection, so a second call
            // finds the row and inserts nothing.
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                if (!connection.Db.ExistsB("SELECT * FROM TRACK_TYPE WHERE TRACK_TYPE = 'BLAST_RUN_TRACK'"))
                    connection.Db.DmlB("INSERT INTO TRACK_TYPE (TRACK_TYPE, DESCRIPTION) VALUES ('BLAST_RUN_TRACK', 'Displays BLAST_RUN track.')");
            }
        }

        /// <summary>
        /// Inserts the run, writes the generated BLAST_RUN_ID back into run.Id and also returns it.
        /// </summary>
        public NumId InsertBlastRun(BlastRun run)
        {
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                // SEQ_TYPE is stored as 'P' for protein and 'N' for any other sequence type.
                // GetBlastRun reads it back with the opposite mapping.
                NumId runId = (NumId)connection.Db.InsertReturningB("INSERT INTO BLAST_RUN " +
                                                                     "                (DISPLAY_NAME, DESCRIPTION, SEQ_TYPE, IS_PARTITIONED, aligned_seq_url, aligned_seq_view) " +
                                                                     "VALUES" +
                                                                     "               (:name, :description, :seqType, :isPartitioned, :seqUrl, :seqView) RETURNING BLAST_RUN_ID INTO :runId<numid,out>",
                                                                      "runId",
                                                                      "name", run.Name,
                                                                      "description", run.Description,
                                                                      "seqType", run.SequenceType == SequenceType.Protein ? 'P' : 'N',
                                                                      "isPartitioned", run.IsPartitioned,
                                                                      "seqUrl", run.AlignedSeqUrl,
                                                                      "seqView", run.AlignedSeqViewName);

                // The caller's object receives the new id, so later hit inserts can refer to it
                // through BlastHit.RunId.
                run.Id = runId;
                return runId;
            }
        }

        /// <summary>
        /// Returns the run built from the first matching row, or null when no row has that id.
        /// </summary>
        public BlastRun GetBlastRun(NumId runId)
        {
            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                using (var resultSet = connection.Db.SelectB("SELECT DISPLAY_NAME, DESCRIPTION, SEQ_TYPE, IS_PARTITIONED, aligned_seq_url, aligned_seq_view FROM BLAST_RUN WHERE BLAST_RUN_ID = :runId",
                                                             "runId", runId))
                {
                    foreach (QualaraResultSet rs in resultSet)
                    {
                        // Only "N" maps to Nucleotide, and any other stored value, including null,
                        // is read as Protein.
                        string dbSequenceType = rs.GetString("SEQ_TYPE");
                        return new BlastRun
                                       {
                                           Id = runId,
                                           Name = rs.GetString("DISPLAY_NAME"),
                                           Description = rs.GetString("DESCRIPTION"),
                                           SequenceType = dbSequenceType == "N" ? SequenceType.Nucleotide : SequenceType.Protein,
                                           IsPartitioned = (rs.GetInt32("IS_PARTITIONED") == 1),
                                           AlignedSeqUrl = rs.GetString("aligned_seq_url"),
                                           AlignedSeqViewName = rs.GetString("aligned_seq_view")
                                       };
                    }
                }

                // Reached only when the result set yields no row.
                return null;
            }
        }

        /// <summary>
        /// Inserts a new BLAST_RUN_TRACK with the specified proprties and returns its id.
        /// </summary>
        /// <param name="mapId">Id of the map on which to place the track.</param>
        /// <param name="orderNo">Track order number.</param>
        /// <param name="trackName">Track name.</param>
        /// <param name="description">Track description.</param>
        /// <returns>TRACK_ID of the inserted item.</returns>
        public NumId InsertBlastRunTrack(NumId mapId, int orderNo, string trackName, string description = null)
        {
            // The TRACK_TYPE literal is the same string that InsertBlastRunTrackType registers,
            // and IS_SHOWN_FIRST is always written as 1.
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                return (NumId)connection.Db.InsertReturningB("INSERT INTO TRACK (MAP_ID, TRACK_TYPE, ORDER_NO, TRACK_NAME, DESCRIPTION, IS_SHOWN_FIRST)" +
                                                              "VALUES (:mapId, 'BLAST_RUN_TRACK', :orderNo, :trackName, :description, 1) RETURNING TRACK_ID INTO :trackId<numid,out>",
                                                              "trackId",
                                                              "mapId", mapId,
                                                              "orderNo", orderNo,
                                                              "trackName", trackName,
                                                              "description", description);
            }
        }

        /// <summary>
        /// Inserts the sequence row and then every qualifier of it, then writes the new id into
        /// alignedSequence.Id and returns it.
        /// </summary>
        public NumId InsertBlastAlignedSequence(BlastAlignedSequence alignedSequence)
        {
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                NumId alignedSequenceId = (NumId)connection.Db.InsertReturningB("INSERT INTO BLAST_ALIGNED_SEQ " +
                                          "       (DISPLAY_NAME, DESCRIPTION, ACCESSION_NO, SEQ_LENGTH) " +
                                          "VALUES " +
                                          "       (:displayName, :description, :accessionNo, :seqLength) RETURNING BLAST_ALIGNED_SEQ_ID INTO :alignedSequenceId<numid,out>",
                                          "alignedSequenceId",
                                          "displayName", alignedSequence.Name,
                                          "description", alignedSequence.Description,
                                          "accessionNo", alignedSequence.Accession,
                                          "seqLength", alignedSequence.Length);
                // Qualifiers are inserted through a separate call that opens its own connection. A
                // null Qualifiers collection makes its foreach throw after the sequence row has
                // already been inserted.
                InsertBlastAlignedSequenceQualifier(alignedSequenceId, alignedSequence.Qualifiers);
                alignedSequence.Id = alignedSequenceId;
                return alignedSequenceId;
            }
        }

        /// <summary>
        /// Inserts one row per key/value pair and returns the number of rows inserted, so an empty
        /// collection returns 0.
        /// </summary>
        public int InsertBlastAlignedSequenceQualifier(NumId alignedSequenceId,
                                                       IEnumerable<KeyValuePair<string, string>> qualifiers)
        {
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                int inserted = 0;
                foreach (var qualifier in qualifiers)
                {
                    connection.Db.DmlB("INSERT INTO BLAST_ALIGNED_SEQ_QUALIFIER " +
                                        "       (BLAST_ALIGNED_SEQ_ID, QUAL_NAME, QUAL_VALUE) " +
                                        "VALUES " +
                                        "       (:alignedSequenceId, :qualifierName, :qualifierValue)",
                                        "alignedSequenceId", alignedSequenceId,
                                        "qualifierName", qualifier.Key,
                                        "qualifierValue", qualifier.Value);
                    inserted++;
                }

                return inserted;
            }
        }

        /// <summary>
        /// Static so that callers that already hold an open QualaraDb can reuse it. Returns the
        /// first matching row as a sequence, or null when the id is not found.
        /// </summary>
        public static BlastAlignedSequence GetBlastAlignedSequence(QualaraDb db, NumId alignedSequenceId)
        {
            using (var resultSet = db.SelectB("SELECT ACCESSION_NO, DISPLAY_NAME, DESCRIPTION, SEQ_LENGTH " +
                                              "FROM BLAST_ALIGNED_SEQ " +
                                              "WHERE BLAST_ALIGNED_SEQ_ID = :alignedSequenceId",
                                              "alignedSequenceId", alignedSequenceId))
            {
                foreach (QualaraResultSet rs in resultSet)
                {
                    string accNumber = rs.GetString("ACCESSION_NO");
                    string displayName = rs.GetString("DISPLAY_NAME");
                    string description = rs.GetString("DESCRIPTION");
                    // The length is nullable, so a sequence stored without SEQ_LENGTH comes back
                    // with Length null.
                    int? alignedSeqLength = rs.GetInt32Nullable("SEQ_LENGTH");

                    return
                        new BlastAlignedSequence
                            {
                                Id = alignedSequenceId,
                                Accession = accNumber,
                                Name = displayName,
                                Description = description,
                                Length = alignedSeqLength
                            };
                }
            }

            return null;
        }

        /// <summary>
        /// Opens a connection and passes its database to the static overload.
        /// </summary>
        public BlastAlignedSequence GetBlastAlignedSequence(NumId alignedSequenceId)
        {
            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                return GetBlastAlignedSequence(connection.Db, alignedSequenceId);
            }
        }

        /// <summary>
        /// Inserts the hit on the given track, then every HSP it holds, and writes the new hit id
        /// into hit.Id.
        /// </summary>
        public NumId InsertBlastHitOnTrack(NumId trackId, BlastHit hit)
        {
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                NumId hitId = (NumId)connection.Db.InsertReturningB("INSERT INTO BLAST_HIT " +
                    "       (BLAST_ALIGNED_SEQ_ID, BLAST_RUN_ID, TRACK_ID, DISPLAY_NAME) " +
                    "VALUES " +
                    "       (:alignedSequenceId, :runId, :trackId, :displayName) RETURNING BLAST_HIT_ID INTO :hitId<numid,out>",
                                                              "hitId",
                    "alignedSequenceId", hit.AlignedSequenceId,
                    "runId", hit.RunId,
                    "trackId", trackId,
                    "displayName", hit.Name);

                // The foreach casts each element to BlastHsp, so every element of Hsps must be a
                // BlastHsp or the cast throws. Each HSP is inserted through InsertBlastHsp, which
                // opens its own connection.
                foreach (BlastHsp hsp in hit.Hsps)
                {
                    InsertBlastHsp(hitId, hsp);
                }

                hit.Id = hitId;
                return hitId;
            }
        }

        /// <summary>
        /// Inserts one HSP with its E-value and P-value stored through ToLog10, creates an empty
        /// ALIGNMENT blob and writes the compressed alignment into it. Returns the new id and also
        /// assigns it to hsp.Id.
        /// </summary>
        public NumId InsertBlastHsp(NumId hitId, BlastHsp hsp)
        {
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                // Missing E- or P-values stay null and are stored as null rather than converted.
                double? log10EValue = null;
                if (hsp.EValue != null)
                    log10EValue = QualaraDbHelper.ToLog10(hsp.EValue.Value);

                double? log10PValue = null;
                if (hsp.PValue != null)
                    log10PValue = QualaraDbHelper.ToLog10(hsp.PValue.Value);

                // The two parameter arrays differ only in the aligned-sequence coordinates, which
                // are null when the HSP has no AlignedSequenceSpan. GenomeSpan is dereferenced in
                // both, so it must be set.
                object[] parms = null;
                if (hsp.AlignedSequenceSpan == null)
                {
                    parms = new object[] 
                            { 
                                "hitId", hitId,
                                "alignedSequenceStart", null,
                                "alignedSequenceEnd", null,
                                "genomeSequenceStart", hsp.GenomeSpan.Start,
                                "genomeSequenceEnd", hsp.GenomeSpan.End,
                                "score", hsp.Score,
                                "log10EValue", log10EValue,
                                "log10PValue", log10PValue,
                                "percentIdentity", hsp.PercentIdentity
                            };
                }
                else
                {
                    parms = new object[] 
                            { 
                                "hitId", hitId,
                                "alignedSequenceStart", hsp.AlignedSequenceSpan.Start,
                                "alignedSequenceEnd", hsp.AlignedSequenceSpan.End,
                                "genomeSequenceStart", hsp.GenomeSpan.Start,
                                "genomeSequenceEnd", hsp.GenomeSpan.End,
                                "score", hsp.Score,
                                "log10EValue", log10EValue,
                                "log10PValue", log10PValue,
                                "percentIdentity", hsp.PercentIdentity
                            };
                }

                // The statement inserts empty_blob() and returns the new BLAST_HSP_ID together
                // with the blob. The blob comes back as a stream under the "alignment" key, which
                // lets the alignment be written after the row exists.
                IDictionary<string, object> rs = connection.Db.InsertReaderB("INSERT INTO BLAST_HSP " +
                                                            "       (BLAST_HIT_ID, " +
                                                            "        ALIGNED_SEQ_START, ALIGNED_SEQ_END, GENOME_SEQ_START, GENOME_SEQ_END, " +
                                                            "        SCORE, LOG10_EVALUE, LOG10_PVALUE, PERCENT_IDENTITY, ALIGNMENT) " +
                                                            "VALUES " +
                                                            "       (:hitId, " +
                                                            "        :alignedSequenceStart, :alignedSequenceEnd, :genomeSequenceStart, :genomeSequenceEnd," +
                                                            "        :score, :log10EValue, :log10PValue, :percentIdentity, empty_blob()) RETURNING BLAST_HSP_ID, ALIGNMENT INTO :hspId<numid,out>, :alignment<blob,out>",
                                                            parms);

                NumId hspId = (NumId)rs["hspId"];

                // With a null or empty alignment the blob stays empty, and GetHspAlignment then
                // returns null for this HSP.
                if (!string.IsNullOrEmpty(hsp.Alignment))
                {
                    // For example, "AC-G.A|||.ACTG" is stored as three lines separated by carriage
                    // returns. GetHspAlignment returns that text decompressed but does not turn
                    // the carriage returns back into '.'.
                    byte[] compressed = QualaraUtil.Compress(hsp.Alignment.Replace(ALIGNMENT_LINES_SEPARATOR, (char)13));
                    Stream strm = rs["alignment"] as Stream;
                    strm.Write(compressed, 0, compressed.Length);
                }

                hsp.Id = hspId;

                return hspId;
            }
        }

        /// <summary>
        /// Returns each hit on the track with its HSPs, in hit id order. The inner join leaves out
        /// any hit that has no HSP rows.
        /// </summary>
        public IList<BlastHit> GetBlastHitsOnTrack(NumId trackId)
        {
            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                using (var rs = connection.Db.SelectB("SELECT BLAST_HIT_ID, BLAST_ALIGNED_SEQ_ID, BLAST_RUN_ID, T.DISPLAY_NAME, " +
                                                      "BLAST_HSP_ID, ALIGNED_SEQ_START, ALIGNED_SEQ_END, GENOME_SEQ_START, GENOME_SEQ_END, PERCENT_IDENTITY " +
                                                      ", SCORE, LOG10_EVALUE, LOG10_PVALUE " +
                                                      "FROM BLAST_HIT T JOIN BLAST_HSP USING(BLAST_HIT_ID) " +
                                                      "WHERE TRACK_ID = :trackId " +
                                                      "ORDER BY BLAST_HIT_ID, BLAST_HSP_ID",
                                                      "trackId", trackId))
                {
                    // The rows arrive sorted by hit id and then HSP id, so all rows of one hit are
                    // consecutive.
                    List<BlastHit> records = new List<BlastHit>();

                    List<BlastHspBase> hsps = null;
                    // INVALID_ID differs from the first real hit id, which forces a new hit for
                    // the first row.
                    NumId prevHitId = NumId.INVALID_ID;
                    foreach (QualaraResultSet curRs in rs)
                    {
                        NumId blastRunId = curRs.GetNumId("BLAST_RUN_ID");
                        NumId alignedSeqId = curRs.GetNumId("BLAST_ALIGNED_SEQ_ID");

                        NumId curHitId = curRs.GetNumId("BLAST_HIT_ID");
                        // A new hit starts only when the hit id changes from the previous row. For
                        // example, rows (hit 5, hsp 1), (5, 2), (7, 3) give hit 5 with two HSPs
                        // and hit 7 with one.
                        if (prevHitId != curHitId)
                        {
                            string blastHitName = curRs.GetString("DISPLAY_NAME");
                            // The new list is both stored in the hit and kept in hsps, so HSPs
                            // appended on later rows land in that hit.
                            hsps = new List<BlastHspBase>();
                            records.Add(new BlastHit()
                                                  {
                                                      Id = curHitId,
                                                      Name = blastHitName,
                                                      Hsps = hsps,
                                                      AlignedSequenceId = alignedSeqId,
                                                      RunId = blastRunId
                                                  });
                        }

                        BlastHsp hsp = new BlastHsp();
                        PopulateHspBase(hsp, curRs);
                        PopulateHspScore(hsp, curRs);

                        hsps.Add(hsp);

                        prevHitId = curHitId;
                    }

                    return records;
                }
            }
        }

        /// <summary>
        /// Fills id, coordinates and percent identity from the current row, subtracting one from
        /// each stored coordinate. For example, a stored genome span of 10 to 20 becomes
        /// Interval(9, 19).
        /// </summary>
        public static BlastHspBase PopulateHspBase(BlastHspBase hsp, QualaraResultSet rs)
        {
            hsp.Id = rs.GetNumId("BLAST_HSP_ID");

            int? amStart = rs.GetInt32Nullable("ALIGNED_SEQ_START");
            int? amEnd = rs.GetInt32Nullable("ALIGNED_SEQ_END");
            // If either aligned-sequence bound is null, the span is null, which matches rows that
            // InsertBlastHsp wrote without an AlignedSequenceSpan.
            hsp.AlignedSequenceSpan = (!amStart.HasValue || !amEnd.HasValue) ?
                                    null :
                                    new Interval(amStart.Value - 1, amEnd.Value - 1);

            hsp.GenomeSpan = new Interval(rs.GetInt32("GENOME_SEQ_START") - 1,
                                          rs.GetInt32("GENOME_SEQ_END") - 1);

            hsp.PercentIdentity = rs.GetDouble("PERCENT_IDENTITY");
            return hsp;
        }

        /// <summary>
        /// Reads both the stored log10 values and the values GetPowerOf10ValueNullable derives from
        /// them. Each stays null when its column is null.
        /// </summary>
        public static void PopulateHspScore(BlastHsp hsp, QualaraResultSet rs)
        {
            hsp.Score = rs.GetDoubleNullable("SCORE");
            hsp.EValue = rs.GetPowerOf10ValueNullable("log10_evalue");
            hsp.Log10EValue = rs.GetDoubleNullable("log10_evalue");
            hsp.PValue = rs.GetPowerOf10ValueNullable("log10_pvalue");
            hsp.Log10PValue = rs.GetDoubleNullable("log10_pvalue");
        }

        /// <summary>
        /// Maps each aligned sequence id that has hits on the track to its sequence details.
        /// Returns an empty dictionary when the track has no hits.
        /// </summary>
        public IDictionary<NumId, BlastAlignedSequence> GetBlastAlignedSequenceMapOnTrack(NumId trackId)
        {
            var result = new Dictionary<NumId, BlastAlignedSequence>();
            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                // UNIQUE removes the repeated rows that the join yields when several hits on the
                // track share a sequence. Every selected column comes from the sequence row, so
                // each id appears once and Dictionary.Add does not meet a duplicate key.
                using (var resultSet = connection.Db.SelectB("SELECT UNIQUE BLAST_ALIGNED_SEQ_ID, S.DISPLAY_NAME, ACCESSION_NO, DESCRIPTION, SEQ_LENGTH " +
                                           "FROM BLAST_ALIGNED_SEQ S JOIN BLAST_HIT USING (BLAST_ALIGNED_SEQ_ID) " +
                                           "WHERE TRACK_ID = :trackId " +
                                           "ORDER BY BLAST_ALIGNED_SEQ_ID",
                                           "trackId", trackId))
                {
                    foreach (QualaraResultSet rs in resultSet)
                    {
                        NumId alignedSequenceId = rs.GetNumId("BLAST_ALIGNED_SEQ_ID");
                        string displayName = rs.GetString("DISPLAY_NAME");
                        string description = rs.GetString("DESCRIPTION");
                        string accNumber = rs.GetString("ACCESSION_NO");
                        int? alignedSeqLength = rs.GetInt32Nullable("SEQ_LENGTH");
                        result.Add(alignedSequenceId, new BlastAlignedSequence
                                                            {
                                                                Id = alignedSequenceId,
                                                                Name = displayName,
                                                                Description = description,
                                                                Accession = accNumber,
                                                                Length = alignedSeqLength
                                                            });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads only the parts whose flag bits are set in requiredItems. For example, BlastRun |
        /// Hits fetches the run and the hits grouped by map, but leaves each map item as a stub
        /// holding only its id and map set.
        /// </summary>
        public BlastHitDetails GetBlastHitDetails(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId, BlastHitDetails.Items requiredItems, BlastHitDetails.Items optionalItems)
        {
            BlastHitDetails details = new BlastHitDetails { MapSetId = mapSetId };
            if ((requiredItems & BlastHitDetails.Items.BlastRun) != 0)
            {
                // The run, the aligned sequence and the qualifiers are each read through a method
                // that opens its own connection.
                details.BlastRun = GetBlastRun(blastRunId);
            }

            if ((requiredItems & BlastHitDetails.Items.AlignedSequence) != 0)
                details.AlignedSequence = GetBlastAlignedSequence(alignedSequenceId);

            if ((requiredItems & BlastHitDetails.Items.Qualifiers) != 0)
                details.AlignedSequenceQualifiers = GetAlignedSequenceQualifiers(alignedSequenceId);

            if ((requiredItems & BlastHitDetails.Items.Hits) != 0)
            {
                // The hits and the map lookup share one connection, and Maps is only considered
                // when Hits is also requested.
                using (IQualaraDbConnection connection = OpenConnection(true))
                {
                    var map = GetHitsByMapId(connection.Db, blastRunId, mapSetId, alignedSequenceId);
                    details.Hits = map.Values.ToList();

                    if ((requiredItems & BlastHitDetails.Items.Maps) != 0)
                    {
                        var mapIds = map.Keys.ToList();
                        // Replaces each stub MapItem built in GetHitsByMapId with the full item
                        // returned for its map id. Map ids that return no item keep their stub.
                        foreach (var mapItem in MapGridViewControlDb.GetMapsById(connection.Db, mapIds, false))
                        {
                            BlastHitInfo hitInfo;
                            if (map.TryGetValue(mapItem.MapId, out hitInfo))
                                hitInfo.MapItem = mapItem;
                        }
                    }
                }
            }

            return details;
        }

        /// <summary>
        /// Returns the qualifier names and values for the sequence. If a name occurs more than
        /// once, the indexer keeps the last value read.
        /// </summary>
        private IDictionary<string, string> GetAlignedSequenceQualifiers(NumId alignedSequenceId)
        {
            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                var result = new Dictionary<string, string>();
                using (var rs = connection.Db.SelectB("select qual_name, qual_value from blast_aligned_seq_qualifier where blast_aligned_seq_id = :alignedSequenceId",
                                                      "alignedSequenceId", alignedSequenceId))
                {
                    while (rs.MoveNext())
                    {
                        result[rs.GetString("qual_name")] = rs.GetString("qual_value");
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Groups the HSPs of one run and aligned sequence by map within an active map set, and
        /// within each map by hit. The rows are ordered by map order and then hit id, so the rows
        /// of each map and each hit arrive together.
        /// </summary>
        private LinkedDictionary<NumId, BlastHitInfo> GetHitsByMapId(QualaraDb db, NumId blastRunId, NumId mapSetId,
                                                                     NumId alignedSequenceId)
        {
            var result = new LinkedDictionary<NumId, BlastHitInfo>();
            using (var rs = db.SelectB("select BLAST_HSP_ID, ALIGNED_SEQ_START, ALIGNED_SEQ_END, GENOME_SEQ_START, GENOME_SEQ_END, PERCENT_IDENTITY " +
                                       ", SCORE, LOG10_EVALUE, LOG10_PVALUE " +
                                       ", blast_hit_id, t.display_name as hit_name, map_id " +
                                       "from blast_hsp join blast_hit t using (blast_hit_id) join track tr using (track_id) " +
                                       "join mk_map mp using (map_id) join map_set ms using (map_set_id) " +
                                       "where t.blast_aligned_seq_id = :alignedSeqId " +
                                       "  and map_set_id = :mapSetId " +
                                       "  and t.blast_run_id = :blastRunId " +
                                       "  and ms.is_active = 1 " +
                                       "order by mp.order_no, blast_hit_id",
                                       "alignedSeqId", alignedSequenceId,
                                       "mapSetId", mapSetId,
                                       "blastRunId", blastRunId))
            {
                BlastHitInfo currentHit = null;
                BlastHit currentHsp = null;
                while (rs.NextRow())
                {
                    // One row can belong to a new map and/or to a new hit
                    NumId newMapId = rs.GetNumId("map_id");
                    // A change of map id from the previous row starts a new group. The stub
                    // MapItem holds only the map id and the map set id, and GetBlastHitDetails may
                    // replace it later.
                    if (currentHit == null || currentHit.MapItem.MapId != newMapId)
                    {
                        currentHit = new BlastHitInfo();
                        currentHit.MapItem = new MapItem { MapId = newMapId, MapSet = new MapSetItem { MapSetId = mapSetId } };
                        currentHit.Hits = new List<BlastHit>();
                        result[newMapId] = currentHit;
                        // Resetting the hit means that a hit id seen on the previous map still
                        // starts a fresh BlastHit under the new map.
                        currentHsp = null;
                    }

                    // currentHsp holds a BlastHit, and a new one is created whenever blast_hit_id
                    // changes within the same map.
                    NumId newHspId = rs.GetNumId("blast_hit_id");
                    if (currentHsp == null || currentHsp.Id != newHspId)
                    {
                        currentHsp = new BlastHit();
                        currentHsp.Id = newHspId;
                        currentHsp.AlignedSequenceId = alignedSequenceId;
                        currentHsp.Hsps = new List<BlastHspBase>();
                        currentHsp.RunId = blastRunId;
                        currentHsp.Name = rs.GetString("hit_name");
                        currentHit.Hits.Add(currentHsp);
                    }

                    var hsp = new BlastHsp();
                    PopulateHspBase(hsp, rs);
                    PopulateHspScore(hsp, rs);
                    currentHsp.Hsps.Add(hsp);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the source URL and view name from the run and passes them on.
        /// </summary>
        public string GetAlignedSequenceText(BlastRun blastRun, string alignedSequenceAccession)
        {
            return GetAlignedSequenceText(blastRun.AlignedSeqUrl, blastRun.AlignedSeqViewName, alignedSequenceAccession);
        }

        public string GetAlignedSequenceText(string url, string viewName, string seqAccession)
        {
            // The check comes before opening a connection so that a run with neither source
            // returns null without touching the database.
            if (string.IsNullOrEmpty(viewName) && string.IsNullOrEmpty(url))
                return null;

            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                return GetAlignedSequenceText(connection.Db, url, viewName, seqAccession);
            }
        }
        /// <summary>
        /// Gets the sequence text from the database view when a view name is set, otherwise from
        /// the URL. Returns null when neither is set.
        /// </summary>
        public string GetAlignedSequenceText(QualaraDb db, string url, string viewName, string seqAccession)
        {
            if (string.IsNullOrEmpty(viewName) && string.IsNullOrEmpty(url))
                return null;

            if (!string.IsNullOrEmpty(viewName))
            {
                // FirstOrDefault returns '\0' when every character is a letter, digit or
                // underscore, so any other result is the first character that fails. For example,
                // "seq_view1" passes and "v;x" throws naming ';'. The check matters because the
                // name is concatenated into the SQL text.
                char ch = viewName.FirstOrDefault(c => !char.IsLetter(c) && !char.IsNumber(c) && c != '_');
                if (ch != 0)
                    throw new ArgumentException("Illegal character found in view name: '" + ch + "'", "viewName");
                string result;
                // If no row matches the accession, the method returns an empty string rather than
                // null.
                if (!db.SelectScalarStringB("select seq from " + viewName + " where seq_accession = :acc", out result, "acc", seqAccession))
                {
                    return String.Empty;
                }

                return result;
            }

            // Every "%s" in the URL template is replaced with the accession before the text is
            // fetched.
            url = url.Replace("%s", seqAccession);
            var webSequence = Qualara.Net.QualaraHttp.ReadURL(url);
            
            string header = null;
            var sb = new System.Text.StringBuilder();
            // If the first line starts with '>', the rest of that line is the header. Otherwise
            // that line is kept as sequence and the accession is used as the header. A header line
            // of only ">" leaves the header empty, so the next line is tested again.
            foreach (var curLine in webSequence.ReadLines())
            {
                if (string.IsNullOrEmpty(header))
                {
                    if (curLine.StartsWith(">"))
                        header = curLine.Substring(1);
                    else
                    {
                        sb.Append(curLine);
                        header = seqAccession;
                    }
                }
                else
                {
                    sb.Append(curLine);
                }
            }

            // The header and the joined sequence lines are passed to Seq.FormatFasta with fixed
            // formatting arguments.
            return Seq.FormatFasta(header, sb.ToString(), true, 5000, false, 0, 0, 1);
        }

        /// <summary>
        /// Requests every item (Items.All) in a single call.
        /// </summary>
        public BlastHitDetails GetBlastHitDetails(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId)
        {
            return GetBlastHitDetails(blastRunId, mapSetId, alignedSequenceId, BlastHitDetails.Items.All, BlastHitDetails.Items.None);
        }

        /// <summary>
        /// Returns null when the stored blob is missing or empty, otherwise the decompressed
        /// alignment text.
        /// </summary>
        public string GetHspAlignment(NumId blastHspId)
        {
            var compressed = GetCompressedHspAlignment(blastHspId);
            if (compressed != null && compressed.Length > 0)
                return compressed.DecompressText();
            else
                return null;
        }

        /// <summary>
        /// Returns the raw blob bytes of the first matching row, or null when no HSP has that id.
        /// </summary>
        public byte[] GetCompressedHspAlignment(NumId blastHspId)
        {
            using (IQualaraDbConnection connection = OpenConnection(true))
            {
                using (var rs = connection.Db.SelectB("SELECT alignment from blast_hsp where blast_hsp_id = :hspId",
                                                     "hspId", blastHspId))
                {
                    if (rs.NextRow())
                        return rs.GetBytes(0);
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes a run together with its hits, their HSPs, the tracks those hits were on, and the
        /// aligned sequences those hits referred to along with their qualifiers. All of this uses
        /// one connection.
        /// </summary>
        public void DeleteBlastRun(NumId runId)
        {
            using (IQualaraDbConnection connection = OpenConnection(false))
            {
                // The track, sequence and hit ids are all collected before anything is deleted.
                // The lookups read BLAST_HIT, which would return nothing once the hits are gone.
                List<NumId> trackIds = new List<NumId>();
                using (var rs = connection.Db.SelectB("SELECT UNIQUE TRACK_ID FROM BLAST_HIT WHERE BLAST_RUN_ID = :runId", "runId", runId))
                {
                    while (rs.NextRow())
                    {
                        NumId trackId = rs.GetNumId("TRACK_ID");
                        trackIds.Add(trackId);
                    }
                }

                List<NumId> alignedSequenceIds = new List<NumId>();
                using (var rs = connection.Db.SelectB("SELECT UNIQUE BLAST_ALIGNED_SEQ_ID FROM BLAST_HIT WHERE BLAST_RUN_ID = :runId", "runId", runId))
                {
                    while (rs.NextRow())
                    {
                        NumId alignedSequenceId = rs.GetNumId("BLAST_ALIGNED_SEQ_ID");
                        alignedSequenceIds.Add(alignedSequenceId);
                    }
                }

                List<NumId> blastHitIds = new List<NumId>();
                using (var rs = connection.Db.SelectB("SELECT BLAST_HIT_ID FROM BLAST_HIT WHERE BLAST_RUN_ID = :runId", "runId", runId))
                {
                    while (rs.NextRow())
                    {
                        NumId blastHitId = rs.GetNumId("BLAST_HIT_ID");
                        blastHitIds.Add(blastHitId);
                    }
                }

                // HSPs are removed first because they refer to hits by BLAST_HIT_ID. The ids are
                // sent in groups from QueryUtils.SplitInClause, one statement per group.
                foreach (var blastHitIdGroup in QueryUtils.SplitInClause(blastHitIds).Select(l => l.CastList<NumId>()))
                {
                    connection.Db.DmlB("DELETE FROM BLAST_HSP WHERE BLAST_HIT_ID IN (:hitIds<list(numid)>)", "hitIds", blastHitIdGroup);
                }

                // The hits go before their tracks and aligned sequences, which the hits refer to.
                connection.Db.DmlB("DELETE FROM BLAST_HIT WHERE BLAST_RUN_ID = :runId", "runId", runId);
                connection.Db.DmlB("DELETE FROM TRACK WHERE TRACK_ID IN (:trackIds<list(numid)>)", "trackIds", trackIds);
                // Qualifiers are deleted before the sequences they belong to, group by group.
                foreach (var alignedSequenceIdGroup in QueryUtils.SplitInClause(alignedSequenceIds).Select(l => l.CastList<NumId>()))
                {
                    connection.Db.DmlB("DELETE FROM BLAST_ALIGNED_SEQ_QUALIFIER WHERE BLAST_ALIGNED_SEQ_ID IN (:alignedSequenceIds<list(numid)>)", "alignedSequenceIds", alignedSequenceIdGroup);
                    connection.Db.DmlB("DELETE FROM BLAST_ALIGNED_SEQ WHERE BLAST_ALIGNED_SEQ_ID IN (:alignedSequenceIds<list(numid)>)", "alignedSequenceIds", alignedSequenceIdGroup);  
                }

                // The run row goes last, after every row that names it through BLAST_RUN_ID.
                connection.Db.DmlB("DELETE FROM BLAST_RUN WHERE BLAST_RUN_ID = :runId", "runId", runId);
            }
        }
	}
}
