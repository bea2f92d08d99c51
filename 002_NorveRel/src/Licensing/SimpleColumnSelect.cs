/*
 * Immutable triple naming a table alias, a column name and a table prefix, visible only inside
 * this assembly and holding no logic.
 */
namespace NorveRel.Licensing
{
    using Qualara.Db;

    internal struct SimpleColumnSelect
    {
        public readonly string TableAlias;
        public readonly string ColumnName;
        public readonly string TablePrefix;

        public SimpleColumnSelect(string tableAlias, string columnName, string tablePrefix)
        {
            this.TableAlias = tableAlias;
            this.ColumnName = columnName;
            this.TablePrefix = tablePrefix;
        }
    }
}
