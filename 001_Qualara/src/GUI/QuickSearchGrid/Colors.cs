using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace Qualara.GUI.QuickSearchGrid
{
    #region IRowColorSpec providers

    /// <summary>
    /// A color specifications concerning a single object property,
    /// i.e. a single datagridview column
    /// </summary>
    public abstract class SingleColumnColorSpec : IRowColorSpec
    {
        /// <summary>
        /// The name of the column this color spec concerns.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Get the color of the specified row.
        /// </summary>
        /// <param name="row">the row to get a color for</param>
        /// <param name="value">The <see cref="ColumnName"/> column's value; either the
        /// cell's Value or the FormattedValue, whichever is non-null
        /// </param>
        /// <see cref="IRowColorSpec.GetRowColor"/>
        /// <returns>This row's color, or null if this spec is not applicable</returns>
        /// <exception cref="ArgumentException">If <see cref="row"/> contains no column (cell) called
        /// <see cref="ColumnName"/></exception>
        public abstract Color? GetColorForValue(DataGridViewRow row, object value);

        public Color? GetRowColor(DataGridViewRow row)
        {
            // Falls back to FormattedValue when the cell Value is null; GetColorForValue may still
            // receive null.
            var value = row.Cells[ColumnName].Value ?? row.Cells[ColumnName].FormattedValue;
            return GetColorForValue(row, value);
        }

        /// <summary>
        /// Optionally use this property to set the expected number of items in this provider's column,
        /// which may prove useful to some color providers in conjunction with a somewhat more
        /// complicated implementation of <see cref="GetColorForValue"/> which may wish to
        /// take the item count into account when calculating item colors.
        /// </summary>
        public abstract int? ItemCount { get; set; }

        public abstract IList<Color> GetColors();

        /// <summary>
        /// Whether this provider provides a smooth color scale (e.g. two-toned gradient), or just
        /// a band of discrete colors.
        /// </summary>
        public abstract bool IsGradient();

        protected SingleColumnColorSpec(string columnName)
        {
            ColumnName = columnName;
        }

        protected SingleColumnColorSpec() : this(null) { }
    }

    /// <summary>
    /// Return colors as provided by the specified value color provider
    /// </summary>
    public class MixInColorSpec : SingleColumnColorSpec
    {
        /// <summary>
        /// The column value color provider this spec will use.
        /// </summary>
        public readonly IValueColorProvider Provider;

        public MixInColorSpec(string columnName, IValueColorProvider provider)
            : base(columnName)
        {
            Provider = provider;
        }

        public override Color? GetColorForValue(DataGridViewRow row, object value)
        {
            return Provider.GetColor(value);
        }

        public override IList<Color> GetColors()
        {
            return Provider.GetAllColors();
        }

        public override bool IsGradient()
        {
            return Provider.IsGradient();
        }

        public override int? ItemCount
        {
            get { return Provider.AllItemsCount; }
            set { Provider.AllItemsCount = value; }
        }
    }
    #endregion

    #region Color value providers

    /// <summary>
    /// Specify a fixed color corresponding to a particular discrete value.
    /// </summary>
    public class DiscreteValueColorProvider : IValueColorProvider, IEnumerable<KeyValuePair<object, Color>>
    {
        private readonly IDictionary<object, Color> colors;

        public DiscreteValueColorProvider()
        {
            colors = new Dictionary<object, Color>();
        }

        public Color? GetColor(object value)
        {
            return this[value];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<object, Color>> GetEnumerator()
        {
            return colors.GetEnumerator();
        }

        public IList<Color> GetAllColors()
        {
            return colors.Values.ToList();
        }

        public virtual int? AllItemsCount
        {
            get { return colors.Count; }
            // The count always follows the dictionary contents, so assigned values are ignored.
            set { }
        }

        public bool IsGradient()
        {
            return false;
        }

        public Color? this[object key]
        {
            [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull")]
            get 
            {
                // A null key never has a color, and assigning to a null key does nothing.
                if (key == null)
                    return null;
                Color color;
                return (colors.TryGetValue(key, out color)) ? color : null;
            }

            set
            {
                if (key == null)
                    return;
                // Assigning null removes the value's color instead of storing an empty entry.
                if (value == null)
                    colors.Remove(key);
                else
                    colors[key] = value.Value;
            }
        }
    }

    /// <summary>
    /// An abstract color provider representing a gradient between two colors, where the
    /// color depends on numeric - (or numeric-like) - values.
    /// </summary>
    public abstract class GradientValueColorProvider : IValueColorProvider
    {
        private double minValue, fullScale;
        private TwoToneGradient gradient;
        private double maxValue;

        public double MinValue
        {
            get { return minValue; }

            set
            {
                minValue = value;
                CalcFullScale();
            }
        }

        public double MaxValue
        {
            get { return maxValue; }

            set
            {
                maxValue = value;
                CalcFullScale();
            }
        }

        public Color MinColor
        {
            get { return gradient.LeftColor; }
            // Replaces the gradient object rather than changing it, keeping the other end color.
            set { gradient = new TwoToneGradient(value, gradient.RightColor); }
        }

        public Color MaxColor
        {
            get { return gradient.RightColor; }
            set { gradient = new TwoToneGradient(gradient.LeftColor, value); }
        }

        public GradientValueColorProvider(double minValue, double maxValue, Color minColor, Color maxColor)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            gradient = new TwoToneGradient(minColor, maxColor);
        }

        /// <summary>
        /// Convert the column's value to a valid discrete value or a range value that can then be used
        /// to perform mathematical operations on
        /// </summary>
        /// <remarks>
        /// Return null if no conversion is possible (e.g. input string into numeric), which will result in
        /// the cell being colored in DataGridView.DefaultCellStyle.BackColor
        /// </remarks>
        /// <param name="value">The value of the column to denote a color for</param>
        /// <returns>An object whose type is appropriate to the types of MinValue, MaxValue; null is returned
        /// if the value cannot be denoted a meaningful discrete value or a range value.</returns>
        protected abstract double? ConvertToDouble(object value);

        public Color? GetColor(object value)
        {
            // A zero range (MinValue equal to MaxValue) would divide by zero, so such a gradient
            // colors nothing and returns null.
            if (gradient == null || Math.Abs(fullScale) < double.Epsilon)
                return null;
            var current = ConvertToDouble(value);
            if (current == null)
                return null;
            // The position is (current - min) / range; with min 10 and max 20, a value of 15 maps
            // to 0.5. Values outside the range give positions below 0 or above 1, which are passed
            // on to the gradient unclamped.
            return gradient.GetColorAtLinear((float) ((current - minValue)/fullScale));
        }

        protected static bool IsInteger(double d)
        {
            // True only when d has no fractional part and lies within int range, since the cast
            // truncates.
            return Math.Abs(d - (int) d) < double.Epsilon;
        }

        public IList<Color> GetAllColors()
        {
            return new List<Color> {MinColor, MaxColor};
        }

        public bool IsGradient()
        {
            return true;
        }

        protected void CalcFullScale()
        {
            fullScale = maxValue - minValue;
        }

        public virtual int? AllItemsCount { get; set; }
    }

    /// <summary>
    /// A value color provider denoting a color between two colours corresponding to values between
    /// the two colors values mapping onto the full scale of the gradient between given colors.
    /// </summary>
    public class NumericGradientValueColorProvider : GradientValueColorProvider
    {
        /// <summary>
        /// Create a gradient between two colors based on a range of numeric values.
        /// </summary>
        /// <param name="minValue">Show minColor when the cell value is equal or below this value.</param>
        /// <param name="maxValue">Show maxColor when the cell value is equal or above this value.</param>
        /// <param name="minColor">The color denoting the minimal value in a range.</param>
        /// <param name="maxColor">The color denoting the maximal value in a range.</param>
        public NumericGradientValueColorProvider(double minValue, double maxValue,
            Color minColor, Color maxColor) : base(minValue, maxValue, minColor, maxColor)
        { }

        protected override double? ConvertToDouble(object value)
        {
            if (DBNull.Value == value)
                return null;
            if (value == null)
                return null;
            try { return Convert.ToDouble(value); }
            catch (FormatException) { return null; }
            catch (InvalidCastException) { return null; }
        }
    }

    /// <summary>
    /// For sets of discrete values (strings) where some alphabetical sorting identifies the distance
    /// between them; the item list passed to this color provider is sorted and then X positions are
    /// assigned to items; when represented, the item's X position maps onto the gradient's full scale.
    /// </summary>
    public class DiscreteGradientValueColorProvider : GradientValueColorProvider
    {
        private readonly List<object> items;

        public DiscreteGradientValueColorProvider(List<object> allItems, bool itemsAreSorted,
            Color minColor, Color maxColor) : base(0, allItems.Count, minColor, maxColor)
        {
            // The caller's list is kept, not copied, and is sorted in place when itemsAreSorted is
            // false.
            items = allItems;
            if (!itemsAreSorted)
                items.Sort();
        }

        public DiscreteGradientValueColorProvider(System.Collections.IEnumerable allItems,
            Color minColor, Color maxColor) : base(0, 0, minColor, maxColor)
        {
            items = new List<object>();
            foreach (var item in allItems)
                items.Add(item);
            items.Sort();
            // Set only after the items are collected, because the base constructor runs before the
            // count is known; with one item the range is zero and GetColor returns null.
            MaxValue = items.Count - 1;
        }

        protected override double? ConvertToDouble(object value)
        {
            if (items == null || items.Count < 1)
                return null;
            if (DBNull.Value == value)
                return null;
            var comparable = value as IComparable;
            if (comparable == null)
                return null;
            // BinarySearch relies on items being sorted with the same ordering used here; a value
            // absent from the list gives a negative index and no color.
            var index = items.BinarySearch(comparable);
            if (index < 0) // indexed object not found
                return null;
            // Capped at MaxValue because the list constructor sets MaxValue to the item count,
            // while the enumerable constructor sets it to count - 1.
            return Math.Min(index, MaxValue);
        }

        public override int? AllItemsCount
        {
            get { return items.Count; }
            set { }
        }
    }
    #endregion

    /// <summary>
    /// Value color providers and related utility functions
    /// </summary>
    public static class ValueColorProvider
    {
#pragma warning disable 1574
        /// <summary>
        /// Create a value color provider suited to the values found in the given items.
        /// </summary>
        /// <param name="items">All items displayed in the grid</param>
        /// <param name="valueExtractor">The value extractor for the color column</param>
        /// <param name="valueType">The runtime type of the property (only needed to discern
        /// gradient vs discrete providers)</param>
        /// <param name="uniqueColors">a list of colors the color generator can choose from</param>
        /// <returns>A Color provider or null if no provider could be provided</returns>
        public static IValueColorProvider GetProvider(System.Collections.IEnumerable items,
            Func<object, object> valueExtractor, Type valueType, IList<Color> uniqueColors)
        {
            var values = _collect_values(items, valueExtractor);
            // Fewer than two distinct values cannot span a gradient, so no provider is returned.
            if (values.Count < 2) // min range size is 2 for a gradient
                return null;
            // Sorting first gives the discrete colors a stable order and puts the numeric minimum
            // at index 0 and the maximum at the last index.
            values.Sort(); // sort once for all calculations

            // for less values than unique colors, use discrete value provider
            if (values.Count <= uniqueColors.Count)
                return _create_discrete_provider(values, uniqueColors);

            // Numeric columns scale by value, others by sorted position; the gradient runs from
            // the first to the last color in uniqueColors.
            return (QualaraUtil.IsNumeric(valueType))
                ?
                _create_numeric_provider(values, uniqueColors)
                :
                _create_discrete_gradient_provider(values, uniqueColors);
        }
#pragma warning restore 1574

        private static DiscreteGradientValueColorProvider _create_discrete_gradient_provider(LinkedSet<object> values, IList<Color> uniqueColors)
        {
            return new DiscreteGradientValueColorProvider
                (values, uniqueColors[0], uniqueColors[uniqueColors.Count - 1]);
        }

        private static NumericGradientValueColorProvider _create_numeric_provider(LinkedSet<object> values, IList<Color> uniqueColors)
        {
            return new NumericGradientValueColorProvider
                (Convert.ToDouble(values[0] ?? values[1]),
                    Convert.ToDouble(values[values.Count - 1]), uniqueColors[0],
                    uniqueColors[uniqueColors.Count - 1]) {AllItemsCount = values.Count};
        }

        private static DiscreteValueColorProvider _create_discrete_provider(LinkedSet<object> values, IList<Color> uniqueColors)
        {
            var provider = new DiscreteValueColorProvider {AllItemsCount = values.Count};
            for (var i = 0; i < values.Count; i++)
                provider[values[i]] = uniqueColors[i];
            return provider;
        }

        private static LinkedSet<object> _collect_values(System.Collections.IEnumerable items, Func<object, object> valueExtractor)
        {
            var values = new LinkedSet<object>();
            values.BeginUpdate();
            foreach (var item in items)
            {
                var value = valueExtractor(item);
                // DBNull is folded into null so both count as a single value in the set.
                if (DBNull.Value == value) value = null;
                values.Add(value);
            }
            values.EndUpdate();
            return values;
        }

        /// <summary>
        /// Return a state string representation for the IRowColorSpec (useful for serialization)
        /// </summary>
        public static string ToStateString(IEnumerable<Color> colors)
        {
            // ARGB integers in invariant culture round-trip through FromStateString; for example,
            // opaque black is written as -16777216.
            return colors.Select(c => c.ToArgb().ToString(CultureInfo.InvariantCulture)).JoinString(",");
        }

        /// <summary>
        /// Return an <see cref="IEnumerable{Color}"/> from a string as produced by
        /// <see cref="ToStateString"/>.
        /// </summary>
        public static IEnumerable<Color> FromStateString(string state)
        {
            if (String.IsNullOrEmpty(state))
                yield break;
            // Parts that do not parse as an integer are skipped silently rather than failing the
            // whole string.
            foreach (var s in state.Split(','))
                if (int.TryParse(s, out var i))
                    yield return Color.FromArgb(i);
        }
    }
}
