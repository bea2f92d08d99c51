/*
 * Base for file-based database helpers: subclasses name the provider and create databases, and
 * presence is a file-existence check made under SyncRoot.
 */
using System.IO;

namespace Qualara.Db {
	public abstract class QualaraFileDbHelperBase : IQualaraFileDbHelper {
		protected readonly object SyncRoot = new object();

		#region Abstract members

		public abstract string ProviderName { get; }

		public abstract void CreateDatabase(string dbName, string path);

		#endregion

		#region IQualaraFileDbHelper Members

		public bool IsDatabasePresent(string filePath) {
			lock (SyncRoot) {
				return File.Exists(filePath);
			}
		}

		#endregion
	}
}
