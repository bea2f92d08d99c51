using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text.RegularExpressions;
using Qualara.Common;
using Qualara.OGNL;
using JetBrains.Annotations;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// Filter rows in a datagridview or datatable by simple terms.
    /// All fields are linked by either 'and' or 'or' operators.
    /// </summary>
    public class FilterTerm
    {
        /// <summary>
        /// The property or column to be filtered by. If left null,
        /// then the term filters all candidate objects.
        /// </summary>
        [Description("The property to filter by. Null to filter by all properties.")]
        public string PropertyName { get; internal set; }

        /// <summary>
        /// The search term, which is matched as a substring of the property's string value.
        /// </summary>
        /// <remarks>
        /// DataTable filtering uses a `LIKE` expression in which '*' and '%' in the term
        /// are matched literally.
        /// </remarks>
        [Description("The term to filter by"),NotNull]
        public string Term { get; internal set; }

        /// <summary>
        /// The data type used to compare numeric columns in a DataTable row filter;
        /// if null, column and term are compared as strings.
        /// </summary>
        [Description("The data type of this term's value column; automatic type conversion is used by default")]
        [CanBeNull]
        public Type DataType { get; internal set; }

        /// <summary>
        /// Declare a new filter term.
        /// </summary>
        public FilterTerm(string propertyName, string term, Type dataType)
        {
            PropertyName = propertyName;
            Term = term;
            DataType = dataType;
        }

        public bool Matches(object row)
        {
            // Substring match on the property's string value; case-sensitive and
            // culture-sensitive, as string.Contains is.
            return ObjectAccessor.GetString(row, PropertyName).Contains(Term);
        }
    }

    /// <summary>
    /// A set of quick filter terms that can be applied to either datatables or lists of objects; the nature
    /// of the term determines the filter operator: 'and' or 'or'.
    /// </summary>
    public class QuickFilter : List<FilterTerm>
    {
        public FilterOperator Operator { get; set; }

        public QuickFilter()
        {
            _init();
        }

        public QuickFilter(int capacity) : base(capacity)
        {
            _init();
        }

        public QuickFilter([NotNull] IEnumerable<FilterTerm> collection) : base(collection)
        {
            _init();
        }

        protected virtual void _init()
        {
            Operator = FilterOperator.And;
        }

        public IEnumerable Apply(IEnumerable rows)
        {
            // With no terms, every row passes through unchanged, whatever the operator.
            if (Count < 1)
                return rows;
            if (FilterOperator.Or.Equals(Operator))
                return ApplyOr(rows);
            return ApplyAnd(rows);
        }

        protected IEnumerable ApplyOr(IEnumerable rows)
        {
            // A row is yielded at most once, on the first term that matches.
            foreach (var row in rows)
                foreach (var f in this)
                    if (f.Matches(row))
                    {
                        yield return row;
                        break;
                    }
        }

        protected IEnumerable ApplyAnd(IEnumerable rows)
        {
            foreach (var row in rows)
            {
                bool passed = true;
                foreach (var f in this)
                {
                    if (!f.Matches(row))
                    {
                        passed = false;
                        break;
                    }
                }
                if (passed)
                    yield return row;
            }
        }

        public string ToRowFilter(DataColumnCollection columns)
        {
            var filters = new List<string>(Count);
            foreach (var term in this)
            {
                var column = columns[term.PropertyName];
                string filter;
                // For strings, disregard the DataType and match the term as a substring
                if (typeof (string).IsAssignableFrom(column.DataType))
                {
                    // Escapes '*', '%', '[' and ']' by bracketing them so LIKE treats them literally, and
                    // doubles quotes so the term cannot end the string literal.
                    filter = String.Format("Convert([{0}], '{2}') LIKE '*{1}*'",
                        term.PropertyName, RX_LIKE.Replace(term.Term, "[$1]").Replace("'", "''"), typeof (string).FullName);
                }
                else if (QualaraUtil.IsNumeric(column.DataType))
                {
                    // A non-numeric term against a numeric column is left out of the filter
                    // instead of producing an invalid expression.
                    if (!QualaraUtil.IsNumeric(term.Term, true))
                        continue; // drop this filter
                    var type = term.DataType ?? typeof(string);
                    filter = String.Format("Convert([{0}], '{1}') = ", term.PropertyName, type.FullName);
                    filter += (typeof (string) == type) 
                        ? "'" + term.Term + "'" : String.Format("Convert('{0}', '{1}')", term.Term, type);
                }
                else
                {
                    // Only string and numeric columns can be expressed; a term against another
                    // column type (a NumId, say) is left out of the filter too.
                    continue; // drop this filter
                }
                filters.Add(filter);
            }
            string op;
            switch (Operator)
            {
                case FilterOperator.And: op = " AND "; break;
                case FilterOperator.Or: op = " OR "; break;
                default: throw new ArgumentException("Operator " + Operator + " is not supported");
            }
            // If every term was dropped, the result is an empty string.
            return filters.JoinString(op);
        }

        private static Regex RX_LIKE = new Regex("([\\*%\\[\\]])", RegexOptions.Compiled);
    }
}
