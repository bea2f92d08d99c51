using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using Qualara.Common;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Data structure node for a map set tree (folders and maps)
    /// </summary>
    public class MapSetTreeNode : ICloneable
    {
        #region constants

        // For some kind of a tree items we want to hide when displayed somewhere
        public const int HIDDEN_QUALITY = int.MaxValue;
        #endregion

        /// <summary>
        /// Cached combined state of the children, refreshed only by
        /// ChangeCheckStateAndUpdateCollectiveChildrenCheckState, so it can become stale after
        /// children change.
        /// </summary>
        private System.Windows.Forms.CheckState CollectiveChildrenCheckState;

        public MapSetTreeNode(NumId nodeId, string displayName, MapSetTreeItem mapSet)
            : this()
        {
            NodeId = nodeId;
            MapSet = mapSet;
            DisplayName = displayName;          
        }

        public MapSetTreeNode()
        {
            ListChildrenNodes = new List<MapSetTreeNode>();
            // New nodes start unchecked; Quality starts at HIDDEN_QUALITY.
            CheckState = System.Windows.Forms.CheckState.Unchecked;
        }

        public MapSetTreeNode(MapSetTreeNode copyFrom)
        {
            MapSet = copyFrom.MapSet;                           //special case: can be null (folder)
            NodeId = copyFrom.NodeId;
            DisplayName = copyFrom.DisplayName;
            ParentId = copyFrom.ParentId;
            OrderNo = copyFrom.OrderNo;
            Description = copyFrom.Description;
            // The children list is copied, but the child nodes themselves are shared with the
            // source.
            ListChildrenNodes = copyFrom.ListChildrenNodes.ToList();
            CheckState = copyFrom.CheckState;
            CollectiveChildrenCheckState = copyFrom.CollectiveChildrenCheckState;
            Quality = copyFrom.Quality;
        }

        #region public properties

        /// <summary>IMap Set Item</summary>
        public MapSetTreeItem MapSet { get; set; }
        /// <summary>ID of the node</summary>
        public NumId NodeId { get; set; }
        /// <summary>Name to be displayed</summary>
        public string DisplayName { get; set; }
        /// <summary>Id of the parent node (folder ID, organism ID) </summary>
        public NumId? ParentId { get; set; }
        /// <summary>OrderNo of the node</summary>
        public int OrderNo { get; set; }
        /// <summary>Description of the node</summary>
        public string Description { get; set; }
        /// <summary>
        /// Defaults to the hidden value until a real quality is assigned.
        /// </summary>
        public int Quality { get; set; } = HIDDEN_QUALITY;
        /// <summary>List of children nodes</summary>
        public IList<MapSetTreeNode> ListChildrenNodes { get; private set; }
        /// <summary>Whether it's checked</summary>
        public System.Windows.Forms.CheckState CheckState { get; set; }
        /// <summary>Combined checked state</summary>
        public System.Windows.Forms.CheckState CheckStateSelfPlusChildren
        {
            get
            {
                // A leaf reports only its own state.
                if (ListChildrenNodes.Count == 0)
                    return CheckState;

                // own state matches the children's collective state
                if (CheckState == CollectiveChildrenCheckState) return CheckState;

                // any combination of states means the children are Indeterminate
                return System.Windows.Forms.CheckState.Indeterminate;
            }
        }
        /// <summary>Whether nodes check state depends only on his own state (1) or takes into consideration his children (0)</summary>
        public virtual bool IsCheckStateSelfish
        {
            get
            {
                // Nodes that hold a map set keep their own state, while folders take their state
                // from their children.
                return MapSet != null;
            }
        }
        #endregion

        #region methods

        /// <summary>Clone an item for different organisms;</summary>
        /// <param name="newNodeId">new node id</param>
        public MapSetTreeNode CloneAs(NumId newNodeId)
        {
            // The copy is detached: no parent and no children, and the cached children state is
            // reset.
            var copy = new MapSetTreeNode(this)
            {
                NodeId = newNodeId,
                ParentId = null,
                ListChildrenNodes = (new List<MapSetTreeNode>()),
                CollectiveChildrenCheckState = System.Windows.Forms.CheckState.Unchecked
            };
            return copy;
        }

        public object Clone()
        {
            return new MapSetTreeNode(this);
        }

        public void ClearChildrenNodes()
        {
            ListChildrenNodes.Clear();
        }

        private void AddChildNode(MapSetTreeNode childNode)
        {
            ListChildrenNodes.Add(childNode);
        }

        /// <summary>If newCheckState is NULL then no change to current state and only update of the collective children state.</summary>
        public void ChangeCheckStateAndUpdateCollectiveChildrenCheckState(System.Windows.Forms.CheckState? newCheckState)
        {
            // With a requested state, children that differ from it make the result Indeterminate.
            // With null, the first child sets the state that the others are compared against. A
            // childless node keeps newCheckState, which may be null.
            System.Windows.Forms.CheckState? commonCollectiveChildrenCheckState = newCheckState;
            foreach (var childNode in ListChildrenNodes)
            {
                if (commonCollectiveChildrenCheckState == null)
                {
                    commonCollectiveChildrenCheckState = childNode.CheckStateSelfPlusChildren;
                }
                else if (commonCollectiveChildrenCheckState != childNode.CheckStateSelfPlusChildren)
                {
                    commonCollectiveChildrenCheckState = System.Windows.Forms.CheckState.Indeterminate;
                    break;
                }
            }
            if (newCheckState != null)
            {
                // The cast of the collective state cannot fail here, because newCheckState is not
                // null, so the collective state was never null.
                CheckState = IsCheckStateSelfish ? (System.Windows.Forms.CheckState)newCheckState : (System.Windows.Forms.CheckState)commonCollectiveChildrenCheckState;
            }
            if (commonCollectiveChildrenCheckState != null)
            {
                CollectiveChildrenCheckState = (System.Windows.Forms.CheckState)commonCollectiveChildrenCheckState;
            }
        }

        public void ClearCheckStates()
        {
            CheckState = System.Windows.Forms.CheckState.Unchecked;
            CollectiveChildrenCheckState = System.Windows.Forms.CheckState.Unchecked;
        }

        /// <summary>
        /// Rebuilds every node's children from ParentId, which is O(n²). A node is never added as
        /// its own child, and nodes whose parent is not in the list are left without a parent.
        /// </summary>
        public static void CalculateChildrenList(IList<MapSetTreeNode> nodes)
        {
            if (nodes == null || nodes.Count <= 0)
            {
                return;
            }

            foreach (var parent in nodes)
            {
                parent.ClearChildrenNodes();

                foreach (var child in nodes)
                {
                    if (parent.NodeId == child.NodeId)
                    {
                        continue;
                    }

                    if (parent.NodeId == child.ParentId)
                    {
                        parent.AddChildNode(child);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by OrderNo first, then by natural order of DisplayName.
        /// </summary>
        public static int CompareByOrderAndName(MapSetTreeNode n1, MapSetTreeNode n2)
        {
            int result = n1.OrderNo.CompareTo(n2.OrderNo);
            if (result != 0)
                return result;
            return QualaraUtil.NaturalCompare(n1.DisplayName, n2.DisplayName, false);
        }

        #endregion
    }
}
