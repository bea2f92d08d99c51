using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.OGNL;

namespace TorleNex.Grid
{
    public static class CsvWriterExtensions
    {
        /// <summary>
        /// Writes one line per item with a column per visible field, in field order, after a line of
        /// the fields' captions when asked for. A value shows in its field's value format when it has one.
        /// </summary>
        public static void WriteData<T>(this QualaraCsvWriter writer, IEnumerable<T> items, IEnumerable<FieldInfo> fields, bool includeHeaders)
        {
            var columns = (fields ?? Enumerable.Empty<FieldInfo>()).Where(f => f != null && f.Visible)
                .Select(f => new { Field = f, Ognl = new OgnlExpression(typeof(T), f.PropertyName, true) })
                .ToList();
            if (includeHeaders)
                writer.WriteHeader(columns.Select(c => c.Field.Caption ?? c.Field.PropertyName));
            foreach (var item in items)
            {
                writer.WriteLine(columns.Select(c =>
                {
                    var value = c.Ognl.Get(item);
                    if (value == null)
                        return null;
                    return string.IsNullOrEmpty(c.Field.ValueFormat)
                        ? Convert.ToString(value, CultureInfo.CurrentCulture)
                        : string.Format(CultureInfo.CurrentCulture, "{0:" + c.Field.ValueFormat + "}", value);
                }));
            }
        }
    }
}
