/*
 * Reads the primary, foreign and unique key constraints that cover one column from the database
 * catalog into ConstraintInfo objects, and drops a named foreign key. MySQL rows bring the
 * referenced schema, table and column in one query. Oracle rows carry only the referenced
 * constraint name, which a second pass resolves with one catalog query per constraint.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Qualara.Db;
using Qualara.Db.Query;

namespace NorveRel.Annot
{
    /// <summary>
    /// Don't use it plz
    /// </summary>
    public static class ConstraintsTools
    {
        /// <summary>
        /// Allows only letters, digits, underscore, $, # and dot across the whole string; names
        /// with spaces, quotes or semicolons do not match.
        /// </summary>
        private static readonly Regex SafeIdentifierRegex = new Regex(@"^[A-Za-z0-9_$#.]+$");

        public static List<ConstraintInfo> GetConstraintsInfo(QualaraDb db, string tableName, string columnName)
        {
            var constraintsList = new List<ConstraintInfo>();
            // The same databaseName parameter bounds both the constraint schema and the table
            // schema, so only constraints of the connected database are returned.
            string mysql = @"
select 
   kcu.*
   , tc.CONSTRAINT_TYPE
from 
	information_schema.KEY_COLUMN_USAGE as kcu 
	join information_schema.TABLE_CONSTRAINTS as tc on 
			tc.CONSTRAINT_CATALOG = kcu.CONSTRAINT_CATALOG
			and tc.CONSTRAINT_SCHEMA = kcu.CONSTRAINT_SCHEMA
			and tc.CONSTRAINT_NAME = kcu.CONSTRAINT_NAME
			and tc.TABLE_SCHEMA = kcu.TABLE_SCHEMA
			and tc.TABLE_NAME = kcu.TABLE_NAME
where
	kcu.CONSTRAINT_SCHEMA = :databaseName 
   and kcu.TABLE_SCHEMA = :databaseName
   and kcu.TABLE_NAME = :tableName
   and kcu.COLUMN_NAME = :columnName
";

            // The user_ views cover only tables owned by the connected user, and this query has no
            // databaseName placeholder.
            string oracle = @"
select 
  uc.*
  , ucc.*
from 
    user_constraints uc
    join user_cons_columns ucc on 
         uc.CONSTRAINT_NAME = ucc.CONSTRAINT_NAME
         and uc.OWNER = ucc.OWNER
         and uc.table_name = ucc.table_name
where 
   uc.table_name = :tableName
   and ucc.COLUMN_NAME = :columnName";
            string query = "";
            // Oracle stores unquoted names in upper case, so mixed-case input such as track_id is
            // matched as TRACK_ID.
            if (db.DbProvider == QualaraDbProvider.Oracle)
            {
                tableName = tableName.ToUpper();
                columnName = columnName.ToUpper();
                query = oracle;
            }
            else if (db.DbProvider == QualaraDbProvider.MySQL)
            {
                query = mysql;
            }

            var currentDb = db.Database;
            using (QualaraResultSet qualara = db.SelectB(query,
                "databaseName", currentDb,
                "tableName", tableName,
                "columnName", columnName
            ))
            {
                while (qualara.MoveNext())
                {
                    // The provider is checked again for each row to choose which catalog column
                    // names to read.
                    if (db.IsMySQL)
                    {
                        var constraint = new ConstraintInfo
                        {
                            DataBaseName = qualara.GetString("TABLE_SCHEMA"),
                            TableName = qualara.GetString("TABLE_NAME"),
                            ColumnName = qualara.GetString("COLUMN_NAME"),
                            ReferencedDataBaseName = qualara.GetString("REFERENCED_TABLE_SCHEMA"),
                            ReferencedTableName = qualara.GetString("REFERENCED_TABLE_NAME"),
                            ReferencedColumnName = qualara.GetString("REFERENCED_COLUMN_NAME"),
                            Name = qualara.GetString("CONSTRAINT_NAME")
                        };
                        // Any other text leaves Type at Unknown, the enum's first and default
                        // value.
                        var constraintType = qualara.GetString("CONSTRAINT_TYPE");
                        if (constraintType == "PRIMARY KEY")
                        {
                            constraint.Type = ConstraintInfo.ConstraintType.Primary;
                        }
                        else if (constraintType == "FOREIGN KEY")
                        {
                            constraint.Type = ConstraintInfo.ConstraintType.ForeignKey;
                        }
                        else if (constraintType == "UNIQUE")
                        {
                            constraint.Type = ConstraintInfo.ConstraintType.Unique;
                        }

                        constraintsList.Add(constraint);
                    }
                    else if (db.IsOracle)
                    {
                        var constraint = new ConstraintInfo
                        {
                            DataBaseName = qualara.GetString("OWNER"),
                            TableName = qualara.GetString("TABLE_NAME"),
                            ColumnName = qualara.GetString("COLUMN_NAME"),
                            ReferencedKeyName = qualara.GetString("R_CONSTRAINT_NAME"),
                            Name = qualara.GetString("CONSTRAINT_NAME")
                        };
                        // Oracle's single-letter codes are P for primary, R for referential
                        // (foreign key) and U for unique; other codes, such as C for check, keep
                        // Type at Unknown.
                        var constraintType = qualara.GetString("CONSTRAINT_TYPE");
                        if (constraintType == "P")
                        {
                            constraint.Type = ConstraintInfo.ConstraintType.Primary;
                        }
                        else if (constraintType == "R")
                        {
                            constraint.Type = ConstraintInfo.ConstraintType.ForeignKey;
                        }
                        else if (constraintType == "U")
                        {
                            constraint.Type = ConstraintInfo.ConstraintType.Unique;
                        }


                        constraintsList.Add(constraint);
                    }
                }
            }

            // Runs after the reader above is disposed. Each constraint triggers another catalog
            // query and only its first row is read, so a key over several columns yields whichever
            // column comes back first.
            if (db.IsOracle)
            {
                foreach (var constraint in constraintsList)
                {
                    using (var qualara = db.SelectB("select * from user_cons_columns where CONSTRAINT_NAME=:constraintName", "constraintName", constraint.ReferencedKeyName))
                    {
                        if (qualara.MoveNext())
                        {
                            constraint.ReferencedDataBaseName = qualara.GetString("OWNER");
                            constraint.ReferencedTableName = qualara.GetString("TABLE_NAME");
                            constraint.ReferencedColumnName = qualara.GetString("COLUMN_NAME");
                        }
                    }
                }
            }

            return constraintsList;
        }


        /// <summary>
        /// Returns without doing anything when either name fails the identifier pattern or the
        /// provider is neither MySQL nor Oracle.
        /// </summary>
        public static void DropForeignKey(QualaraDb db, string tableName, string constraintName)
        {
            if (!IsSafeIdentifier(tableName) || !IsSafeIdentifier(constraintName))
                return;

            if (db.IsMySQL)
            {
                // The names go into the statement text because DDL identifiers cannot be bind
                // parameters; the pattern check above is what limits them.
                db.DmlB($"ALTER TABLE {tableName} DROP FOREIGN KEY {constraintName}");
            }
            else if (db.IsOracle)
            {
                // Oracle drops a foreign key through the generic DROP CONSTRAINT form, which
                // removes any constraint kind by name.
                db.DmlB($"ALTER TABLE {tableName} DROP CONSTRAINT {constraintName}");
            }
        }

        private static bool IsSafeIdentifier(string identifier)
        {
            return !string.IsNullOrEmpty(identifier) && SafeIdentifierRegex.IsMatch(identifier);
        }

        /// <summary>
        /// Describes one constraint on one column; the Referenced fields describe the key a foreign
        /// key points to, and on Oracle they come from the second lookup.
        /// </summary>
        public class ConstraintInfo
        {
            public string Name { get; set; }
            public string DataBaseName { get; set; }
            public string TableName { get; set; }
            public string ColumnName { get; set; }

            public string ReferencedDataBaseName { get; set; }
            public string ReferencedTableName { get; set; }
            public string ReferencedColumnName { get; set; }

            public ConstraintType Type { get; set; }

            public enum ConstraintType
            {
                Unknown,
                Primary,
                ForeignKey,
                Unique
            }

            //oracle only
            public string ReferencedKeyName { get; set; }
        }
    }
}
