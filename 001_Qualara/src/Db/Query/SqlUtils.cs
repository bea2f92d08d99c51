namespace Qualara.Db.Query
{
    public static class SqlUtils
    {
        /// <summary>
        /// Returns the sql clauses required for testing an interval intersection for many use-cases. 
        /// </summary>
        /// <param name="startA"></param>
        /// <param name="endA"></param>
        /// <param name="startB"></param>
        /// <param name="endB"></param>
        /// <returns></returns>
        public static string BuildIntervalIntersectionClause(string startA, string endA, string startB, string endB)
        {
            // Tests all eight endpoint containments in both argument orders, so intervals match
            // even when a start is greater than its end; a null bound makes its between tests not
            // true.
            return string.Format(@"(  ({2} between {0} and {1}) or   ({3} between {0} and {1}) or   ({2} between {1} and {0}) or   ({3} between {1} and {0}) or   ({0} between {2} and {3}) or   ({1} between {2} and {3}) or   ({0} between {3} and {2}) or   ({1} between {3} and {2}))", startA, endA, startB, endB);
        }
    }
}
