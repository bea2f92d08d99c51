/*
 * Reads and writes version information in a Qualara database: the newest process_run row, and the
 * data_version table that records when each category of data last changed for a map set and key.
 * Readers open their own connection. Writers either open one and commit, or work on the caller's
 * connection without committing. Each data-version operation first checks that its tables exist
 * and returns an empty result, false or zero when they do not. Writing a data version deletes the
 * matching row and inserts a new one, after missing category rows have been added to
 * data_version_category.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Qualara.Db;

namespace NorveRel.Version
{
	public class QualaraDbVersionDao : CrsDbDao, IVersionDaoInternal
	{
		private const string DATA_VERSION_TABLE = "DATA_VERSION";
		private const string DATA_CATEGORY_TABLE = "DATA_VERSION_CATEGORY";

		public VersionInfo GetLatestVersion()
		{
			// Only the first row of the descending date order is read, which is the newest run; an
			// empty table gives null.
			using (var conn = OpenConnection(true))
			using (var cursor = conn.Db.Select("select run_id, description, date_created from process_run order by date_created desc"))
			{
				if (cursor.MoveNext())
				{
					return new VersionInfo
					{
						LatestProcessRun = new CommonModels.ProcessRun()
						{
							RunId = cursor.GetNumId("run_id"),
							Description = cursor.GetString("description"),
							DateCreated = cursor.GetDateTime("date_created")
						}
					};
				}
			}

			return null;
		}

		public DataVersionInfo GetLatestDataVersion()
		{
			var dataVersions = new List<DataVersion>();
			using (var conn = OpenConnection(true))
			{
				// Supported = false tells callers the table is missing, as opposed to present but
				// empty.
				if (!QualaraDbHelper.TablesExist(conn.Db, new[] {DATA_VERSION_TABLE}))
				{
					return new DataVersionInfo
					{
						Supported = false,
						DataVersions = null
					};
				}

				// Grouping keeps one row per map set, category and key, with its latest
				// modification time.
				using (var cursor = conn.Db.Select(
					@"select map_set_id, data_category, data_key, max(date_modified) date_modified from data_version group by map_set_id, data_category, data_key"))
				{
					while (cursor.NextRow())
					{
						var category = cursor.GetString("data_category");
						DataVersionCategory dataVersionCategory;
						// Categories stored in the database but not in the enum are logged and
						// skipped, so one unknown value does not stop the read.
						if (!Enum.TryParse(category, out dataVersionCategory))
						{
							Trace.TraceError($"Ignoring unknown category: {category}");
							continue;
						}

						dataVersions.Add(new DataVersion
						{
							MapSetId = cursor.GetNumIdNullable("map_set_id") ?? NumId.INVALID_ID,
							Category = dataVersionCategory,
							Key = cursor.GetString("data_key") ?? string.Empty,
							DateModified = cursor.GetDateTime("date_modified").ToUniversalTime()
						});
					}
				}
			}

			return new DataVersionInfo
			{
				Supported = true,
				DataVersions = dataVersions
			};
		}

		public int UpdateDataVersion(ICollection<DataVersion> newDataVersions)
		{
			// Null or empty input returns 0 before any connection is opened.
			if (newDataVersions == null || newDataVersions.Count == 0)
			{
				return 0;
			}

			using (var conn = OpenConnection())
			{
				// If category rows cannot be ensured, because the table is missing or an error
				// occurred, nothing is written and 0 is returned; Commit is reached only after the
				// update has run.
				if (
					!InsertCategoriesIfNeeded(conn.Db,
						newDataVersions.Select(dv => dv.Category)))
				{
					return 0;
				}

				var result = RunUpdateDataVersion(conn, newDataVersions);
				conn.Commit();
				return result;
			}
		}

		/// <summary>
		/// Same steps as UpdateDataVersion, but on the caller's connection, so committing is up to
		/// the caller.
		/// </summary>
		public static int UpdateDataVersionNoCommit(QualaraDb db, ICollection<DataVersion> newDataVersions)
		{
			if (!InsertCategoriesIfNeeded(db, newDataVersions.Select(dv => dv.Category)))
			{
				return 0;
			}

			return RunUpdateDataVersion(db, newDataVersions);
		}

		/// <summary>
		/// Returns false when the category table is missing or any read or insert throws, and true
		/// otherwise, swallowing errors. Each distinct category whose enum name is not stored yet
		/// is inserted with its description from DataVersionDescriptions.
		/// </summary>
		private static bool InsertCategoriesIfNeeded(QualaraDb db, IEnumerable<DataVersionCategory> categories)
		{
			if (!QualaraDbHelper.TablesExist(db, new[] {DATA_CATEGORY_TABLE}))
			{
				return false;
			}

			try
			{
				var dbCategories = new List<string>();
				using (var cursor = db.Select("select data_category from data_version_category"))
				{
					while (cursor.NextRow())
					{
						dbCategories.Add(cursor.GetString(0));
					}
				}

				foreach (var notIncludedCategory in categories.Distinct().Where(c => !dbCategories.Exists(d => d == c.ToString())))
				{
					db.Dml("insert into data_version_category(data_category,description) values(:cat,:description)", "cat", notIncludedCategory, "description", DataVersion.DataVersionDescriptions[notIncludedCategory] );
				}

				return true;
			}
			catch (Exception)
			{
				// Ignore the error...
				return false;
			}
		}


		/// <summary>
		/// Besides the delete and insert for each version, this overload first adds missing
		/// category names without descriptions. It returns the summed row counts of the inserts
		/// only.
		/// </summary>
		public static int RunUpdateDataVersion(IQualaraDbConnection conn, ICollection<DataVersion> newDataVersions)
		{
			if (newDataVersions == null || newDataVersions.Count == 0)
			{
				return 0;
			}
			if (!QualaraDbHelper.TablesExist(conn.Db, new[] {DATA_VERSION_TABLE}))
			{
				return 0;
			}
			var db = conn.Db; 
			var dbCategories = new List<string>();
			using (var cursor = db.Select("select data_category from data_version_category"))
			{
				while (cursor.NextRow())
				{
					dbCategories.Add(cursor.GetString(0));
				}
			}

			// Except yields each missing name once, even when several versions share a category.
			foreach (var notIncludedCategory in newDataVersions.Select(c => c.Category.ToString())
				.Except(dbCategories))
			{
				db.Dml("insert into data_version_category(data_category) values(:category)", "category",
					notIncludedCategory);
			}

			var rowCount = 0;
			foreach (var newDataVersion in newDataVersions)
			{
				object[] args =
				{
					"mapSetId", newDataVersion.MapSetId.IsValid ? (NumId?) newDataVersion.MapSetId : null,
					"dataCategory", newDataVersion.Category,
					"dataKey", newDataVersion.Key,
				};

				// Absent values use 'is null' because '= null' matches no row in SQL; this way the
				// delete targets the same map set, category and key that the insert writes.
				var whereClause = "WHERE data_category = :dataCategory AND " +
				                  (newDataVersion.MapSetId.IsValid ? "map_set_id=:mapSetId" : "map_set_id is null") +
				                  " AND " + (newDataVersion.Key != null ? "data_key=:dataKey" : "data_key is null");
				// ReSharper disable once PossibleNullReferenceException
				conn.Db.Dml("DELETE FROM data_version " + whereClause, args);
				rowCount +=
					// ReSharper disable once PossibleNullReferenceException
					conn.Db.Dml(
						"INSERT INTO data_version (map_set_id, data_category, data_key) VALUES (:mapSetId, :dataCategory, :dataKey)",
						args);
			}

			return rowCount;
		}

		/// <summary>
		/// Does not touch data_version_category; UpdateDataVersion and UpdateDataVersionNoCommit
		/// run InsertCategoriesIfNeeded before it.
		/// </summary>
		private static int RunUpdateDataVersion(QualaraDb db, ICollection<DataVersion> newDataVersions)
		{
			if (newDataVersions == null || newDataVersions.Count == 0)
			{
				return 0;
			}
			if (!QualaraDbHelper.TablesExist(db, new[] { DATA_VERSION_TABLE }))
			{
				return 0;
			}

			var rowCount = 0;
			foreach (var newDataVersion in newDataVersions)
			{
				object[] args =
				{
					"mapSetId", newDataVersion.MapSetId.IsValid ? (NumId?) newDataVersion.MapSetId : null,
					"dataCategory", newDataVersion.Category,
					"dataKey", newDataVersion.Key,
				};

				var whereClause = "WHERE data_category = :dataCategory AND " +
								  (newDataVersion.MapSetId.IsValid ? "map_set_id=:mapSetId" : "map_set_id is null") +
								  " AND " + (newDataVersion.Key != null ? "data_key=:dataKey" : "data_key is null");
				// ReSharper disable once PossibleNullReferenceException
				db.Dml("DELETE FROM data_version " + whereClause, args);
				rowCount +=
					// ReSharper disable once PossibleNullReferenceException
					db.Dml(
						"INSERT INTO data_version (map_set_id, data_category, data_key) VALUES (:mapSetId, :dataCategory, :dataKey)",
						args);
			}

			return rowCount;
		}

		/// <summary>
		/// Delete map set references
		/// </summary>
		/// <param name="db">an open connection to qualara</param>
		/// <param name="mapSetId">map set identifier</param>
		public static void DeleteMapSetReferences(QualaraDb db, NumId mapSetId)
		{
			// Both tables must exist; otherwise nothing is done.
			if (!QualaraDbHelper.TablesExist(db, new[] { DATA_VERSION_TABLE, DATA_CATEGORY_TABLE }))
			{
				return;
			}
			// After the map set's rows are deleted, a global MAP_SET entry with null map set and
			// key is recorded. Failures in that second step are ignored, but the delete itself can
			// still throw.
			db.Dml("delete from data_version where map_set_id=:mapSetId", "mapSetId", mapSetId);
			try
			{
				InsertCategoriesIfNeeded(db, new List<DataVersionCategory> { DataVersionCategory.MAP_SET });
				db.Dml("insert into data_version(data_category) values('" + DataVersionCategory.MAP_SET.ToString() + "')");
			}
			catch (Exception)
			{
				// Ignore the error...
			}
		}
	}
}
