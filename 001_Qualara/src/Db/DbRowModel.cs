using System;
using System.Collections.Generic;
using System.Text;

namespace Qualara.Db
{
    /// <summary>
    /// T is the concrete row class itself, so ReadAll can create and return typed rows with new
    /// T().
    /// </summary>
    public abstract class DbRowModel<T>
        where T : DbRowModel<T>, new()
    {
        protected QualaraResultSet ResultSet;

        protected DbRowModel()
        {
            // default constructor needed to create a new row object in ReadAll
        }

        protected DbRowModel(QualaraResultSet rs)
        {
            if (rs == null)
            {
                throw new ArgumentNullException("rs");
            }
            ReadRow(rs);
        }

        /// <summary>
        /// The name of the table being modeled
        /// </summary>
        public abstract string TableName { get; }

        /// <summary>
        /// The enum type that lists the table's columns to read with a select
        /// </summary>
        public abstract Type GetColumnsEnumType { get; }

        /// <summary>
        /// List the column names seperated with ',' to use in queries
        /// </summary>
        public static string AllColumns(Type type)
        {
            var sb = new StringBuilder();
            // Column names are the enum member names, in declared order; for members A, B, C this
            // gives "A,B,C". An enum with no members gives an empty string and so a select with no
            // columns.
            foreach (var field in Enum.GetNames(type))            
            {
                if (sb.Length > 0)
                {
                    sb.Append("," + field);
                }
                else
                {
                    sb.Append(field);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// create new T for every row
        /// </summary>
        public List<T> ReadAll(QualaraDb db)
        {
            var lstResult = new List<T>();
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, QueryAll(
                GetColumnsEnumType)))
            {
                while (rs.Read())
                {
                    // A new object per row, because ReadRow keeps a reference to the result set
                    // and overwrites the fields.
                    var rowObj = new T();
                    // Each row object still holds the result set after it is disposed; reading
                    // fields through the getters afterwards goes to a closed set.
                    rowObj.ReadRow(rs);
                    lstResult.Add(rowObj);
                }
            }
            return lstResult;
        }

        /// <param name="type">to read row from database to object is GetColumnsEnumType</param>
        public string QueryAll(Type type)
        {
            // Table and column names are put straight into the SQL text.
            return "select " + AllColumns(type) + " from " + TableName;
        }

        /// <summary>
        /// Requires a resultset that is pointing to a row
        /// it is sometimes conveniet to work with row object but sometimes it is not
        /// </summary>
        public void ReadRow(QualaraResultSet rs)
        {
            if (rs == null)
            {
                throw new ArgumentNullException("rs");
            }
            // Stored so that the protected getters in the subclass's ReadRow can reach the current
            // row.
            ResultSet = rs;
            ReadRow();
        }

        /// <summary>
        /// Read the database row from the resultset
        /// </summary>
        public abstract void ReadRow();

        /// <summary>
        /// Remove you reference to the resultset
        /// </summary>
        public void CloseRow()
        {
            ResultSet = null;
        }

        protected string GetString(object colName)
        {
            if (ResultSet != null)
            {
                // The column is given as an enum member, and its name must match the name used in
                // the select.
                return ResultSet.GetString(colName.ToString());
            }
            // Reached when no row was attached, or after CloseRow.
            throw new CrsDbException("resultSet is null");
        }

        protected int GetInt32(object colName)
        {
            if (ResultSet != null)
            {
                return ResultSet.GetInt32(colName.ToString());
            }
            throw new CrsDbException("resultSet is null");
        }

        protected int? GetInt32Nullable(object colName)
        {
            if (ResultSet != null)
            {
                return ResultSet.GetInt32Nullable(colName.ToString());
            }
            throw new CrsDbException("resultSet is null");
        }

        protected NumId GetNumId(object colName)
        {
            if (ResultSet != null)
            {
                return ResultSet.GetNumId(colName.ToString());
            }
            throw new CrsDbException("resultSet is null");
        }

        protected NumId? GetNumIdNullable(object colName)
        {
            if (ResultSet != null)
            {
                return ResultSet.GetNumIdNullable(colName.ToString());
            }
            throw new CrsDbException("resultSet is null");
        }

        protected double GetDouble(object colName)
        {
            if (ResultSet != null)
            {
                return ResultSet.GetDouble(colName.ToString());
            }
            throw new CrsDbException("resultSet is null");
        }
    }
}
