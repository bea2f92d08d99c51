/*
 * Base tree contract giving count, height and clearing, with visit and unvisit events that carry
 * the node in SearchTreeNodeEventArgs.
 */
namespace Qualara.Common.SearchTree
{
    public delegate void VisitedHandler(object sender, SearchTreeNodeEventArgs e);

    public interface ISearchTree
    {
        event VisitedHandler NodeVisited;
        event VisitedHandler NodeUnvisited;

        int Count { get; }
        int Height { get; }

        void Clear();       // removes all keys from the tree
    }
}
