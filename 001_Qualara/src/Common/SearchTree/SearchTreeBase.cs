/*
 * An abstract base for search trees that supplies the NodeVisited and NodeUnvisited events. It
 * reports itself as unsynchronized, with the tree as SyncRoot, and subclasses provide Count,
 * Height, Clear and Unvisit.
 */
namespace Qualara.Common.SearchTree
{
	public abstract class SearchTreeBase : ISearchTree
	{
		public abstract int Count { get; }
		public abstract int Height { get; }

		public abstract void Clear();
		public abstract void Unvisit();

		public event VisitedHandler NodeVisited;
		public event VisitedHandler NodeUnvisited;

		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }

		/// <summary>
		/// Raises the event with the tree as sender. Nothing happens when there are no subscribers.
		/// </summary>
		protected virtual void OnNodeVisited(SearchTreeNodeEventArgs e)
		{
			if (NodeVisited != null)
			{
				NodeVisited(this, e);
			}
		}

		protected virtual void OnNodeUnvisited(SearchTreeNodeEventArgs e)
		{
			if (NodeUnvisited != null)
			{
				NodeUnvisited(this, e);
			}
		}
	}
}
