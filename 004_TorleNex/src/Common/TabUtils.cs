using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraTab;
using Qualara.Collections.Generic;

namespace TorleNex.Common
{
    /// <summary>
    /// Provides tab manipulation utilities.
    /// </summary>
    public static class TabUtils
    {
        /// <summary>
        /// Adds a tab to the specified tab control after the indicated tab.
        /// Preserves tab selection.
        /// Does nothing if the tab to insert is already in the tab control.
        /// </summary>
        /// <param name="tabControl">The tab control.</param>
        /// <param name="tabToInsert">The tab to insert.</param>
        /// <param name="afterTab">The tab to insert after.  If not found, insert at the end.</param>
        public static void InsertTabAfter(XtraTabControl tabControl, XtraTabPage tabToInsert, XtraTabPage afterTab)
        {
            // A page already in the control is left where it is, and the selection is not touched.
            if (tabControl.TabPages.Contains(tabToInsert))
                return;
            // The selection is captured before inserting, so it can be put back once the page is
            // in place.
            var oldTab = tabControl.SelectedTabPage;

            int loc = -1;
            if (afterTab != null)
                loc = tabControl.TabPages.IndexOf(afterTab);
            // A page that follows the last page is appended. With three pages, afterTab at index 1
            // gives an insert at 2, and afterTab at index 2 goes to Add. A null or missing
            // afterTab also appends.
            if (loc >= 0 && loc < tabControl.TabPages.Count - 1)
                tabControl.TabPages.Insert(loc + 1, tabToInsert);
            else
                tabControl.TabPages.Add(tabToInsert);

            tabToInsert.Visible = true;

            try
            {
				// If there was no selected page, IndexOf yields -1. Any exception from restoring
				// the selection is swallowed, and the inserted page stays.
				tabControl.SelectedTabPageIndex = tabControl.TabPages.IndexOf(oldTab);
            }
            catch
            {
                //Ignore errors
            }
        }

        /// <summary>
        /// Adds a tab to the specified tab control after the indicated tab.
        /// Preserves tab selection.
        /// Does nothing if the tab to insert is already in the tab control.
        /// </summary>
        /// <param name="tabControl">The tab control.</param>
        /// <param name="tabToInsert">The tab to insert.</param>
        /// <param name="afterTab">The tab to insert after.  If not found, insert at the end.</param>
        public static void InsertTabAfter(TabControl tabControl, TabPage tabToInsert, TabPage afterTab)
        {
            // A page already in the control is left where it is, and the selection is not touched.
            if (tabControl.TabPages.Contains(tabToInsert))
                return;
            // The selection is captured before inserting, so it can be put back afterwards.
            var oldTab = tabControl.SelectedTab;

            int loc = -1;
            if (afterTab != null)
                loc = tabControl.TabPages.IndexOf(afterTab);
            // Same placement rule as the XtraTabControl overload: after the last page, or with no
            // usable afterTab, the page is appended.
            if (loc >= 0 && loc < tabControl.TabPages.Count - 1)
                tabControl.TabPages.Insert(loc + 1, tabToInsert);
            else
                tabControl.TabPages.Add(tabToInsert);

            //Make sure that the new tab is visible
			tabToInsert.Visible = true;
            try
            {
                // Moving to index 0 first makes the next assignment a real selection change
                // whenever the old page sits at another index.
                tabControl.SelectedIndex = 0;

                tabControl.SelectedIndex = tabControl.TabPages.IndexOf(oldTab);
            }
            catch
            {
                //Ignore errors
            }
        }

        /// <summary>
        /// Removes a tab page from a tab control unless it is the tab that is currently
        /// active.
        /// </summary>
        /// <param name="tabControl">The tab control</param>
        /// <param name="tabPageToRemove">The tab page to remove (if possible)</param>
        /// <param name="activeTabName">The name of the active tab to avoid removing</param>
        /// <returns>True if the tab was removed</returns>
        public static bool RemoveTabIfPossible(TabControl tabControl, TabPage tabPageToRemove,
            string activeTabName)
        {
            // Object.Equals lets either name be null. Short-circuiting means RemoveTab runs only
            // when the names differ, so false covers both the active page and a page not in the
            // control.
            return (!Object.Equals(activeTabName, tabPageToRemove.Name) &&
                RemoveTab(tabControl, tabPageToRemove));
        }

