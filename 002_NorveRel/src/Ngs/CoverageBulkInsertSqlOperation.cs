/*
 * Batches rows for a bulk insert into COVERAGE_BIN. A pending batch is run before any row whose
 * size estimate would bring SqlByteSize up to MaxSqlByteSize.
 */
using Qualara.Db;

namespace NorveRel.Ngs {
	public class CoverageBulkInsertSqlOperation : BulkInsertSqlOperation {
		public readonly QualaraDb DB;

		public CoverageBulkInsertSqlOperation(QualaraDb db) : base(db, "COVERAGE_BIN",
			"LIB_GENOME_PAIR_ID", "POS", "BLOCK", "MAX_VALUE", "SUM_VALUE") {

			DB = db;
		}

		private bool CanAdd(byte[] tile) {
			return base.CanAdd() && CanAddSize(GetCoverageTotalSize(tile));
		}

		/// <summary>
		/// The estimate is a fixed 36 bytes plus the block length. For example, a 100-byte block
		/// counts as 136, and a null block counts as 36.
		/// </summary>
		private int GetCoverageTotalSize(byte[] tile) {
			return 20 + (tile?.Length ?? 0) + 8 + 8;
		}

		private bool CanAddSize(int size) {
			return size + SqlByteSize < MaxSqlByteSize;
		}

		public void AddIfCan(NumId pairId, int position, byte[] block, long max, long sum) {
			if (!CanAdd(block))
				Execute();

			SqlByteSize += GetCoverageTotalSize(block);

			Add(pairId, position, block, max, sum);
		}

		public void Execute() {
			Execute(DB, true);
		}
	}
}
