/*
 * Builds BLAST run track data for a track. It reads the run, then every hit with its HSPs, then
 * the aligned sequences those hits point to. Hits come from one ordered query in which consecutive
 * rows with the same hit id share one HSP list. When no run row exists, a placeholder run with an
 * invalid id and IsPartitioned false is used. Hits of runs not marked partitioned pass through
 * BlastUtils.PartitionMapHits before being returned.
 */
using System;
using System.Collections.Generic;
using Qualara.Cache;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.CommonModels;
using NorveRel.Blast;

namespace NorveRel.Plate {
	public class BlastRunTrackLoader : ITrackLoader {

		public void Validate(IMapItem mapItem, TrackInfo trackInfo) {
			if (!mapItem.MapId.IsValid)
				throw new ArgumentException("mapItem.MapId is invalid", nameof(mapItem));
			if (string.IsNullOrEmpty(trackInfo.Name))
				throw new ArgumentException("Name should not be empty", nameof(trackInfo));
		}

		public ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null) {
			// Without a track id the result is null, not empty track data.
			if (!trackInfo.TrackId.HasValue) return null;
			FillBlastRunTrackData(conn.Db, trackInfo.TrackId.Value, out BlastRun blastRun, out var alignedSequenceMap, out var hits);
			if (blastRun == null)
				blastRun = new BlastRun { Id = NumId.INVALID_ID, IsPartitioned = false };
			// A null IS_PARTITIONED column reads as true, so such runs skip this partitioning
			// step.
			if (!blastRun.IsPartitioned)
				hits = BlastUtils.PartitionMapHits(hits);
			return new BlastRunTrackData {
				Hits = hits,
				BlastRun = blastRun,
				AlignedSequencesMap  = alignedSequenceMap
			};
		}

		/// <summary>
		/// Fills the three out values and returns the number of hits read.
		/// </summary>
		private int FillBlastRunTrackData(QualaraDb db, NumId trackId, out BlastRun blastRun, out IDictionary<NumId, BlastAlignedSequence> alignedSequenceMap, out IList<BlastHit> hits) {
			NumId lastRunId = NumId.INVALID_ID;
			blastRun = null;
			using (var result = QualaraDbHelper.SelectB(db,
				@"select /*+ first_rows*/ blast_run_id, display_name, description, seq_type, is_partitioned, aligned_seq_url, aligned_seq_view "+
				 " from blast_run br "+
				 " where exists(select 1 from blast_hit where track_id = :trackId and blast_run_id = br.blast_run_id)",
				"trackId", trackId)) {
				// Only the first run row is read, and every hit gets that run's id as RunId; if no
				// row exists, RunId stays the invalid id.
				if (result.NextRow()) {
					lastRunId = result.GetNumId("BLAST_RUN_ID");
					blastRun = new BlastRun {
						Id = lastRunId,
						Name = result.GetString("DISPLAY_NAME"),
						Description = result.GetString("DESCRIPTION"),
						SequenceType = BlastRun.ParseSequenceType(result.GetString("SEQ_TYPE")),
						IsPartitioned = result.GetBooleanNullable("IS_PARTITIONED") ?? true,
						AlignedSeqUrl = result.GetString("aligned_seq_url"),
						AlignedSeqViewName = result.GetString("aligned_seq_view")
					};
				}
			}
			var alignedSeqIds = new HashSet<NumId>();

			alignedSequenceMap = new Dictionary<NumId, BlastAlignedSequence>();
			// Ordering by hit id then HSP id is what keeps rows of one hit adjacent, which the
			// grouping loop below depends on.
			using (var result = QualaraDbHelper.SelectB(db, @"SELECT /*+ rule */ 
  BLAST_ALIGNED_SEQ_ID,
  BLAST_HIT_ID,
  T.DISPLAY_NAME AS HIT_NAME,
  BLAST_HSP_ID, ALIGNED_SEQ_START, ALIGNED_SEQ_END, GENOME_SEQ_START, GENOME_SEQ_END, PERCENT_IDENTITY, 
score, log10_evalue, log10_pvalue
FROM BLAST_HIT T
JOIN BLAST_HSP USING(BLAST_HIT_ID)
JOIN BLAST_ALIGNED_SEQ S USING(BLAST_ALIGNED_SEQ_ID)
JOIN BLAST_RUN R USING(BLAST_RUN_ID)
WHERE TRACK_ID = :trackId
ORDER BY BLAST_HIT_ID, BLAST_HSP_ID", 
				"trackId", trackId)) {
				hits = new List<BlastHit>();
				IList<BlastHspBase> hsps = null;
				NumId lastHitId = NumId.INVALID_ID;
				foreach (var entryResult in result) {
					NumId alignedSeqId = entryResult.GetNumId("BLAST_ALIGNED_SEQ_ID");
					alignedSeqIds.Add(alignedSeqId);
					NumId hitId = entryResult.GetNumId("BLAST_HIT_ID");
					// A new hit starts when the hit id changes or on the first row. Rows with hit
					// ids 5, 5, 7 give two hits, the first holding two HSPs.
					if (lastHitId != hitId || hsps == null) {
						hsps = new List<BlastHspBase>();
						hits.Add(new BlastHit() {
							Id = hitId,
							Name = entryResult.GetString("HIT_NAME"),
							Hsps = hsps,
							AlignedSequenceId = alignedSeqId,
							RunId = lastRunId
						});
					}
					var hsp = new BlastHsp();
					QualaraDbBlastRunTrackDao.PopulateHspBase(hsp, entryResult);
					QualaraDbBlastRunTrackDao.PopulateHspScore(hsp, entryResult);
					hsps.Add(hsp);
					lastHitId = hitId;
				}
			}

			// Aligned sequence ids were gathered in a set, so each is fetched once; SplitInClause
			// batches them for the IN list.
			foreach (var ids in Qualara.Db.QueryUtils.SplitInClause(alignedSeqIds)) {
				using (var alignedSeqRs = db.SelectB(@"SELECT 
  BLAST_ALIGNED_SEQ_ID, DISPLAY_NAME AS ALIGNED_SEQ_NAME, ACCESSION_NO AS ALIGNED_SEQ_ACCESSION, DESCRIPTION AS ALIGNED_SEQ_DESCRIPTION, SEQ_LENGTH AS ALIGNED_SEQ_LENGTH
FROM BLAST_ALIGNED_SEQ
WHERE BLAST_ALIGNED_SEQ_ID in (:sids<list(numid)>)", "sids", ids)) {
					while (alignedSeqRs.NextRow()) {
						NumId alignedSeqId = alignedSeqRs.GetNumId("blast_aligned_seq_id");
						// Add throws on a repeated id; ids from the set are distinct across
						// batches.
						alignedSequenceMap.Add(alignedSeqId, new BlastAlignedSequence() {
							Id = alignedSeqId,
							Accession = alignedSeqRs.GetString("ALIGNED_SEQ_ACCESSION"),
							Name = alignedSeqRs.GetString("ALIGNED_SEQ_NAME"),
							Description = alignedSeqRs.GetString("ALIGNED_SEQ_DESCRIPTION"),
							Length = alignedSeqRs.GetInt32Nullable("ALIGNED_SEQ_LENGTH")
						});
					}
				}
			}
			return hits.Count;
		}
	}
}
