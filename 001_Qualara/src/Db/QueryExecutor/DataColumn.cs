/*
 * Pairs a column's position in a result row with its name; DataRow indexes values by both.
 */
namespace Qualara.Db.QueryExecutor {
    public class DataColumn {

        public int Ordinal { get; private set; }
        public string Name { get; private set; }

        public DataColumn(int ordinal, string name) {
            Ordinal = ordinal;
            Name = name;
        }
    }
}
