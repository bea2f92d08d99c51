/*
 * Keeps an ordered list of cluster colors and one current cluster index, and uses them in two
 * ways. It colors grid rows by parsing an integer cluster number from a named cell. It can also
 * insert one toolstrip button per color, plus an optional clear button, to pick the current
 * cluster. Generated buttons carry this palette as their Tag, which is how removal, the click
 * handlers and sibling unchecking find them. Selection changes are reported through the
 * CurrentClusterChanged, CurrentClusterCleared and ToolStripButtonClicked events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Properties;
using Qualara.Collections.Generic;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.Expression;

namespace Garvanor.Controls.Expression {
    //ClusterPalette is an IRowColorSpec as well as an IRowColorSource
    //It can add one toolstrip button per cluster, plus an optional clear button
    /// <summary>
    /// A palette of cluster colors that can color grid rows and drive a set of toolstrip buttons.
    /// </summary>
    public class ClusterPalette : Component, IRowColorSpec, IRowColorSource {
        /// <summary>
        /// Backing list for ClusterColors; an index into it is a cluster number, and the same list
        /// drives row colors, button colors and button order.
        /// </summary>
        public IList<Color> clusterColors;
        /// <summary>
        /// Index of the selected cluster, or -1 for none.
        /// </summary>
        private int currentCluster;
        /// <summary>
        /// When true, which is the constructor default, the selected button stays checked with its
        /// text hidden, and picking the already current color raises no event.
        /// </summary>
        private bool stickySelection;

        public IList<Color> ClusterColors {
            get { return clusterColors; }
            internal set { clusterColors = value; }
        }

        public string ClusterPropertyName { get; set; }

        /// <summary>
        /// The setter raises CurrentClusterChanged only when the index actually changes and does
        /// not check it against the list, so any int is accepted.
        /// </summary>
        [DefaultValue(-1)]
        public int CurrentCluster {
            get { return currentCluster; }
            set {
                if (currentCluster == value)
                    return;
                currentCluster = value;
                OnCurrentClusterChanged(new EventArgs());
            }
        }

        /// <summary>
        /// With no list, an index of -1 or an index past the end, the result is Transparent.
        /// </summary>
        public Color CurrentColor {
            get {
                return clusterColors != null && 0 <= currentCluster && currentCluster < clusterColors.Count
                    ? clusterColors[currentCluster]
                    : Color.Transparent;
            }
            // Selects the first index whose color equals the value, so duplicate colors resolve to
            // the lowest index, and a color not in the list changes nothing. Unlike
            // CurrentCluster, this path raises CurrentClusterChanged even when the index stays the
            // same, unless StickySelection is on.
            set {
                if (clusterColors == null)
                    return;
                for (var i = 0; i < clusterColors.Count; i++) {
                    if (clusterColors[i] != value) continue;
                    if (stickySelection && currentCluster == i)
                        break;
                    currentCluster = i;
                    OnCurrentClusterChanged(new EventArgs());
                    break;
                }
            }
        }

        public bool StickySelection
        {
            get { return stickySelection; }
            set { stickySelection = value; }
        }

        public int ButtonIndex { get; set; }

        public event EventHandler CurrentClusterChanged;
        public event EventHandler CurrentClusterCleared;
        public event EventHandler ToolStripButtonClicked;

        public ClusterPalette(IList<Color> clusterColors) {
            stickySelection = true;
            this.clusterColors = clusterColors;
            currentCluster = -1;
        }

        public ClusterPalette() : this(new ObservableList<Color>(ClusterSelectionModel.DEFAULT_CLUSTER_COLORS)) { }

        //add/remove buttons
        private void ReplaceToolstripButtons(ToolStrip strip, int index, bool showClearButton) {
            //first remove toolstrip buttons we have already added
            RemoveToolstripButtons(strip);
            // Buttons go at consecutive positions from index. With index 3 and four colors they
            // occupy 3 to 6, and the clear button, if any, lands at 7.
            for (var i = 0; i < clusterColors.Count; i++) {
                var buttonColor = clusterColors[i];
                // In sticky mode the current cluster's button starts checked and bold, with its
                // foreground equal to its background so its number is hidden.
                var invisibleForeground = stickySelection && i == currentCluster;
                var clusterButton = new ToolStripButton {
                    Size = new Size(16, 16),
                    BackColor = clusterColors[i],
                    ForeColor = invisibleForeground ? clusterColors[i] : buttonColor.ContrastingColor(),
                    DisplayStyle = ToolStripItemDisplayStyle.Text,
                    ToolTipText = string.Format("Cluster {0}", i),
                    Text = i.ToString(CultureInfo.InvariantCulture),
                    Checked = invisibleForeground,
                    CheckOnClick = false,
                    Tag = this
                };
                clusterButton.CheckedChanged += button_CheckedChanged;
                clusterButton.Click += button_Click;
                strip.Items.Insert(index + i, clusterButton);
                if (invisibleForeground)
                    clusterButton.Font = new Font(clusterButton.Font, FontStyle.Bold);
            }

            if (showClearButton) {
                var clearClusterButton = new ToolStripButton {
                    Size = new Size(16, 16),
                    DisplayStyle = ToolStripItemDisplayStyle.Image,
                    Image = Resources.noColor,
                    ToolTipText = "Clear current cluster",
                    Text = string.Empty,
                    Checked = false,
                    CheckOnClick = false,
                    Tag = this
                };
                clearClusterButton.CheckedChanged += button_CheckedChanged;
                clearClusterButton.Click += buttonClear_Click;
                strip.Items.Insert(index + clusterColors.Count, clearClusterButton);
            }

        }

        /// <summary>
        /// Removes every button tagged with this palette and detaches all three handlers, since the
        /// same loop covers both cluster buttons and the clear button.
        /// </summary>
        private void RemoveToolstripButtons(ToolStrip strip) {
            //remove buttons that have our tag as we go
            for (var i = 0; i < strip.Items.Count;)
            {
                var item = strip.Items[i] as ToolStripButton;
                if (item != null && item.Tag == this) {
                    item.Click -= button_Click;
                    item.Click -= buttonClear_Click;
                    item.CheckedChanged -= button_CheckedChanged;
                    // After RemoveAt the next item shifts into position i, so the index only
                    // advances when nothing was removed.
                    strip.Items.RemoveAt(i); //stay put

                }
                else {
                    i++;
                }
            }
        }

        /// <summary>
        /// Inserts the buttons right after item; if item is not on the strip, IndexOf returns -1
        /// and they are appended at the end.
        /// </summary>
        public void AttachToolstrip(ToolStrip strip, ToolStripItem item, bool showClearButton = false) {
            int itemIndex = strip.Items.IndexOf(item);
            ReplaceToolstripButtons(strip, itemIndex < 0 ? strip.Items.Count : itemIndex + 1, showClearButton);
        }

        //Connect the toolstrip buttons to the cluster palette
        private void button_Click(object sender, EventArgs e) {
            var clusterButton = sender as ToolStripButton;
            if (clusterButton == null || clusterButton.Tag != this)
                return;
            // In sticky mode the click only checks the button and the resulting CheckedChanged
            // updates the selection. Clicking a button that is already checked changes nothing,
            // because Checked does not change.
            if (stickySelection) {
                clusterButton.Checked = true;
            }
            else {
                // Without sticky mode the button's back color, which equals its cluster color,
                // selects the cluster directly.
                CurrentColor = clusterButton.BackColor;
            }
            OnToolStripButtonClicked(e);
        }

        private void button_CheckedChanged(object sender, EventArgs e) {
            var button = sender as ToolStripButton;
            if (button == null || button.Tag != this)
                return;
            // Bold marks the checked button; each sibling unchecked below re-enters this handler
            // and gets a regular font.
            var boldFont = new Font(button.Font, button.Checked ? FontStyle.Bold : FontStyle.Regular);
            button.Font = boldFont;
            // Checking a button selects its color, unchecks every other generated button on the
            // same strip, and hides its text by painting it in the back color. Unchecking restores
            // a contrasting text color.
            if (button.Checked) {
                CurrentColor = button.BackColor;
                //deselect all other generated controls
                foreach (var otherButton in GetGeneratedButtons(button.GetCurrentParent()).Where(b => b != button)) {
                    otherButton.Checked = false;
                }
                button.ForeColor = button.BackColor;
            }
            else {
                button.ForeColor = button.BackColor.ContrastingColor();
            }
        }

        private void buttonClear_Click(object sender, EventArgs e) {
            var sendingButton = sender as ToolStripButton;
            // Clears the index directly rather than through CurrentCluster, so
            // CurrentClusterChanged is not raised; CurrentClusterCleared is raised instead.
            currentCluster = -1;
            foreach (var genericButton in GetGeneratedButtons(sendingButton.GetCurrentParent())) {
                genericButton.Checked = false;
            }
            // All generated buttons, the clear button included, were unchecked above; in sticky
            // mode the clear button is then checked again.
            if (stickySelection)
                sendingButton.Checked = true;
            OnCurrentClusterCleared(new EventArgs());
        }

        /// <summary>
        /// A null strip, as for a button not currently on any strip, yields no buttons.
        /// </summary>
        private IEnumerable<ToolStripButton> GetGeneratedButtons(ToolStrip strip) {
            if (strip == null)
                return Enumerable.Empty<ToolStripButton>();
            return strip.Items.OfType<ToolStripButton>().Where(b => b.Tag == this);
        }

        protected virtual void OnCurrentClusterChanged(EventArgs e) {
            var handler = CurrentClusterChanged;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnCurrentClusterCleared(EventArgs e) {
            var handler = CurrentClusterCleared;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnToolStripButtonClicked(EventArgs e) {
            var handler = ToolStripButtonClicked;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// With four colors, 0 to 3 give a color, while 4 or -1 give null.
        /// </summary>
        public Color? GetClusterColor(int cluster) {
            if (cluster < 0 || cluster >= clusterColors.Count)
                return null;
            return clusterColors[cluster];
        }

        /// <summary>
        /// Records the column to read and returns the palette itself, so dataView is not used and
        /// the last column given applies to all rows.
        /// </summary>
        public IRowColorSpec GetColorSpec(DataView dataView, string columnName) {
            ClusterPropertyName = columnName;
            return this;
        }

        /// <summary>
        /// A cell holding 2 yields the third color. An empty cell, text such as abc, or a number
        /// out of range yields null.
        /// </summary>
        public Color? GetRowColor(DataGridViewRow row) {
            if (ClusterPropertyName == null)
                return null;
            object value;
            // Any exception while reading the cell, such as for a column name the grid lacks,
            // gives no color instead of propagating.
            try {
                value = row.Cells[ClusterPropertyName].Value;
            }
            catch {
                return null;
            }
            if (value == null)
                return null;
            var strCluster = value.ToString();
            if (string.IsNullOrEmpty(strCluster))
                return null;
            int cluster;
            if (!int.TryParse(strCluster, out cluster))
                return null;
            return GetClusterColor(cluster);
        }

        public IList<Color> GetColors() {
            return ClusterColors;
        }

        public bool IsGradient() {
            return false;
        }
    }
}
