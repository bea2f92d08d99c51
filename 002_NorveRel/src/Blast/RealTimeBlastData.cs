/*
 * Holds the in-memory result of one real-time BLAST: the run, its query sequences, its hits and
 * its HSPs, with lookups by id and cached alignment text.
 */
using System.Collections.Generic;

using Qualara.Db;

using NorveRel.Plate;

namespace NorveRel.Blast
{
	public class RealTimeBlastData
	{
		public BlastRun BlastRun { get; set; }

		public IDictionary<NumId, BlastAlignedSeqInfo> AlignedSeqs { get; set; }

		public IDictionary<NumId, string> AlignmentCache { get; set; }

		public IList<BlastHitResult> AllHits { get; set; }

		public IList<BlastHspResult> AllResults { get; set; }

		public IDictionary<NumId, BlastHspResult> HspsById { get; set; }

		public IDictionary<NumId, BlastHitResult> HitsById { get; set; }

		public string BlastFilePath { get; set; }

		/// <summary>
		/// Only four collections are created here. BlastRun, HitsById, HspsById and BlastFilePath
		/// start null until a caller sets them.
		/// </summary>
		public RealTimeBlastData()
		{
			this.AlignedSeqs = new Dictionary<NumId, BlastAlignedSeqInfo>();
			this.AlignmentCache = new Dictionary<NumId, string>();
			this.AllHits = new List<BlastHitResult>();
			this.AllResults = new List<BlastHspResult>();
		}
	}
}
