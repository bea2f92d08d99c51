/*
 * Reads sequence text and lengths for a genome DNA id from genome_dna_vw, opening a read-only
 * connection for each call. GetDirectSequenceFragments validates the intervals and then tries the
 * fast path, which takes every fragment as a substring of the seq column in one row. If that path
 * throws, it logs the error, sets safeMode, and uses the slow path for this call and for every
 * later call on the instance. The slow path builds SQL substr expressions over pieces of at most
 * 4000 characters, up to ten per query, and joins their results through AppendSeqPieces.
 */
using Qualara.Common;
using Qualara.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace NorveRel.Sequence
{
	/// <summary>
	/// Remote sequence dao: uses remote database to access sequences
	/// </summary>
	public class CrsDbSequenceDao : CrsDbDao, ISequenceDao
	{
		#region "Fields"

		/// <summary>
		/// Set when the fast path fails and never cleared, so the instance stays on the slow path
		/// from then on.
		/// </summary>
		private bool safeMode;

		#endregion

		/// <summary>
		/// Get sequence fragments form remote database
		/// </summary>
		public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(
			NumId genomeDnaId, ICollection <Interval> intervals
		)
		{
			if (intervals == null)
				throw new ArgumentNullException("intervals");
			// Only DIR-oriented intervals are accepted; the first OPP interval found is named in
			// the exception.
			var offendNucRange = intervals.FirstOrDefault(iv => (iv.Ori == ORI.OPP));
			if (offendNucRange != null) {
				throw new ArgumentException(
					String.Format("All nuc ranges must be in the DIR orientation. " +
						"Offending nuc range is: [{0}, {1}]",
						offendNucRange.Start, offendNucRange.End),
					"intervals");
			}
			if (!safeMode)
				try {
					return GetDirectSequenceFragmentsFast(genomeDnaId, intervals);
				} catch (Exception e) {
					Trace.TraceError("Error reading sequence fragments; switching to slow mode: {0} {1}\n{2}",
						ReflectionUtils.ToReadableTypeName(e.GetType().FullName), e.FullMessage(), e.FullStackTrace().FilterStackTrace());
					safeMode = true;
				}
			return GetDirectSequenceFragmentsSlow(genomeDnaId, intervals);
		}

		public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragmentsFast(
			NumId genomeDnaId, ICollection<Interval> intervals
		)
		{
			var result = new List<KeyValuePair<Interval, string>>();
			if (intervals == null || intervals.Count == 0)
				return result;
			using (var docm = OpenConnection(readOnly: true)) {
				using (var rs = docm.Db.SelectB("select seq, seq_len from genome_dna_vw where genome_dna_id = :genomeDnaId", "genomeDnaId", genomeDnaId)) {
					// If no row exists for the id, the result is empty rather than an error.
					if (!rs.NextRow())
						return result;
					var seqLen = rs.GetInt32("seq_len");
					foreach (var interval in intervals) {
						// Clamps to [0, seqLen - 1]: with seqLen 100, [-5, 120] becomes [0, 99].
						// An interval lying wholly outside ends with Left > Right and is skipped,
						// so the result can hold fewer entries than the input.
						var iv = new Interval(Math.Max(interval.Start, 0), Math.Min(interval.End, seqLen - 1));
						if (iv.Left <= iv.Right) {
							var seq = rs.GetSubstring("seq", iv.Left, iv.Length);
							// A short or missing substring throws, which in
							// GetDirectSequenceFragments switches the instance to slow mode.
							if (seq == null || seq.Length != iv.Length)
								throw new CrsDbException(String.Format("Failed to load sequence for genomeDnaId = {0}, interval = {1}", genomeDnaId, iv));
							result.Add(new KeyValuePair<Interval, string>(iv, seq));
						}
					}
				}
			}
			return result;
		}

		public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragmentsSlow(
			NumId genomeDnaId, ICollection<Interval> intervals
		)
		{
			var result = new List<KeyValuePair<Interval, string>>();
			if (intervals == null || intervals.Count == 0)
				return result;
			using (var docm = OpenConnection(readOnly: true)) {
				int seqLen;
				using (var rs = docm.Db.SelectB("select seq_len from genome_dna_vw where genome_dna_id = :genomeDnaId", "genomeDnaId", genomeDnaId)) {
					if (!rs.NextRow())
						return result;
					seqLen = rs.GetInt32(0);
				}
				// in oracle lenght of return value from substr is limited to 4000, so
				// interval is chopped up to 4k intervals
				var query = new StringBuilder();
				var seq = new StringBuilder();
				foreach (var interval in intervals) {
					var iv = new Interval(Math.Max(interval.Start, 0), Math.Min(interval.End, seqLen - 1));
					if (iv.Left > iv.Right)
						continue; // skip whole iterval which is outside of [0, seqLen)
					seq.Clear();
					query.Clear();
					query.Append("select ");
					var selExpressionsSoFar = 0;
					// Trace for a 45,000-base interval: it splits into twelve pieces. When the
					// eleventh piece arrives, ten expressions are pending, so those ten are
					// queried first; the last two are queried after the loop.
					foreach (var ivfrag in iv.Chop(4000)) {
						if (selExpressionsSoFar > 0) {
							if (selExpressionsSoFar >= 10) {
								AppendSeqPieces(docm.Db, seq, query, selExpressionsSoFar, genomeDnaId);
								selExpressionsSoFar = 0;
								query.Clear();
								query.Append("select ");
							} else {
								query.Append(", ");
							}
						}
						// SQL substr counts from 1, hence Start + 1.
						query.Append(String.Format("to_char(substr(seq, {0}, {1}))", ivfrag.Start + 1, ivfrag.Length));
						selExpressionsSoFar++;
					}
					if (selExpressionsSoFar > 0) {
						AppendSeqPieces(docm.Db, seq, query, selExpressionsSoFar, genomeDnaId);
					}
					result.Add(new KeyValuePair<Interval, string>(iv, seq.ToString()));
				}
			}
			return result;
		}

		private void AppendSeqPieces(QualaraDb db, StringBuilder seq, StringBuilder query, int clauseCount, NumId genomeDnaId)
		{
			// The caller has built the select list, and the FROM clause is added here; columns 0
			// to clauseCount - 1 are appended in order, and a missing row throws CrsDbException.
			query.Append(" from genome_dna_vw where genome_dna_id = :gid");
			using (var rs = db.SelectB(query.ToString(), "gid", genomeDnaId)) {
				if (!rs.NextRow())
					throw new CrsDbException("No sequence rows returned for GENOME_DNA_ID " + genomeDnaId);
				for (var j = 0; j < clauseCount; j++)
					seq.Append(rs.GetString(j));
			}
		}

		/// <summary>
		/// Get bases number for sequence (via a lightweight query)
		/// </summary>
		public int GetSequenceLength(NumId genomeDnaId)
		{
			using (var docm = OpenConnection(readOnly: true)) {
				using (var rs = docm.Db.SelectB("select seq_len from genome_dna_vw where genome_dna_id = :genomeDnaId", "genomeDnaId", genomeDnaId)) {
					if (rs.NextRow())
						return rs.GetInt32(0);
				}
			}
			// A return of -1 means there is no row for the id.
			return -1;
		}
	}
}
