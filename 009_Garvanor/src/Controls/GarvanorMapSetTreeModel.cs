/*
 * Supplies the Garvanor data behind a map set tree: the hierarchy from TreeStore, recently used
 * map sets from UserSettingsManager, a most-recent-first list of external data files kept in
 * application settings, and the right-click menus. Services are fetched through Hades in the
 * constructor except in design mode, and the model subscribes to recently-used changes, which
 * Dispose undoes. For a map set menu, the track list is fetched through a SingleTaskExecutor
 * unless it is already cached in the node's UserData. The completion step stores the list there
 * and enables the default-tracks item when the list is not empty. External items are added, pruned
 * or removed by rewriting the ExternalDataItems setting and raising the external-data-changed
 * event.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using Qualara.GUI;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Session;
using NorveRel.Tree;
using Garvanor.Forms;
using LandaNor;
using Garvanor.Forms.Export;
using Garvanor.Forms.ShowHideTracks;
using Garvanor.IoC;
using Garvanor.Map;
using Garvanor.Properties;
using Garvanor.UserSettings;

#endregion

namespace Garvanor.Controls
{
    /// <summary>
    /// A Garvanor implementation of the tree for Map Sets in the Garvanor application.
    /// It handles filtering and popup context menus.
    /// </summary>
    public class GarvanorMapSetTreeModel : MapSetTreeModel, IDisposable
    {
        #region Instance Fields

        /// <summary>
        /// Cap on remembered external files. After a new path is inserted at the front, the last
        /// entry is dropped if the count exceeds this; for example, 20 stored plus 1 new gives 21,
        /// and the 21st is removed.
        /// </summary>
        private const int MaxExternalDataItems = 20;

        /// <summary>
        /// Runs countTracks_execute for a menu's CountTracksArg and hands the result to
        /// countTracks_complete. It is cancelled when that menu closes and on Dispose.
        /// </summary>
        private readonly SingleTaskExecutor<CountTracksArg, IList<GroupInfo>> countTracksExecutor;
        private readonly object SyncRoot = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Left null in design mode, in which case GetTreeHierarchy falls back to the base
        /// implementation.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IMapDao MapDao { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TreeStore TreeStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public UserSettingsManager UserSettingsManager { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// In design mode no services are looked up, so Logger, MapDao, TreeStore and
        /// UserSettingsManager stay unset and the settings subscription is skipped.
        /// </summary>
        public GarvanorMapSetTreeModel(Control parentControl)
        {
            if (!GuiUtils.IsDesignMode(parentControl))
            {
                Logger = Hades.Get<ISessionLogger>(parentControl);
                MapDao = Hades.Get<IMapDao>(parentControl);
                TreeStore = Hades.Get<TreeStore>(parentControl);
                UserSettingsManager = Hades.Get<UserSettingsManager>();
            }

            countTracksExecutor = new SingleTaskExecutor<CountTracksArg, IList<GroupInfo>>(countTracks_execute, countTracks_complete) {AlwaysExecute = true};

            if (!GuiUtils.IsDesignMode(parentControl))
            {
                // A failure to subscribe, including a NullReferenceException when no
                // UserSettingsManager was obtained, is logged rather than thrown. The tree still
                // works but gets no recently-used updates.
                try
                {
                    UserSettingsManager.RecentlyUsedMapSetsChanged += userSettings_RecentlyUsedMapSetsChanged;
                }
                catch (Exception exception)
                {
                    SessionLogger.LogExceptionAsync(Logger, exception, "Error initializing settings for map set tree");
                }
            }
        }

        #endregion

        #region Overridden Members

        public override IList<MapSetTreeNode> GetTreeHierarchy(bool filterOutEmptyNodes = true)
        {
            // MapDao only signals that services were resolved. The data itself comes from
            // TreeStore, filtered by the included and excluded map types and the quality
            // qualifier.
            if (MapDao == null)
            {
                return base.GetTreeHierarchy(filterOutEmptyNodes);
            }

            using (SessionLogger.TrackPerformance(Logger, "MapSetTreeModel.GetTreeHierarchy"))
            {
                try
                {
                    return TreeStore.GetTreeHierarchy(IncludedMapTypes, ExcludedMapTypes, MapSetQualityQualifier);
                }
                catch (Exception exception)
                {
                    // Logged and then rethrown, so the caller still sees the failure.
                    SessionLogger.LogExceptionAsync(Logger, exception, "Error loading map set tree: " + exception.FullMessage());
                    throw;
                }
            }
        }

        public override IEnumerable<NumId> GetRecentlyUsedMapSets()
        {
            try
            {
                // On failure the error is logged and null is returned rather than an empty
                // sequence, so callers must handle null.
                return UserSettingsManager.GetRecentlyUsedMapSets();
            }
            catch (Exception exception)
            {
                SessionLogger.LogExceptionAsync(Logger, exception, "Error loading recently used map sets");
            }

            return null;
        }

        private void userSettings_RecentlyUsedMapSetsChanged()
        {
            // Relays the settings event as this tree model's own recently-used-changed event.
            OnRecentlyUsedMapSetsChanged(new EventArgs());
        }

        public override bool BuildContextMenu(ContextMenuStrip menu, Control tree, MapSetTreeItemSelectedEventArgs tag)
        {
            // External file nodes get Open and Remove items. Every other node, including a null
            // tag, goes to the map set menu.
            if (tag != null && tag.IsExternalFile)
            {
                return BuildExternalContextMenu(menu, tree, tag);
            }

            return BuildMapSetContextMenu(menu, tree, tag);
        }

        private bool BuildExternalContextMenu(ContextMenuStrip menu, Control tree, MapSetTreeItemSelectedEventArgs tag)
        {
            // The node's UserData holds the file path. With no path, no items are added and false
            // reports that the menu is unchanged.
            string fileName = tag.UserData as string;

            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            ToolStripMenuItem openItem = new ToolStripMenuItem("Open");

            openItem.Click += (s, ev) =>
            {
                OpenExternalDataItem(fileName);
            };

            menu.Items.Add(openItem);

            openItem = new ToolStripMenuItem("Remove from this list");

            openItem.Click += (s, ev) =>
            {
                RemoveExternalDataItem(fileName);
            };

            menu.Items.Add(openItem);

            return true;
        }

        /// <summary>
        /// Opening raises a change even when the same file is chosen twice in a row, because the
        /// property passes through null first.
        /// </summary>
        private void OpenExternalDataItem(string fileName)
        {
            SelectedExternalItem = null; // To notify that it has changed, before resetting.
            SelectedExternalItem = fileName;
        }

        private bool BuildMapSetContextMenu(ContextMenuStrip menu, Control tree, MapSetTreeItemSelectedEventArgs tag)
        {
            // The result is compared against this count, so true means this method grew the menu.
            int originalCount = menu.Items.Count;
            // Starts disabled; countTracks_complete enables it once the track list is known to be
            // non-empty.
            ToolStripMenuItem tracksItem = new ToolStripMenuItem("Define default tracks…") {Enabled = false};

            // A separator is added only after existing items, so the menu never starts with one.
            if (menu.Items.Count > 0)
            {
                menu.Items.Add("-");
            }

            menu.Items.Add(tracksItem);

            if (tag != null && tag.IsMapSet)
            {
                IList<GroupInfo> tracks = tag.UserData as IList<GroupInfo>;
                CountTracksArg arg = new CountTracksArg(tracksItem, tag);

                // With no cached track list, it is fetched and the fetch is cancelled if the menu
                // closes first. A cached list is applied straight away.
                if (tracks == null)
                {
                    countTracksExecutor.Execute(arg);

                    menu.Closing += (s, e) =>
                    {
                        countTracksExecutor.Cancel();
                    };
                }
                else
                {
                    countTracks_complete(arg, tracks);
                }

                MapSetTreeControl pTree = tree as MapSetTreeControl;

                // Export map set onto hard drive (from own parent control)
                if (pTree != null && pTree.Model == this)
                {
                    // The setting decides whether Export can be clicked. When it is off, the item
                    // still appears, greyed out and labelled as disabled.
                    if (Settings.Default.ExportMapSet)
                    {
                        ToolStripMenuItem exportMapsetMenuItem = new ToolStripMenuItem("Export", Resources.export_icon, (s, ev) => Export(tag.MapSetId, tag.DisplayText, tag.DisplayText, pTree)) {Enabled = true};
                        menu.Items.Add(exportMapsetMenuItem);
                    }
                    else
                    {
                        ToolStripMenuItem exportMapsetMenuItem = new ToolStripMenuItem("Export (disabled)", Resources.export_icon, (s, ev) => Export(tag.MapSetId, tag.DisplayText, tag.DisplayText, pTree)) {Enabled = false};
                        menu.Items.Add(exportMapsetMenuItem);
                    }

                    // Key for Export Menu Item.
                    menu.Items[menu.Items.Count - 1].Name = "exportTrack";
                }

                ToolStripMenuItem propMenuItem = new ToolStripMenuItem("Properties...");

                propMenuItem.Click += (s, e) =>
                {
                    MapSetPropertiesForm frm = new MapSetPropertiesForm(tag.MapSetId, tag.DisplayText);
                    frm.ShowDialog();
                };

                menu.Items.Add(propMenuItem);
            }

            Hades.ConfigureFeatures(menu, MainForm.MainFormInstance);

            return originalCount != menu.Items.Count;
        }

        public void Export(NumId mapSetId, string mapSetName, string mapSetAccession, MapSetTreeControl parentControl)
        {
            // Without a valid license session, nothing is shown.
            bool hasSession = Common.LicenseUtils.CheckLicenseSession(null, false);

            if (!hasSession)
            {
                return;
            }

            // The wait cursor covers the launcher's Show call and is reset to the default
            // afterwards.
            Cursor.Current = Cursors.WaitCursor;
            Hades.Get<ExportFormLauncher>().Show(mapSetId, mapSetName);
            Cursor.Current = Cursors.Default;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Fetch step for the executor. It reads the map set's track groups from TreeStore, with
        /// timing logged under the map set id.
        /// </summary>
        private IList<GroupInfo> countTracks_execute(CountTracksArg arg)
        {
            NumId mapSetId = arg.Tag.MapSetId;

            using (SessionLogger.TrackPerformance(Logger, "GarvanorMapSetTreeControl.CountTracks", mapSetId))
            {
                return TreeStore.GetTrackIds(mapSetId);
            }
        }

        private void countTracks_complete(CountTracksArg arg, IList<GroupInfo> trackCounts)
        {
            // The list is cached on the node first, so the next menu for the same node skips the
            // fetch even if this menu item is already gone.
            arg.Tag.UserData = trackCounts;

            ToolStripMenuItem item = arg.ShowHideTracksItem;

            // The menu may have closed and disposed the item before the result arrived; in that
            // case only the cache is updated.
            if (item.IsDisposed)
            {
                return;
            }

            item.Text = "Define default tracks…";

            // An empty list leaves the item disabled with no handler. A non-empty list enables it,
            // and a click opens ShowHideTracksForm with the cached list.
            if (trackCounts.Count > 0)
            {
                item.Enabled = true;

                item.Click += (s, e) =>
                {
                    using (ShowHideTracksForm shForm = new ShowHideTracksForm(arg.Tag.MapSetId, arg.Tag.DisplayText, arg.Tag.UserData as IList<GroupInfo>))
                    {
                        shForm.ShowDialog();
                    }
                };
            }
            else
            {
                item.Enabled = false;
            }
        }

        /// <summary>
        /// Returns true only for a new path. An existing path is moved to the front (left alone if
        /// already at index 0) and a new one is inserted at the front. In both cases the setting is
        /// saved and the change event is raised.
        /// </summary>
        public override bool AddExternalDataItem(string path)
        {
            // The stored setting is copied into a new collection, which then replaces the setting
            // when saved.
            System.Collections.Specialized.StringCollection newSetting = new System.Collections.Specialized.StringCollection();
            System.Collections.Specialized.StringCollection currentSetting = global::Garvanor.Properties.Settings.Default.ExternalDataItems;
            bool result = false;

            if (currentSetting != null)
            {
                foreach (string item in currentSetting)
                {
                    newSetting.Add(item);
                }
            }

            // StringCollection.IndexOf compares strings exactly, so paths that differ in case or
            // form count as separate entries.
            int index = newSetting.IndexOf(path);

            if (index >= 0)
            {
                // If not at the top of the list, move it to the top.
                // It's faster than RemoveAt() then Insert()
                if (index > 0)
                {
                    newSetting.RemoveAt(index);
                    newSetting.Insert(0, path);
                }
            }
            else
            {
                newSetting.Insert(0, path);
                result = true;
            }

            // Only one entry is trimmed per call. That keeps the list at the cap as long as it was
            // already within it before the insertion.
            if (newSetting.Count > MaxExternalDataItems)
            {
                newSetting.RemoveAt(newSetting.Count - 1);
            }

            global::Garvanor.Properties.Settings.Default.ExternalDataItems = newSetting;
            global::Garvanor.Properties.Settings.Default.Save();

            OnExternalDataChanged(new StringEventArgs(path));
            return result;
        }

        /// <summary>
        /// Lists remembered files in stored order and drops any that IsExternalDataItemValid
        /// rejects. The pruned list is saved only if something was dropped; a missing setting gives
        /// an empty sequence.
        /// </summary>
        public override IEnumerable<string> GetExternalDataItems()
        {
            System.Collections.Specialized.StringCollection currentSetting = global::Garvanor.Properties.Settings.Default.ExternalDataItems;

            if (currentSetting == null)
            {
                return Enumerable.Empty<string>();
            }

            List<string> list = new List<string>();
            System.Collections.Specialized.StringCollection newSetting = new System.Collections.Specialized.StringCollection();
            bool changed = false;

            foreach (string s in currentSetting)
            {
                // Remove missing files.
                if (!IsExternalDataItemValid(s))
                {
                    changed = true;
                    continue;
                }

                list.Add(s);
                newSetting.Add(s);
            }

            // If any files have been removed, then update the settings.
            if (changed)
            {
                global::Garvanor.Properties.Settings.Default.ExternalDataItems = newSetting;
                global::Garvanor.Properties.Settings.Default.Save();
            }

            return list;
        }

        /// <summary>
        /// A path is valid when FileSourceFactory can handle it. Any exception counts as valid, so
        /// the entry is kept.
        /// </summary>
        public override bool IsExternalDataItemValid(string path)
        {
            try
            {
                return FileSourceFactory.CanHandle(path);
            }
            catch
            {
                // The file may be on a shared drive and we don't have access to it. We'll assume that since
                // it's in the settings, we should keep it in the list.
                return true;
            }
        }

        /// <summary>
        /// Removes the first exact match from the live setting collection and saves. It returns
        /// false, with no save and no event, when the setting is missing or the path is not in it.
        /// </summary>
        public override bool RemoveExternalDataItem(string path)
        {
            System.Collections.Specialized.StringCollection currentSetting = global::Garvanor.Properties.Settings.Default.ExternalDataItems;

            if (currentSetting == null)
            {
                return false;
            }

            int count = currentSetting.Count;

            currentSetting.Remove(path);

            if (currentSetting.Count == count)
            {
                return false;
            }

            global::Garvanor.Properties.Settings.Default.Save();

            OnExternalDataChanged(new StringEventArgs(path));
            return true;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Unsubscribes the recently-used handler added in the constructor and cancels any pending
        /// track count.
        /// </summary>
        public void Dispose()
        {
            IoC.Hades.Get<UserSettingsManager>().RecentlyUsedMapSetsChanged -= userSettings_RecentlyUsedMapSetsChanged;
            countTracksExecutor.Cancel();
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Argument passed through the executor: the menu item to update and the clicked node.
        /// Equality is by the node's Id, so two requests for the same node compare equal.
        /// </summary>
        private struct CountTracksArg : IEquatable<CountTracksArg>
        {
            public readonly ToolStripMenuItem ShowHideTracksItem;
            public readonly MapSetTreeItemSelectedEventArgs Tag;

            public CountTracksArg(ToolStripMenuItem showHideTracksItem, MapSetTreeItemSelectedEventArgs tag)
            {
                ShowHideTracksItem = showHideTracksItem;
                Tag = tag;
            }

            public bool Equals(CountTracksArg other)
            {
                // Two null tags are equal; a null tag and a non-null tag are not.
                if (Tag == null)
                {
                    return other.Tag == null;
                }

                if (other.Tag == null)
                {
                    return false;
                }

                return Equals(Tag.Id, other.Tag.Id);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((CountTracksArg) obj);
            }

            public override int GetHashCode()
            {
                return Tag.Id.GetHashCode();
            }
        }

        #endregion
    }
}
