using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// Colours grid rows: the colour of a row, or null for none, and the colours it uses.
    /// </summary>
    public interface IRowColorSpec
    {
        Color? GetRowColor(DataGridViewRow row);
        IList<Color> GetColors();

        /// <summary>
        /// True when the colours run along a scale of values rather than one per value.
        /// </summary>
        bool IsGradient();
    }

    /// <summary>
    /// Gives the row colouring of a view by the values of one of its columns.
    /// </summary>
    public interface IRowColorSource
    {
        IRowColorSpec GetColorSpec(DataView dataView, string columnName);
    }

    /// <summary>
    /// The colour of a value, or null for none.
    /// </summary>
    public interface IValueColorProvider
    {
        Color? GetColor(object value);
        IList<Color> GetAllColors();
        bool IsGradient();

        /// <summary>
        /// How many distinct values the colours are for, when known.
        /// </summary>
        int? AllItemsCount { get; set; }
    }
}