        /// <summary>
        /// Removes a tab page from a tab control unless it is the tab that is currently
        /// active.
        /// </summary>
        /// <param name="tabControl">The tab control</param>
        /// <param name="tabPageToRemove">The tab page to remove (if possible)</param>
        /// <param name="activeTabName">The name of the active tab to avoid removing</param>
        /// <returns>True if the tab was removed</returns>
        public static bool RemoveTabIfPossible(XtraTabControl tabControl, XtraTabPage tabPageToRemove,
            string activeTabName)
        {
            // Same rule as the TabControl overload: the page named as active is never removed.
            return (!Object.Equals(activeTabName, tabPageToRemove.Name) &&
                RemoveTab(tabControl, tabPageToRemove));
        }

        /// <summary>
        /// Removes a tab page from a tab control.  If the tab page to remove is selected,
        /// the default tab (or else the first tab) is selected before removal.  Returns true
        /// if the tab was actually removed, false if not.
        /// </summary>
        /// <param name="tabControl">The tab control</param>
        /// <param name="tabPageToRemove">The tab page to remove</param>
        /// <param name="defaultTab">An optional default tab to select when removal ensues, such as
        /// an empty tab</param>
		/// <returns>True if the tab was removed</returns>
        public static bool RemoveTab(XtraTabControl tabControl, XtraTabPage tabPageToRemove,
            XtraTabPage defaultTab = null)
        {
            // A page that is not in the control gives false and changes nothing.
            if (!tabControl.TabPages.Contains(tabPageToRemove))
                return false;

            // The selection is moved before removal, so it never points at a page that has left
            // the control.
            if (tabControl.SelectedTabPage == tabPageToRemove)
            {
                // Count is always at least one here, since the page was found in the collection.
                if (defaultTab != null)
                    tabControl.SelectedTabPage = defaultTab;
                else if (tabControl.TabPages.Count > 0)
                    tabControl.SelectedTabPageIndex = 0;
            }

            tabControl.TabPages.Remove(tabPageToRemove);
            return true;
        }

        /// <summary>
        /// Activates a tab, making its containing tab page visible if it had not
        /// been previously.
        /// </summary>
        /// <param name="tabControl">The tab control</param>
        /// <param name="tabName">The name of the tab to activate</param>
        /// <returns>The name of the active tab</returns>
        public static String ActivateTab(XtraTabControl tabControl, String tabName)
        {
            // The match is on Name through Object.Equals, and -1 means no page has that name.
            int index = tabControl.TabPages.IndexOf(x => Object.Equals(x.Name, tabName));
            if (index >= 0)
            {
                // A hidden page is made visible before it is selected.
                tabControl.TabPages[index].PageVisible = true;
                tabControl.SelectedTabPageIndex = index;
            }
            // The selected page's name is returned even when no page matched, so the caller learns
            // which page stayed active.
            return tabControl.SelectedTabPage.Name;
        }

        /// <summary>
        /// Removes a tab page from a tab control.  If the tab page to remove is selected,
        /// the default tab (or else the first tab) is selected before removal.  Returns true
        /// if the tab was actually removed, false if not.
        /// </summary>
        /// <param name="tabControl">The tab control</param>
        /// <param name="tabPageToRemove">The tab page to remove</param>
        /// <param name="defaultTab">An optional default tab to select when removal ensues, such as
        /// an empty tab</param>
        /// <returns>True if the tab was removed</returns>
		public static bool RemoveTab(TabControl tabControl, TabPage tabPageToRemove,
            TabPage defaultTab = null)
        {
            // A page that is not in the control gives false and changes nothing.
            if (!tabControl.TabPages.Contains(tabPageToRemove))
                return false;

            // The selection is moved before removal, so it never points at a page that has left
            // the control.
            if (tabControl.SelectedTab == tabPageToRemove)
            {
                if (defaultTab != null)
                    tabControl.SelectTab(defaultTab);
                else if (tabControl.TabPages.Count > 0)
                    tabControl.SelectTab(tabControl.TabPages[0]);
            }

            tabControl.TabPages.Remove(tabPageToRemove);
            return true;
        }
    }
}
