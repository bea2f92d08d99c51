using System.Diagnostics;

namespace Qualara.Db {
	/// <summary>
	/// Shares a QualaraDb it does not own; Dispose leaves it open.
	/// </summary>
	public sealed class NonDisposingQualaraDbConnection : IQualaraDbConnection {
		public QualaraDb Db { get; }

		//value would indicate who's not calling dispose; just for debugging purpose, not used in app
		internal readonly StackTrace StackTrace;

		public NonDisposingQualaraDbConnection(QualaraDb db) {
			this.Db = db;
			// The stack trace records where this wrapper was created.
			StackTrace = new StackTrace();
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

		public void Dispose() {
			if (!Db.ReadOnly) {
				// Any uncommitted work is rolled back, so callers must Commit before disposing.
				Db.Rollback(); //assume that someone forgot to either rollback or commit trx
			}
		}
	}
}
