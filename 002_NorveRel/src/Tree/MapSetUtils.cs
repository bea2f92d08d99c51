/*
 * Orders a flat list of group entries for display: each start entry, meaning one with no parent or
 * whose parent is absent from the list, is followed by its direct children. Start entries, and the
 * children within each group, are ordered by OrderNo and then by Name with ordinal comparison.
 * Entries are gathered into sorted sets that use this comparer, so two entries with the same
 * OrderNo and Name collapse into one.
 */
using Qualara.Db;
using System;
using System.Collections.Generic;
using System.Linq;


namespace NorveRel.Tree
{
    public static class MapSetUtils
    {
        public static IList<GroupInfo> SortMapSetTrackInfo(IList<GroupInfo> mapSetTrackInfos)
        {
            List<GroupInfo> sortedInfos = new List<GroupInfo>();

            foreach (var startNode in GetStartNodes(mapSetTrackInfos))
            {
                sortedInfos.Add(startNode);

                // A start entry without a NodeId cannot be anyone's parent, so nothing is appended
                // after it.
                if (startNode.NodeId != null)
                {
                    sortedInfos.AddRange(GetChildNodes(startNode.NodeId.Value, mapSetTrackInfos));
                }
            }

            return sortedInfos;
        }



        private static IEnumerable<GroupInfo> GetStartNodes(IList<GroupInfo> mapSetTrackInfos)
        {
            SortedSet<GroupInfo> startNodes = new SortedSet<GroupInfo>(new GroupInfoComparer());

            // Each entry scans the whole list to look for its parent, so the cost grows with the
            // square of the list size.
            foreach (GroupInfo mapSetTrackInfo in mapSetTrackInfos)
            {
                // An entry is a start node if it has no parent or its parent is not in the list.
                if (mapSetTrackInfo.ParentNodeId == null ||
                    mapSetTrackInfos.Count(i => Equals(i.NodeId, mapSetTrackInfo.ParentNodeId)) == 0)
                {
                    startNodes.Add(mapSetTrackInfo);
                }
            }

            return startNodes;
        }

        private static IEnumerable<GroupInfo> GetChildNodes(NumId parentNodeId, IList<GroupInfo> mapSetTrackInfos)
        {
            SortedSet<GroupInfo> childNodes = new SortedSet<GroupInfo>(new GroupInfoComparer());

            foreach (GroupInfo mapSetTrackInfo in mapSetTrackInfos)
            {
                // Only entries whose parent is exactly this node are collected; deeper descendants
                // are not gathered here.
                if (mapSetTrackInfo.ParentNodeId != null && parentNodeId == mapSetTrackInfo.ParentNodeId.Value)
                {
                    childNodes.Add(mapSetTrackInfo);
                }
            }

            return childNodes;
        }

        private class GroupInfoComparer : IComparer<GroupInfo>
        {
            /// <summary>
            /// Null sorts before any entry, and equal OrderNo falls back to Name: OrderNo 1 "b"
            /// follows OrderNo 1 "a", and ordinal comparison places "B" before "a".
            /// </summary>
            public int Compare(GroupInfo x, GroupInfo y)
            {
                if (x == null)
                {
                    return (y != null) ? -1 : 0;
                }

                if (y == null)
                {
                    return 1;
                }

                var orderCompare = x.OrderNo.CompareTo(y.OrderNo);
                if (orderCompare == 0)
                {
                    return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
                }

                return orderCompare;
            }
        }
    }
}
