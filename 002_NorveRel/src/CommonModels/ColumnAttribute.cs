/*
 * Attribute allowed only on properties that tags a property with a column name fixed at
 * construction.
 */
using System;

namespace NorveRel.CommonModels
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; private set; }
    }
}
