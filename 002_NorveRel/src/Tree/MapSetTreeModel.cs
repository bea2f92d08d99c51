/*
 * Implements the tree model directly on MapSetTreeDb. Each hierarchy request opens a fresh
 * database connection, applies the configured included and excluded map types and the quality
 * qualifier, and is timed through the session logger. It reports no recently used map sets and
 * adds no context menu entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Session;
using Qualara.Db;

namespace NorveRel.Tree
{
    public class MapSetTreeModel : MapSetTreeModelImpl
    {
        /// <summary>
        /// Hidden from designer serialization, so the logger is assigned in code rather than stored
        /// with a form.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// A null list means no type filter; an empty list leaves only tree nodes that have no map
        /// set.
        /// </summary>
        public ICollection<MapType> IncludedMapTypes { get; set; }

        public ICollection<MapType> ExcludedMapTypes { get; set; }

        public override IEnumerable<NumId> GetRecentlyUsedMapSets()
        {
            return null;
        }

        public override IList<MapSetTreeNode> GetTreeHierarchy(bool filterOutEmptyNodes = true)
        {
            using (SessionLogger.TrackPerformance(Logger, "MapSetTreeModel.GetTreeHierarchy"))
            {
                return MapSetTreeDb.GetMapSetTreeHierarchy(IncludedMapTypes, ExcludedMapTypes, filterOutEmptyNodes,
                    MapSetQualityQualifier);
            }
        }

        public override bool BuildContextMenu(ContextMenuStrip menu, Control tree,
            MapSetTreeItemSelectedEventArgs args)
        {
            return false;
        }

        public override void FlushCache()
        {
            MapSetTreeDb.FlushTreeCache();
        }

        public override void AddNewNode(NumId? parentId, string displayName)
        {
            MapDb.AddNewNode_NewDbCommit(parentId, displayName);
        }
    }
}
