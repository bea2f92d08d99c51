/*
 * Narrows the multi-column bulk update to one search column. Each AddUpdate wraps its single set
 * of search values in a one-element list, so a row updates where that column matches any given
 * value.
 */
using System.Collections.Generic;
using Qualara.Common;

namespace Qualara.Db {
	public class BulkUpdateConditionSqlOperation : BulkUpdateMultiWhereClauseSqlOperation {
		public BulkUpdateConditionSqlOperation(QualaraDb db, string tableName,
			string columnToUpdate, string queryColumn, int maxVarsPerOrClause = 5)
			: base(db, tableName, columnToUpdate, new string[] { queryColumn }, maxVarsPerOrClause) {
		}

		public void AddUpdate(object newColumnValue, ICollection<object> searchValues) {
			base.AddUpdate(newColumnValue, new List<ICollection<object>> { searchValues });
		}

		public void AddUpdate(object newColumnValue, params object[] searchValues) {
			AddUpdate(newColumnValue, (ICollection<object>)searchValues);
		}
	}
}
