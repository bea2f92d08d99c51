/*
 * Shows on a toolbar only the items that belong to the current tab, using the tab page object as
 * the key. masterItems holds the full ordered item list, defaultItems the items every tab shows,
 * and itemsByKey the extra items per key. For a WinForms ToolStrip, each tab's Enter event
 * rebuilds the item collection in master order. For a DevExpress Bar, BarTabHandler reruns the
 * visibility pass when the selected page or the bar's links change, and unhooks itself when either
 * control is disposed. Attach reads the toolbar's current items as the master list, so the toolbar
 * must be fully populated before it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using JetBrains.Annotations;
using Qualara.Collections.Generic;
using DevExpress.XtraBars;
using DevExpress.XtraTab;

namespace TorleNex.Common
{

    public class ToolStripSwitcher
    {
        private IList<object> masterItems;
        private HashSet<object> defaultItems;
        private readonly QualaraDictionary<object, HashSet<Object>> itemsByKey;

        [NotNull]
        public IList<object> MasterItems
        {
            get { return masterItems; }
            // Copies the given sequence, so later changes to the caller's list do not reach the
            // switcher.
            set { masterItems = new List<object>(value); }
        }

        public IEnumerable<object> DefaultItems
        {
            get { return defaultItems; }
            // Copied into a set, so duplicates collapse.
            set { defaultItems = new HashSet<object>(value); }
        }

        public ToolStripSwitcher()
        {
            masterItems = new List<object>();
            defaultItems = new HashSet<object>();
            itemsByKey = new QualaraDictionary<object, HashSet<object>>();
        }

        public IEnumerable<object> this[object key]
        {
            get { return itemsByKey[key]; }
            // Adds to the key's existing set rather than replacing it, so two assignments leave
            // the items of both.
            set
            {
                var set = itemsByKey[key];
                foreach (var v in value)
                    set.Add(v);
            }
        }

        public void RemakeToolstrip(ToolStripItemCollection toolStripItems, object key)
        {
            // At design time the toolbar is left untouched.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // Union of the default items and the key's items; entries that are not ToolStripItem
            // are ignored.
            var set = new HashSet<ToolStripItem>(defaultItems.OfType<ToolStripItem>());
            foreach (var v in this[key].OfType<ToolStripItem>())
                set.Add(v);

            // Clearing first and re-adding from masterItems keeps master order whatever was shown
            // before.
            toolStripItems.Clear();

            bool isPrevSeparator = false;
            foreach (var item in masterItems.OfType<ToolStripItem>())
            {
                var isSeparator = item is ToolStripSeparator;
                // A separator is skipped when the last item added was also a separator: master [A,
                // sep, B, sep, C] with B hidden gives A, sep, C.
                if (set.Contains(item) && !(isSeparator & isPrevSeparator))
                {
                    toolStripItems.Add(item);
                    isPrevSeparator = isSeparator;
                }
            }
        }

        public void RemakeToolstrip(ToolStrip toolStrip, object key)
        {
            RemakeToolstrip(toolStrip.Items, key);
        }

        public void Attach(ToolStrip toolStrip, TabControl tabControl)
        {
            // Replaces any earlier master list. Later rebuilds clear the ToolStrip, so this must
            // run while it still holds every item.
            masterItems = new List<object>();
            foreach (ToolStripItem x in toolStrip.Items)
                masterItems.Add(x);

            foreach (TabPage page in tabControl.TabPages)
                Attach(toolStrip, page);
        }

        public void Attach(ToolStrip toolStrip, TabPage tab)
        {
            // The page itself is the key, so items registered under that TabPage appear once the
            // page is entered.
            tab.Enter += (s, e) => RemakeToolstrip(toolStrip, tab);
        }

        public void Attach(Bar bar, XtraTabControl tabControl)
        {
            masterItems = new List<object>();
            foreach (BarItemLink link in bar.ItemLinks)
                masterItems.Add(link);

            // The handler keeps the Bar in step with the tab control, and the call that follows
            // sets the starting state for the selected page.
            var handler = new BarTabHandler(bar, tabControl, this);
            handler.AttachEvents();
            RemakeToolstrip(bar, tabControl.SelectedTabPage);
        }

        public void RemakeToolstrip(Bar bar, object key)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // Bar links are never removed, only hidden, so their order stays fixed. A link shows
            // if the set holds either the link or its BarItem, so keys may register either one.
            var set = new HashSet<object>(this[key]);
            set.AddRange(defaultItems);
            foreach (BarItemLink link in bar.ItemLinks)
                link.Visible = set.Contains(link) || set.Contains(link.Item);
        }

        private class BarTabHandler
        {
            private readonly Bar bar;
            private readonly XtraTabControl tabControl;
            private readonly ToolStripSwitcher parent;

            public BarTabHandler(Bar bar, XtraTabControl tabControl, ToolStripSwitcher parent)
            {
                this.bar = bar;
                this.tabControl = tabControl;
                this.parent = parent;
            }

            public void tabControl_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
            {
                // Events from any other tab control are ignored.
                if (sender != tabControl)
                    return;

                parent.RemakeToolstrip(bar, e.Page);
            }

            public void barItemLinks_CollectionChanged(object sender, CollectionChangeEventArgs e)
            {
                if (sender != bar.ItemLinks)
                    return;

                parent.RemakeToolstrip(bar, tabControl.SelectedTabPage);
            }

            public void AttachEvents()
            {
                bar.ItemLinks.CollectionChanged += barItemLinks_CollectionChanged;
                tabControl.SelectedPageChanged += tabControl_SelectedPageChanged;
                bar.Disposed += control_Disposed;
                tabControl.Disposed += control_Disposed;
            }

            /// <summary>
            /// Disposal of either control removes all four handlers, so no further rebuilds reach a
            /// disposed bar or tab control.
            /// </summary>
            private void control_Disposed(object sender, EventArgs e)
            {
                bar.ItemLinks.CollectionChanged -= barItemLinks_CollectionChanged;
                tabControl.SelectedPageChanged -= tabControl_SelectedPageChanged;
                bar.Disposed -= control_Disposed;
                tabControl.Disposed -= control_Disposed;
            }
        }
    }
}
