/*
 * Adapts a DevExpress XtraTabControl to IAnyTabControl, so callers can select, show and hide pages
 * by name. Name lookups go through GetTabByName, which is shared by the selection property and
 * SetTabVisible. The SelectedPageChanged event is relayed from the wrapped control. That control
 * holds one handler only while at least one listener is subscribed.
 */
using Qualara.GUI;
using DevExpress.XtraTab;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Windows.Forms;

namespace TorleNex.Common
{
    public class DevExTabControl : IAnyTabControl
    {
        private readonly XtraTabControl tabControl;

        public DevExTabControl([NotNull]XtraTabControl tabControl)
        {
            this.tabControl = tabControl;
        }

        public Control ParentControl => tabControl;

        public string SelectedTabName
        {
            get
            {
                // Yields null when no page is selected.
                return tabControl?.SelectedTabPage?.Name;
            }
            set
            {
                // A null name, or a name no page has, leaves the selection unchanged.
                if (tabControl == null || value == null)
                {
                    return;
                }

                var tab = GetTabByName(value);
                if (tab != null)
                {
                    // A hidden page is made visible first, so selecting it also shows it.
                    if (!tab.PageVisible)
                    {
                        tab.PageVisible = true;
                    }

                    tabControl.SelectedTabPage = tab;
                }
            }
        }

        public void SetTabVisible(string tabName, bool visible, bool force = false)
        {
            var tab = GetTabByName(tabName);

            if (tab != null)
            {
                // only hide tab if it is not selected
                if (visible || force || tab.Name != SelectedTabName)
                {
                    tab.PageVisible = visible;
                }
            }
        }

        private XtraTabPage GetTabByName(string name)
        {
            // Matches names exactly and returns the first hit, or null when none matches.
            return tabControl.TabPages.FirstOrDefault(t => t.Name == name);
        }

        private event EventHandler selectedPageChanged;
        public event EventHandler SelectedPageChanged
        {
            add
            {
                selectedPageChanged += value;
                // Removing before adding keeps the wrapped control at exactly one subscription,
                // however many listeners attach.
                tabControl.SelectedPageChanged -= tabControl_SelectedPageChanged;
                tabControl.SelectedPageChanged += tabControl_SelectedPageChanged;
            }

            remove
            {
                selectedPageChanged -= value;
                // Detaches from the wrapped control only once the last listener is gone.
                if (selectedPageChanged == null)
                {
                    tabControl.SelectedPageChanged -= tabControl_SelectedPageChanged;
                }
            }
        }

        private void tabControl_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            // Forwards the wrapped control as sender, together with the DevExpress page-change
            // args.
            selectedPageChanged?.Invoke(sender, e);
        }
    }
}
