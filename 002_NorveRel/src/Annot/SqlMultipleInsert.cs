/*
 * Collects value tuples as raw SQL text and renders them, with a table name and a field list, into
 * one command string for the chosen provider. Both the field list and each values string are
 * inserted verbatim, so callers supply them with their own parentheses, for example (ID, NAME) and
 * (1, 'a').
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Db;
using Qualara.Db.Query;

namespace NorveRel.Annot
{
    public class SqlMultipleInsert
    {
        private readonly string fieldsString;
        private readonly string tableName;
        private readonly bool forceNonBulkInsert;

        /// <summary>
        /// Kept in insertion order, which becomes the row order of the built command; Clear empties
        /// it so one instance can build several batches.
        /// </summary>
        private readonly IList<string> valuesList;

        public SqlMultipleInsert(string tableName, string fieldsString, bool forceNonBulkInsert = false)
        {
            this.tableName = tableName;
            this.fieldsString = fieldsString;
            this.forceNonBulkInsert = forceNonBulkInsert;
            this.valuesList = new List<string>();
        }

        public void Clear()
        {
            valuesList.Clear();
        }

        public int GetRecordsCount()
        {
            return valuesList.Count;
        }
        public void AddValues(string valuesString)
        {
            valuesList.Add(valuesString);
        }

        /// <summary>
        /// MySQL uses one multi-row VALUES list, and Oracle uses INSERT ALL inside a PL/SQL block.
        /// Any other provider falls back to separate INSERT statements.
        /// </summary>
        public string BuildSqlCommand(QualaraDbProvider provider = QualaraDbProvider.Oracle)
        {
            var sqlBuilder = new StringBuilder();

            // forceNonBulkInsert overrides the provider, and the provider defaults to Oracle when
            // none is given.
            if (forceNonBulkInsert)
            {
                AppendNonBulk(sqlBuilder);
            }
            else
            {
                switch (provider)
                {
                    case QualaraDbProvider.MySQL:
                        {
                            // With tuples (1,2) and (3,4) on table T, this gives INSERT INTO T,
                            // the field list, VALUES and the two tuples joined by a comma and a
                            // newline; with no tuples the text ends after VALUES.
                            sqlBuilder.Append("INSERT INTO " + tableName + "\n   " + this.fieldsString + "\nVALUES\n");
                            for (int i = 0; i < valuesList.Count; i++)
                            {
                                sqlBuilder.Append((i == 0 ? "   " : ",\n   ") + valuesList[i]);
                            }

                            break;
                        }
                    case QualaraDbProvider.Oracle:
                        {
                            sqlBuilder.Append("BEGIN INSERT ALL");
                            for (int i = 0; i < valuesList.Count; i++)
                            {
                                sqlBuilder.Append("\n INTO " + tableName + "    " + this.fieldsString + "\n VALUES    " + valuesList[i]);
                            }
                            // INSERT ALL needs a subquery; dual returns one row, so each INTO
                            // branch inserts its tuple once.
                            sqlBuilder.Append("\nSELECT * FROM dual; END;");

                            break;
                        }
                    // Every other provider uses separate INSERT statements.
                    default:
                        {
                            AppendNonBulk(sqlBuilder);
                            break;
                        }
                }
            }

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Statements are joined by a semicolon and a newline, with none after the last, so an
        /// empty values list yields an empty string.
        /// </summary>
        private void AppendNonBulk(StringBuilder builder)
        {
            for (int i = 0; i < valuesList.Count; i++)
            {
                builder.Append((i == 0 ? "" : ";\n") + "INSERT INTO " + tableName + "  " + this.fieldsString + " VALUES " + valuesList[i]);
            }
        }
    }
}
