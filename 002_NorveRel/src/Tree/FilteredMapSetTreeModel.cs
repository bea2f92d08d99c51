/*
 * Narrows the node list from the wrapped tree model to the map sets named in a retained-id set,
 * and keeps every ancestor of a kept node so the result still forms a connected tree.
 * RetainMapSets replaces that set under a lock. The overridden FilterNodes copies the set under
 * the same lock before filtering, so a concurrent replacement never changes it in the middle of a
 * pass. ConvertMapSet is the per-item hook that decides whether an item survives.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.CommonModels;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;


namespace NorveRel.Tree
{
    public class FilteredMapSetTreeModel : DelegatingMapSetTreeModel
    {
        /// <summary>
        /// Ids of the map sets to keep; with the default ConvertMapSet, an empty set yields an
        /// empty node list.
        /// </summary>
        private HashSet<NumId> mapSetsToRetain;
        private readonly object SyncRoot = new object();

        public FilteredMapSetTreeModel(IMapSetTreeModel model) : base(model)
        {
            mapSetsToRetain = new HashSet<NumId>();
        }

        public void RetainMapSets(IEnumerable<NumId> mapSetIds)
        {
            lock (SyncRoot)
            {
                this.mapSetsToRetain.Clear();
                this.mapSetsToRetain.AddRange(mapSetIds);
            }
        }

        protected override IList<MapSetTreeNode> FilterNodes(IList<MapSetTreeNode> nodes)
        {
            HashSet<NumId> retainedMapSetIds;

            lock (SyncRoot)
            {
                retainedMapSetIds = new HashSet<NumId>(mapSetsToRetain);
            }

            // ToDictionary throws if two nodes share a NodeId; the map gives the upward walk a
            // direct lookup of each parent by id.
            var allNodesMap = nodes.ToDictionary(node => node.NodeId);
            List<MapSetTreeNode> retainedNodes = new List<MapSetTreeNode>();
            HashSet<NumId> retainedNodeIds = new HashSet<NumId>();

            foreach (var node in nodes)
            {
                if (node.MapSet == null)
                {
                    continue;
                }

                MapSetTreeItem newMapset = ConvertMapSet(node.MapSet, retainedMapSetIds);
                if (newMapset == null)
                {
                    continue;
                }

                // The node object from the caller's list is updated in place with the converted
                // item.
                node.MapSet = newMapset;

                if (!retainedNodes.Contains(node))
                {
                    retainedNodes.Add(node);
                    retainedNodeIds.Add(node.NodeId);
                }

                // Climbs toward the root and adds each ancestor, including ancestors without a
                // MapSet; it stops at the first ancestor already recorded, because that ancestor's
                // own ancestors were added earlier. Example: root A has children B (map set 5) and
                // C (map set 7), and the retained set is {5}; B is kept, A is added on the climb,
                // and C is dropped.
                var parentId = node.ParentId;
                while (parentId != null)
                {

                    var pId = parentId.Value;
                    if (retainedNodeIds.Contains(pId))
                    {
                        break;
                    }

                    retainedNodeIds.Add(pId);
                    MapSetTreeNode parent = allNodesMap[pId];
                    if (!retainedNodes.Contains(parent))
                    {
                        retainedNodes.Add(parent);
                    }

                    parentId = parent.ParentId;
                }
            }

            MapSetTreeNode.CalculateChildrenList(retainedNodes);
            retainedNodes.Sort(MapSetTreeNode.CompareByOrderAndName);
            
            return retainedNodes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual MapSetTreeItem ConvertMapSet(MapSetTreeItem nodeMapSet, ICollection<NumId> retainedMapSetIds)
        {
            if (!retainedMapSetIds.Contains(nodeMapSet.MapSetId))
            {
                return null;
            }

            return nodeMapSet;
        }
    }
}
