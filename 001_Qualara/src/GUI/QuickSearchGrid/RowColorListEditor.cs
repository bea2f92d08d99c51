/*
 * Shows each color of a RowColorList as a button on a tool strip, and lets the user change a color
 * through a color dialog. Setting DataSource moves the ListChanged subscription to the new list
 * and rebuilds the buttons, and each later change to that list rebuilds them again. A click turns
 * the button's position on the strip into the list index, so the button order must match the color
 * order.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Qualara.GUI;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// GUI for editing a RowColorList.
    /// </summary>
    public partial class RowColorListEditor : UserControl
    {

        private RowColorList dataSource;

        /// <summary>
        /// The RowColorList being displayed in this control.
        /// </summary>
        [Description("The color list whose colors are displayed in this control.")]
        public RowColorList DataSource
        {
            get { return dataSource; }
            set
            {
                // Returning early for the same list keeps OnListChanged from being attached to it
                // twice.
                if (dataSource == value)
                    return;
                // Detaching from the old list stops its later changes from rebuilding this
                // editor's buttons.
                if (dataSource != null)
                    dataSource.ListChanged -= OnListChanged;
                dataSource = value;
                if (value != null)
                    value.ListChanged += OnListChanged;
                // Also runs for null, which leaves the strip empty.
                RebuildColors();
            }
        }

        public RowColorListEditor()
        {
            InitializeComponent();
            dataSource = null;
        }

        /// <summary>
        /// Add buttons for new colors in the data source, and remove
        /// buttons for missing colors.
        /// </summary>
        protected void RebuildColors()
        {
            while (dataSource != null && toolStripColors.Items.Count > dataSource.Count)
                toolStripColors.Items.RemoveAt(toolStripColors.Items.Count - 1);
            toolStripColors.Items.Clear();
            if (dataSource == null)
                return;
            int index = 0;
            // Buttons are added in the list's order, so a button's position on the strip equals
            // its color's index, which OnColorClicked relies on.
            foreach (Color clr in dataSource)
            {
                ToolStripColorButton colorControl;
                if (index >= toolStripColors.Items.Count)
                {
                    // a fresh color button
                    colorControl = new ToolStripColorButton(clr);
                    toolStripColors.Items.Add(colorControl);
                    colorControl.Click += OnColorClicked;
                }
                else
                {
                    // reset the color automatically
                    colorControl = (ToolStripColorButton)toolStripColors.Items[index];
                    colorControl.Color = clr;
                }
                index++;
            }
            Refresh();
        }

        protected virtual void OnListChanged(object sender, ListChangedEventArgs e)
        {
            RebuildColors();
        }

        protected virtual void OnColorClicked(object sender, EventArgs e)
        {
            if (dataSource == null)
                return;
            // The clicked button's position on the strip is used as the index into the list; a
            // negative result means the sender is not on the strip.
            int index = toolStripColors.Items.IndexOf((ToolStripItem) sender);
            if (index < 0)
                return;
            // The dialog opens on the clicked button's current color, and the list entry is
            // replaced only when the user confirms with OK.
            colorDialog.Color = dataSource[index];
            DialogResult res = colorDialog.ShowDialog(this);
            if (DialogResult.OK.Equals(res) && index >= 0 && index <= dataSource.Count)
                dataSource[index] = colorDialog.Color;
        }
    }
}
