/*
 * An abstract base for search tree nodes that tracks whether a node is visited. It raises Visited
 * or Unvisited with the node as both sender and event data. Subclasses define IsLeaf and a
 * ToString that appends to a shared StringBuilder at a given level.
 */
using System.Text;

namespace Qualara.Common.SearchTree
{
	public abstract class SearchTreeNodeBase : ISearchTreeNode
	{
		public event VisitedHandler Visited;
		public event VisitedHandler Unvisited;

		public abstract bool IsLeaf { get; }
		public bool IsVisited { get; private set; }

		protected virtual void OnVisited(SearchTreeNodeEventArgs e)
		{
			if (Visited != null)
			{
				Visited(this, e);
			}
		}

		protected virtual void OnUnvisited(SearchTreeNodeEventArgs e)
		{
			if (Unvisited != null)
			{
				Unvisited(this, e);
			}
		}

		public void Visit()
		{
			// The flag is set before the event is raised, so handlers already see the new state.
			IsVisited = true;
			OnVisited(new SearchTreeNodeEventArgs(this));
		}

		public void Unvisit()
		{
			IsVisited = false;
			OnUnvisited(new SearchTreeNodeEventArgs(this));
		}

		public abstract void ToString(ref StringBuilder stringBuilder, int level);
	}
}
