/*
 * Event arguments carrying the search tree node that an event concerns.
 */
using System;

namespace Qualara.Common.SearchTree
{
    public partial class SearchTreeNodeEventArgs
    {
        public ISearchTreeNode Node { get; set; }

        public SearchTreeNodeEventArgs()
        { }
    }
}
