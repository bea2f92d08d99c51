/*
 * Lets the user toggle which maps the QTL graph shows. Each map the graph reports is listed with
 * its QTL count and is checked when it is currently visible. Every check change goes straight to
 * the graph, so closing the form has nothing to apply or undo.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Garvanor.Controls;

namespace Garvanor.Forms
{
    /// <summary>
    /// Lists the maps of the QTL graph with a check box each; checking or unchecking one shows or
    /// hides that map in the graph at once.
    /// </summary>
    public class ShowHideQtlMapsForm : XtraForm
    {
        private readonly QtlGraphControl graph;
        private readonly CheckedListBox listMaps = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public ShowHideQtlMapsForm(QtlGraphControl graph)
        {
            this.graph = graph;
            Text = "Show/Hide Maps";
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(320, 420);
            var buttonClose = new SimpleButton { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(listMaps);
            Controls.Add(buttonClose);
            // One Close button answers both Enter and Escape, and it returns OK.
            AcceptButton = CancelButton = buttonClose;
            foreach (var info in graph.GetMapInfos())
            {
                listMaps.Items.Add(new MapEntry(info), info.Visible);
            }
            // The handler is attached only after filling the list, so the initial checks do not
            // call SetMapVisible.
            listMaps.ItemCheck += listMaps_ItemCheck;
        }

        private void listMaps_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            var entry = (MapEntry) listMaps.Items[e.Index];
            // ItemCheck fires before the item's state changes, so the new state comes from
            // e.NewValue.
            graph.SetMapVisible(entry.Info.MapId, e.NewValue == CheckState.Checked);
        }

        private class MapEntry
        {
            public readonly QtlGraphControl.QtlMapCountInfo Info;
            public MapEntry(QtlGraphControl.QtlMapCountInfo info) { Info = info; }
            /// <summary>
            /// The text the list shows, such as a map name followed by "(12 QTLs)".
            /// </summary>
            public override string ToString() => string.Format("{0} ({1} QTLs)", Info.MapName, Info.QtlCount);
        }
    }
}
