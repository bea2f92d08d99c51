using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorveRel.Expression;

namespace Garvanor.Controls.Expression
{
    /// <summary>
    /// The samples of an expression analysis that share one value of an attribute (a tissue, a
    /// stage...), drawn in one row of the expression graph in the colour of its index.
    /// </summary>
    public class ExprGroup
    {
        public string Value { get; }
        public int Index { get; }
        public Color Color => Globals.DistinctColors[Index % Globals.DistinctColors.Length];
        public IList<SampleItem> Items { get; }

        public ExprGroup(string value, int index, IList<SampleItem> items)
        {
            Value = value;
            Index = index;
            Items = items;
        }

        /// <summary>
        /// Groups the analysed samples of the control by the text of their property attrName, in
        /// the order of the values; a sample without a value goes under the empty string.
        /// </summary>
        public static Dictionary<string, ExprGroup> CreateExprGroups(ExpressionAnalysisControl control, string attrName)
        {
            var property = typeof(SampleItem).GetProperty(attrName);
            var result = new Dictionary<string, ExprGroup>();
            if (property == null)
                return result;
            var groups = control.AnalysedItems
                .GroupBy(s => Convert.ToString(property.GetValue(s, null)) ?? string.Empty)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase);
            foreach (var group in groups)
                result[group.Key] = new ExprGroup(group.Key, result.Count, group.ToList());
            return result;
        }
    }
}
