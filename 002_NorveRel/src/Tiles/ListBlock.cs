using System;
using System.Collections.Generic;
using Qualara.IO;

namespace NorveRel.Tiles {
    /// <summary> Represents a block of tiled list items </summary>
    public class ListBlock<TDataItem> where TDataItem : INucData {

        /// <summary> Backing items list. </summary>
        public readonly IList<TDataItem> Items;

        /// <summary> Creates a new instance of <see cref="ListBlock{T}"/>. </summary>
        public ListBlock() {
            Items = new List<TDataItem>();
        }

        /// <summary> Creates a new instance of <see cref="ListBlock{T}"/>. </summary>
        public ListBlock(IList<TDataItem> items) {
            Items = items;
        }

        /// <summary>
        /// Keeps Items sorted by Pos and scans backward from the end, so in-order input costs O(1)
        /// per insert and out-of-order input costs more. When a position already exists,
        /// itemComparer decides the return value but the new item is never stored.
        /// </summary>
        public bool InsertItem(int nucPos, TDataItem item, Func<TDataItem, TDataItem, bool> itemComparer) {
            int c = this.Items.Count;
            if (c == 0 || nucPos > Items[c - 1].Pos) {
                Items.Add(item);
                return true;
            }
            int insertIndex = c - 1;
            while (insertIndex >= 0 && nucPos < Items[insertIndex].Pos)
                insertIndex--;

            if (insertIndex < 0) {
                Items.Insert(0, item);
                return true;
            }

            var previousItem = this.Items[insertIndex];
            if (previousItem.Pos == item.Pos)
                return itemComparer(previousItem, item);
            Items.Insert(insertIndex + 1, item);
            return true;
        }
    }
}
