/*
 * Pairs the item being replaced with its replacement for event handlers; both are fixed at
 * construction and either may be null.
 */
using NorveRel.CommonModels;
using System;

namespace Garvanor.Controls.NGS
{
    public class DroppableItemEventArgs : EventArgs
    {
        public readonly IDroppableItem OldItem;
        public readonly IDroppableItem NewItem;

        public DroppableItemEventArgs(IDroppableItem oldItem, IDroppableItem newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }
}
