using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;

namespace NorveRel.Tree
{
	/// <summary>
	/// Common base for mapset tree models. Keeps track of the selected mapsets and the
	/// selected external item, and raises the related events. Derived classes supply the
	/// tree hierarchy and the item-specific behavior.
	/// </summary>
	public abstract class MapSetTreeModelImpl : IMapSetTreeModel
	{
		private ICollection<NumId> selectedMapSetIds;
		private string selectedExternalItem;

		#region Constructor

		protected MapSetTreeModelImpl()
		{
		}

		#endregion

		#region Methods

	
		/// <summary>
		/// Build the set of item-specific commands for the context menu of a tree item.
		/// Returns false if there are <em>no</em> specific commands.
		/// </summary>
		public abstract bool BuildContextMenu(ContextMenuStrip menu, Control tree, MapSetTreeItemSelectedEventArgs args);

		/// <summary>
		/// Clears cached data.
		/// </summary>
		public abstract void FlushCache();


		/// <summary>
		/// Ask the impl for its hierarchical tree
		/// </summary>
		/// <param name="filterOutEmptyNodes">Do not return nodes that have neither children nor an underlying mapset</param>
		/// <returns>Each item in the list is a root node</returns>
		public abstract IList<MapSetTreeNode> GetTreeHierarchy(Boolean filterOutEmptyNodes = true);

		#region IMapSetTreeModel Members

		/// <summary>
		/// Quality qualifier used to filter mapsets.
		/// </summary>
		public virtual string MapSetQualityQualifier
		{
			get;
			set;
		}

		public event EventHandler<MapSetEventArgs> MapSetSelected;

		public NumId SelectedMapSetId
		{
			get
			{
				// Null until either setter runs, so this falls back to NumId.INVALID_ID; with
				// several ids selected it returns whichever the set enumerates first, which need
				// not be the order they were given.
				return selectedMapSetIds?.FirstOrDefault() ?? NumId.INVALID_ID;
			}
			set
			{
				// Unlike the plural setter, this always raises MapSetSelected, even when the same
				// id is set again.
				selectedMapSetIds = new[] { value };
				OnMapSetSelected(new MapSetEventArgs(value));
			}
		}

		public IEnumerable<NumId> SelectedMapSetIds
		{
			// Can return null before any selection has been made; callers must handle that.
			get => selectedMapSetIds;
			set
			{
				// A null value is treated as an empty selection, and duplicates collapse, so {5,
				// 5} and {5} count as the same selection.
				var newSelectedMapSetIds = new HashSet<NumId>(value ?? Enumerable.Empty<NumId>());

				// Skips the event when the membership is unchanged, so reordering the same ids
				// does not notify listeners.
				if (QualaraUtil.ContainsSameElements(newSelectedMapSetIds, selectedMapSetIds))
				{
					return;
				}

				selectedMapSetIds = newSelectedMapSetIds;
				OnMapSetSelected(new MapSetEventArgs(newSelectedMapSetIds));
			}
		}

		public string SelectedExternalItem
		{
			get => selectedExternalItem;
			set
			{
				// Setting the same value again, including null twice, raises nothing.
				if (Equals(selectedExternalItem, value))
				{
					return;
				}

				selectedExternalItem = value;

				// Clearing the item to null or empty still updates the stored value but raises no
				// event, so listeners are never told of a deselection.
				if (!string.IsNullOrEmpty(value))
				{
					OnExternalItemSelected(new StringEventArgs(value));
				}
			}
		}

		public event EventHandler<StringEventArgs> ExternalItemSelected;

		public event EventHandler RecentlyUsedMapSetsChanged;

		public event EventHandler<StringEventArgs> ExternalDataChanged;

		public virtual bool AddExternalDataItem(string path)
		{
			return false;
		}


		public abstract void AddNewNode(NumId? parentId, string displayName);

		public virtual IEnumerable<string> GetExternalDataItems()
		{
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Get the recently-used MapSetIds.
		/// </summary>
		/// <returns>List of recently-used MapSetIds</returns>
		public abstract IEnumerable<NumId> GetRecentlyUsedMapSets();

		/// <summary>
		/// Every path counts as valid unless a derived model overrides this.
		/// </summary>
		public virtual bool IsExternalDataItemValid(string path)
		{
			return true;
		}

		public virtual bool RemoveExternalDataItem(string path)
		{
			return false;
		}

		#endregion

		protected virtual void OnMapSetSelected(MapSetEventArgs e)
		{
			MapSetSelected?.Invoke(this, e);
		}

		protected virtual void OnRecentlyUsedMapSetsChanged(EventArgs e)
		{
			RecentlyUsedMapSetsChanged?.Invoke(this, e);
		}

		protected virtual void OnExternalDataChanged(StringEventArgs e)
		{
			ExternalDataChanged?.Invoke(this, e);
		}

		protected virtual void OnExternalItemSelected(StringEventArgs e)
		{
			ExternalItemSelected?.Invoke(this, e);
		}

		#endregion
	}
}
