/*
 * Hands begin, rollback and commit through to the wrapped QualaraDb only when it is not read-only;
 * on a read-only database these calls do nothing.
 */
namespace Qualara.Db {
	/// <summary>
	/// Owns the QualaraDb: disposing closes it.
	/// </summary>
	public sealed class AutoDisposingQualaraDbConnection : IQualaraDbConnection {
		public QualaraDb Db { get; }

		public AutoDisposingQualaraDbConnection(QualaraDb db) {
			this.Db = db;
		}

		public void Dispose() {
			Db.Dispose();
		}

		public void BeginTransaction() {
			if (!Db.ReadOnly) {
				Db.BeginTransaction();
			}
		}

		public void Rollback() {
			if (!Db.ReadOnly) {
				Db.Rollback();
			}
		}

		public void Commit() {
			if (!Db.ReadOnly) {
				Db.Commit();
			}
		}
	}
}
