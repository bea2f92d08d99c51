/*
 * Sorts by Id, putting elements without an Id first and using the key's own CompareTo when both
 * have one.
 */
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Export
{
    /// <summary>
    /// Compares Feature Ids Ascending.  Nulls come before numbers.
    /// </summary>
    public class ResolvedExportElementComparer : IComparer<ResolvedExportElement>
    {
        public int Compare(ResolvedExportElement x, ResolvedExportElement y)
        {
            if (x.Id == null)
            {
                if (y.Id != null) return -1;
                return 0;
            }
            else if (y.Id != null) return x.Id.CompareTo(y.Id);
            // Only x has an Id here, so it sorts after y.
            return 1;
        }
    }
}
