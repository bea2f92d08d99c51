using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using TorleNex.Grid;
using Qualara.GUI.QuickSearchGrid;
using JetBrains.Annotations;

namespace TorleNex.DevEx
{
    /// <summary>
    /// Base cell data shared by the paint, style and widget arguments. Item can be null, so
    /// handlers must check it before use.
    /// </summary>
    public interface ICellEventArgs
    {
        [CanBeNull]
        object Item { get; }

        string FieldName { get; }

        object FieldValue { get; }

        string DisplayText { get; }

        bool Selected { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Event Argument Interface for controlling painting at cell display level.
    /// </summary>
    public interface ICellPaintEventArgs : ICellEventArgs
    {
        /// <summary>
        /// Gets the Graphics context of the node.
        /// </summary>
        /// <value>The graphics context that allows you to paint on the node.</value>
        Graphics Graphics { get; }

        /// <summary>
        /// Gets the bounding rectangle of the cell.
        /// </summary>
        /// <value>The location of the cell and its width and height.</value>
        Rectangle Bounds { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Event Argument Interface for controlling cell style as "live HTML".
    /// </summary>
    public interface ICellStyleEventArgs : ICellEventArgs
    {
        /// <summary>
        /// Gets/sets node font.
        /// </summary>
        /// <value>Font instance.</value>
        Font Font { get; set; }

        /// <summary>
        /// Gets/sets node foreground color.
        /// </summary>
        /// <value>The ForeColor value.</value>
        Color ForeColor { get; set; }

        /// <summary>
        /// Gets/sets node background color.
        /// </summary>
        /// <value>The BackColor value.</value>
        Color BackColor { get; set; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Event Argument Interface for inserting widgets into grid cells.
    /// WARNING: Keep to a minimum since they are checked all the time while scrolling.
    /// </summary>
    public interface ICellWidgetEventArgs : ICellEventArgs
    {
        /// <summary>
        /// Set/set node widget display mode.
        /// </summary>
        Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType Widget { get; set; }

        /// <summary>
        /// Set/set node widget settings.
        /// </summary>
        Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetSettings WidgetSettings { get; set; }

        /// <summary>
        /// Flag to determine if the widget cell is focused.
        /// </summary>
        bool IsFocused { get; }

        /// <summary>
        /// Repository sets the displayed value lists of comboboxes.
        /// </summary>
        IList<string> ValueList { set; }
    }
}
