/*
 * Event data naming the search tree node that a visit event concerns. The constructor stores it in
 * both TreeNode and Node.
 */
using System;

namespace Qualara.Common.SearchTree
{
	public partial class SearchTreeNodeEventArgs : EventArgs
	{
		public ISearchTreeNode TreeNode { get; private set; }

		public SearchTreeNodeEventArgs(ISearchTreeNode treeNode)
		{
			TreeNode = treeNode;
			Node = treeNode;
		}
	}
}
