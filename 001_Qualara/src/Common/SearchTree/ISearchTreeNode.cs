/*
 * Tree node that reports whether it is a leaf, tracks its visited state with events, and appends
 * itself at a given level to a StringBuilder.
 */
using System.Text;

namespace Qualara.Common.SearchTree
{
    public interface ISearchTreeNode
    {
        event VisitedHandler Visited;
        event VisitedHandler Unvisited;
        bool IsLeaf { get; }
        bool IsVisited { get; }

        void Visit();
        void Unvisit();

        void ToString(ref StringBuilder stringBuilder, int level);
    }
}
