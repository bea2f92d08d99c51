using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using Qualara.GUI.QuickSearchGrid;
using Qualara.OGNL;
using TorleNex.Grid;

namespace TorleNex.Common
{
    /// <summary>
    /// A displayed field and the expression that reads its value from a row's item.
    /// </summary>
    public class FieldOgnlInfo
    {
        public FieldInfo Field { get; }

        public OgnlExpression Ognl { get; }

        public FieldOgnlInfo(FieldInfo field, OgnlExpression ognl)
        {
            Field = field;
            Ognl = ognl;
        }
    }

    /// <summary>
    /// Helpers shared by the quick-search grid and tree.
    /// </summary>
    public static class GridUtils
    {
        private const string WIDTH_SAMPLE = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Added to a measured text's width for the cell's margins.
        /// </summary>
        public const int CELL_TEXT_PADDING = 6;

        /// <summary>
        /// The average width of a character of the font, in whole pixels, at least 1.
        /// </summary>
        public static int CalculatePixelsPerCharacter(Graphics graphics, Font font)
        {
            var width = graphics.MeasureString(WIDTH_SAMPLE, font).Width;
            return Math.Max(1, (int) Math.Ceiling(width / WIDTH_SAMPLE.Length));
        }

        /// <summary>
        /// The width that shows the widest text of the sample, with the cell's margins; 0 for no sample.
        /// </summary>
        public static int CalculateMinimumWidthFromRepresentativeSample(ICollection<string> sample, Graphics graphics, Font font)
        {
            if (sample == null || sample.Count == 0)
                return 0;
            var widest = sample.Where(s => !string.IsNullOrEmpty(s)).Select(s => graphics.MeasureString(s, font).Width).DefaultIfEmpty(0).Max();
            return (int) Math.Ceiling(widest) + CELL_TEXT_PADDING;
        }

        public static IEnumerable<FieldInfo> FieldsWithRepresentativeSample(IEnumerable<FieldInfo> fields)
        {
            return fields?.Where(f => f?.RepresentativeSample != null && f.RepresentativeSample.Count > 0).ToList() ??
                   new List<FieldInfo>();
        }

        /// <summary>
        /// The expressions that read the fields' values from items of the type, in field order.
        /// </summary>
        public static IList<OgnlExpression> BuildOgnlExpressions(IEnumerable<FieldInfo> fields, Type itemType)
        {
            if (fields == null || itemType == null)
                return new List<OgnlExpression>();
            return fields.Where(f => f != null).Select(f => CreateOgnlExpression(itemType, f.PropertyName, f.DataType)).ToList();
        }

        /// <summary>
        /// A lenient expression for the path from the item type (any type when it is unknown).
        /// </summary>
        public static OgnlExpression CreateOgnlExpression(Type itemType, string propertyPath, Type valueType)
        {
            return new OgnlExpression(itemType ?? valueType ?? typeof(object), propertyPath, true);
        }

        /// <summary>
        /// The fields with their expressions, in field order, less the masked ones; null when there
        /// are no fields or no expressions.
        /// </summary>
        public static IList<FieldOgnlInfo> GetNonMaskedFields(IEnumerable<FieldInfo> fields, IList<OgnlExpression> ognlExpressions,
            ICollection<string> maskedFieldNames)
        {
            if (fields == null || ognlExpressions == null)
                return null;
            var result = new List<FieldOgnlInfo>();
            foreach (var field in fields)
            {
                if (field == null || maskedFieldNames != null && maskedFieldNames.Contains(field.PropertyName))
                    continue;
                var ognl = ognlExpressions.FirstOrDefault(o => o.PropertyPath == field.PropertyName);
                if (ognl != null)
                    result.Add(new FieldOgnlInfo(field, ognl));
            }
            return result;
        }

        /// <summary>
        /// A column can be bound to the data source when the expression is a property of the item type
        /// itself; a path through other objects needs an unbound column.
        /// </summary>
        public static bool CanCreateBoundColumn(OgnlExpression ognl, QuickSearchDataSourceEx dataSource)
        {
            var itemType = dataSource?.ItemType;
            return ognl != null && ognl.IsSimple && itemType != null && itemType != typeof(object) &&
                   itemType.GetProperty(ognl.PropertyPath) != null;
        }

        /// <summary>
        /// The item at the index of a list or sequence; null when there is none.
        /// </summary>
        public static object GetItemAt(object items, int index)
        {
            if (index < 0 || items == null)
                return null;
            if (items is IList list)
                return index < list.Count ? list[index] : null;
            return (items as IEnumerable)?.Cast<object>().ElementAtOrDefault(index);
        }

        public static SortOrder ToSortOrder(ListSortDirection direction)
        {
            return direction == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
        }

        /// <summary>
        /// The handles of the first and last rows shown; last is below first when no row is shown.
        /// </summary>
        public static void GetRowHandlesOnScreen(GridView view, out int first, out int last)
        {
            first = view.TopRowIndex;
            last = first - 1;
            while (last + 1 < view.RowCount && view.IsRowVisible(last + 1) != RowVisibleState.Hidden)
                last++;
        }

        /// <summary>
        /// Makes the values the choices of a combo box editor.
        /// </summary>
        public static void SetValueList(RepositoryItem item, IList<string> values)
        {
            if (!(item is RepositoryItemComboBox comboBox))
                return;
            comboBox.Items.Clear();
            if (values != null)
                comboBox.Items.AddRange(values.Cast<object>().ToArray());
        }

        /// <summary>
        /// Sizes the drop-down of a grid look-up edit to its rows, at most maxRows of them.
        /// </summary>
        public static void AutoSetPopupHeight(GridLookUpEdit edit, int maxRows)
        {
            var properties = edit.Properties;
            int rows = Math.Min(maxRows, Math.Max(1, (properties.DataSource as IList)?.Count ?? maxRows));
            int rowHeight = properties.View.RowHeight > 4 ? properties.View.RowHeight : edit.Font.Height + 8;
            int headerHeight = properties.View.OptionsView.ShowColumnHeaders ? rowHeight + 4 : 0;
            properties.PopupFormSize = new Size(Math.Max(properties.PopupFormSize.Width, edit.Width),
                headerHeight + rows * rowHeight + SystemInformation.HorizontalScrollBarHeight);
        }
    }
}
