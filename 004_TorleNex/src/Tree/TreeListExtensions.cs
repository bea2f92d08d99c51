/*
 * Extends the DevExpress TreeList in two ways. A subclass swaps in a view info that gives
 * zero-size bounds to select and state images a row does not have, so no empty indent space is
 * reserved for them. Utils adds extension methods that set node check states by key, by a
 * predicate or handler over each node's data record, or bottom-up from the leaves so that each
 * parent shows whether its children agree.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Qualara.Common;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.ViewInfo;

namespace TorleNex.Tree
{
	/// <summary>
	/// Pairs an item with a WinForms check state.
	/// </summary>
	public struct ItemState<T>
	{
		public readonly T Item;
		public readonly System.Windows.Forms.CheckState CheckState;

		public ItemState(T item, System.Windows.Forms.CheckState checkState)
		{
			Item = item;
			CheckState = checkState;
		}
	}

	public class TreeListWithModifiedViewInfo : TreeList
	{
		[SuppressMessage("ReSharper", "VirtualMemberCallInConstructor", Justification = "outofscope")]
		public TreeListWithModifiedViewInfo()
		{
		}

		protected override TreeListViewInfo CreateViewInfo()
		{
			return new TreeListViewInfoNoEmptyIndent(this);
		}
	}

	public class TreeListViewInfoNoEmptyIndent : TreeListViewInfo
	{
		public TreeListViewInfoNoEmptyIndent(TreeList treeList) : base(treeList)
		{
		}

		/// <summary>
		/// After the base layout, a row with no select image (index -1) gets empty select image
		/// bounds.
		/// </summary>
		protected override void CalcSelectImageBounds(RowInfo rInfo, System.Drawing.Rectangle indentBounds)
		{
			base.CalcSelectImageBounds(rInfo, indentBounds);
			if (rInfo.SelectImageIndex == -1) rInfo.SelectImageBounds = System.Drawing.Rectangle.Empty;
		}

		/// <summary>
		/// State image bounds are emptied only when RC.SelectImageSize is non-empty and the row has
		/// no state image (index -1).
		/// </summary>
		protected override void CalcStateImageBounds(RowInfo rInfo, System.Drawing.Rectangle indentBounds)
		{
			base.CalcStateImageBounds(rInfo, indentBounds);
			if (RC.SelectImageSize != System.Drawing.Size.Empty && rInfo.StateImageIndex == -1) rInfo.StateImageBounds = System.Drawing.Rectangle.Empty;
		}
	}

	public static class Utils
	{
		/// <summary>
		/// Does nothing if no node has that key, and writes Checked only when it differs.
		/// </summary>
		public static void SetItemChecked(this TreeList treeList, object nodeKey, bool isChecked)
		{
			var node = treeList.FindNodeByKeyID(nodeKey);
			if (node != null && node.Checked != isChecked)
			{
				node.Checked = isChecked;
			}
		}

		/// <summary>
		/// Nodes whose data record lookup throws or returns null are skipped; the predicate is
		/// called only for nodes whose Checked value differs from isChecked.
		/// </summary>
		public static void SetNodesChecked(this TreeList treeList, Func<object, bool> predicate, bool isChecked)
		{
			treeList.NodesIterator.DoOperation(node =>
			{
				object item;
				try {
					item = treeList.GetDataRecordByNode(node);
				} catch {
					return;
				}
				if (item == null) return;
				if(node.Checked != isChecked && predicate(item)) node.Checked = isChecked;
			});
		}

		/// <summary>
		/// Uses the same skipping rules; the handler is called for every node that has a record,
		/// and CheckState is written only when it changes.
		/// </summary>
		public static void SetNodesChecked(this TreeList treeList, Func<object, System.Windows.Forms.CheckState> checkStateHandler)
		{
			treeList.NodesIterator.DoOperation(node =>
			{
				object item;
				try
				{
					item = treeList.GetDataRecordByNode(node);
				}
				catch
				{
					return;
				}
				if (item == null) return;
				var cs = checkStateHandler(item);
				if (node.CheckState != cs) node.CheckState = cs;
			});
		}

		/// <summary>
		/// The iterator visits all nodes, but recursion starts only at root nodes, so each subtree
		/// is set once, from its root down.
		/// </summary>
		public static void SetNodesCheckedFromChildren(this TreeList treeList, Func<TreeListNode, System.Windows.Forms.CheckState> checkStateHandler)
		{
			treeList.NodesIterator.DoOperation(node =>
			{
				if(node.ParentNode == null) SetCheckState(node, checkStateHandler);
			});
		}

		/// <summary>
		/// Enabling also turns on AllowFilter; disabling leaves AllowFilter as it is.
		/// </summary>
		public static void EnableFiltering(this TreeList treeList, bool enabled)
		{
			treeList.OptionsBehavior.EnableFiltering = enabled;
			if(enabled && !treeList.OptionsCustomization.AllowFilter) treeList.OptionsCustomization.AllowFilter = true;
		}

		/// <summary>
		/// Leaves take their state from the handler, and a parent takes the combined state of its
		/// children, so the handler is never called for parent nodes.
		/// </summary>
		private static void SetCheckState(TreeListNode node, Func<TreeListNode, System.Windows.Forms.CheckState> checkStateHandler)
		{
			node.CheckState = node.HasChildren ? SetCheckedStateOfChildren(node.Nodes, checkStateHandler) : checkStateHandler(node);
		}

		/// <summary>
		/// Called only for nodes that have children, so FirstNode exists. The result is the shared
		/// state if every child agrees, otherwise Indeterminate: children Checked, Checked and
		/// Unchecked give Indeterminate. Later children are still set after the result has become
		/// Indeterminate.
		/// </summary>
		private static System.Windows.Forms.CheckState SetCheckedStateOfChildren(TreeListNodes children, Func<TreeListNode, System.Windows.Forms.CheckState> checkStateHandler)
		{
			var child = children.FirstNode;
			SetCheckState(child, checkStateHandler);
			var csResult = child.CheckState;
			while (child.NextNode != null)
			{
				child = child.NextNode;
				SetCheckState(child, checkStateHandler);
				if (csResult != System.Windows.Forms.CheckState.Indeterminate && child.CheckState != csResult) csResult = System.Windows.Forms.CheckState.Indeterminate;
			}
			return csResult;
		}
	}
}
