using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.CommonModels;
using Qualara.GUI;

namespace NorveRel.Tree
{
    /// <summary>
    /// The model behind the map set tree: its nodes, the selected map sets, the recently used
    /// ones and the outside data files listed beside them.
    /// </summary>
    public interface IMapSetTreeModel
    {
        string MapSetQualityQualifier { get; set; }
        NumId SelectedMapSetId { get; set; }
        IEnumerable<NumId> SelectedMapSetIds { get; set; }
        string SelectedExternalItem { get; set; }

        event EventHandler<MapSetEventArgs> MapSetSelected;
        event EventHandler<StringEventArgs> ExternalItemSelected;
        event EventHandler RecentlyUsedMapSetsChanged;
        event EventHandler<StringEventArgs> ExternalDataChanged;

        bool BuildContextMenu(ContextMenuStrip menu, Control tree, MapSetTreeItemSelectedEventArgs args);
        void FlushCache();
        IList<MapSetTreeNode> GetTreeHierarchy(bool filterOutEmptyNodes = true);
        bool AddExternalDataItem(string path);
        void AddNewNode(NumId? parentId, string displayName);
        IEnumerable<string> GetExternalDataItems();
        IEnumerable<NumId> GetRecentlyUsedMapSets();
        bool IsExternalDataItemValid(string path);
        bool RemoveExternalDataItem(string path);
    }
}
