using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Qualara.GUI.Facet
{
    public class FacetItemChangedEventArgs : EventArgs
    {
        public readonly FacetListItem Item;

        public FacetItemChangedEventArgs(FacetListItem item)
        {
            Item = item;
        }
    }

    /// <summary>
    /// The facet items on offer and the ones picked for display, in display order. Locked items are
    /// always displayed, after the picked ones, and cannot be moved.
    /// </summary>
    public class FacetFilterModel
    {
        private readonly List<FacetListItem> items;
        private readonly List<FacetListItem> lockedItems;
        private readonly List<FacetListItem> selectedItems = new List<FacetListItem>();

        /// <summary>
        /// Raised when items are picked, unpicked or reordered.
        /// </summary>
        public event EventHandler ItemsChanged;

        /// <summary>
        /// Raised when an item moves to another side; the sender is the box that holds the item's control.
        /// </summary>
        public event EventHandler<FacetItemChangedEventArgs> ItemDocked;

        public FacetFilterModel(IEnumerable<FacetListItem> items, IEnumerable<FacetListItem> lockedItems = null)
        {
            this.items = items?.ToList() ?? new List<FacetListItem>();
            this.lockedItems = lockedItems?.ToList() ?? new List<FacetListItem>();
        }

        /// <summary>
        /// The items that can be picked.
        /// </summary>
        public IList<FacetListItem> Items => items.AsReadOnly();

        public IList<FacetListItem> SelectedItems => selectedItems.AsReadOnly();

        public IList<FacetListItem> LockedItems => lockedItems.AsReadOnly();

        /// <summary>
        /// The number of items that can be picked.
        /// </summary>
        public int Count => items.Count;

        public bool IsLocked(FacetListItem item) => lockedItems.Contains(item);

        public bool IsPicked(FacetListItem item) => selectedItems.Contains(item);

        public FacetListItem Find(string name) => items.FirstOrDefault(it => it.Name == name);

        /// <summary>
        /// Picks the named items, in the given order and on the given sides, in place of the picked
        /// ones. Names of no item are skipped.
        /// </summary>
        public void SetPickedItems(IEnumerable<SavedFacetItem> picked)
        {
            selectedItems.Clear();
            foreach (var saved in picked ?? Enumerable.Empty<SavedFacetItem>())
            {
                var item = Find(saved.Name);
                if (item == null || selectedItems.Contains(item))
                    continue;
                item.DockStyle = saved.DockStyle;
                selectedItems.Add(item);
            }
            OnItemsChanged();
        }

        /// <summary>
        /// Adds the item at the end of the picked ones; false when it is not on offer or already picked.
        /// </summary>
        public bool Pick(FacetListItem item)
        {
            if (!items.Contains(item) || selectedItems.Contains(item))
                return false;
            selectedItems.Add(item);
            OnItemsChanged();
            return true;
        }

        public bool Unpick(FacetListItem item)
        {
            if (!selectedItems.Remove(item))
                return false;
            OnItemsChanged();
            return true;
        }

        /// <summary>
        /// Moves a picked item to the index among the picked ones, clamped to their range.
        /// </summary>
        public void Move(FacetListItem item, int newIndex)
        {
            int index = selectedItems.IndexOf(item);
            if (index < 0)
                return;
            selectedItems.RemoveAt(index);
            newIndex = Math.Max(0, Math.Min(newIndex, selectedItems.Count));
            selectedItems.Insert(newIndex, item);
            if (newIndex != index)
                OnItemsChanged();
        }

        public void Dock(FacetListItem item, DockStyle dockStyle)
        {
            if (item == null || item.DockStyle == dockStyle)
                return;
            item.DockStyle = dockStyle;
            ItemDocked?.Invoke((object) item.Control?.Parent ?? this, new FacetItemChangedEventArgs(item));
        }

        protected virtual void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
