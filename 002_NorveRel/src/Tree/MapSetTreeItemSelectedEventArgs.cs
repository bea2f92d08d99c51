/*
 * Carries a tree item's id and settable descriptive flags to handlers such as the models'
 * BuildContextMenu; only Id is fixed at construction.
 */
using System;
using Qualara.Db;

namespace NorveRel.Tree
{
    public class MapSetTreeItemSelectedEventArgs : EventArgs
    {
        public readonly NumId Id;

        public string DisplayText { get; set; }

        public NumId MapSetId { get; set; }

        public bool IsMapSet { get; set; }

        public string MapType { get; set; }

        public object UserData { get; set; }

        public bool IsExternalFile { get; set; }

        public bool IsNewMapSetNode { get; set; }

        public bool IsRecentlyUsedNode { get; set; }

        public MapSetTreeItemSelectedEventArgs(NumId id)
        {
            this.Id = id;
        }
    }
}
