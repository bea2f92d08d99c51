/*
 * Wraps another IMapSetTreeModel and forwards every member it overrides to that model, so a
 * subclass can change one behaviour without rewriting the rest. The one hook is FilterNodes, which
 * GetTreeHierarchy applies to the wrapped model's result; by default it returns the list
 * unchanged. The quality qualifier lives on the wrapped model, so reading or setting it through
 * the wrapper uses the wrapped model's value.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NorveRel.CommonModels;
using Qualara.Db;

namespace NorveRel.Tree
{
    public class DelegatingMapSetTreeModel : MapSetTreeModelImpl
    {
        /// <summary>
        /// Receives every forwarded call; assigned once in the constructor and never replaced.
        /// </summary>
        private readonly IMapSetTreeModel model;

        public override string MapSetQualityQualifier
        {
            get => model.MapSetQualityQualifier;
            set => model.MapSetQualityQualifier = value;
        }

        public DelegatingMapSetTreeModel(IMapSetTreeModel model)
        {
            this.model = model;
        }

        public override IEnumerable<NumId> GetRecentlyUsedMapSets()
        {
            return model.GetRecentlyUsedMapSets();
        }

        public override IList<MapSetTreeNode> GetTreeHierarchy(bool filterOutEmptyNodes = true)
        {
            // The wrapped model applies the caller's empty-node setting first, so FilterNodes only
            // sees what survives that pruning.
            return FilterNodes(model.GetTreeHierarchy(filterOutEmptyNodes));
        }

        /// <summary>
        /// Override point for subclasses; may return the same list, an edited one or a new list.
        /// </summary>
        protected virtual IList<MapSetTreeNode> FilterNodes(IList<MapSetTreeNode> nodes)
        {
            return nodes;
        }

        public override bool BuildContextMenu(ContextMenuStrip menu, Control tree, MapSetTreeItemSelectedEventArgs args)
        {
            return model.BuildContextMenu(menu, tree, args);
        }

        public override bool AddExternalDataItem(string path)
        {
            return model.AddExternalDataItem(path);
        }

        public override IEnumerable<string> GetExternalDataItems()
        {
            return model.GetExternalDataItems();
        }

        public override bool IsExternalDataItemValid(string path)
        {
            return model.IsExternalDataItemValid(path);
        }

        public override void FlushCache()
        {
            model.FlushCache();
        }

        public override void AddNewNode(NumId? parentId, string displayName)
        {
            model.AddNewNode(parentId, displayName);
        }

        public override bool RemoveExternalDataItem(string path)
        {
            return model.RemoveExternalDataItem(path);
        }
    }
}
