/*
 * Event data naming the item whose highlight changed and whether it is now highlighted.
 */
using System;
using NorveRel.Highlight;

namespace Garvanor.Tracks {
    public class HighlightEventArgs : EventArgs {
        public readonly IItemHighlight Item;
        public readonly bool IsHighlighted;

        public HighlightEventArgs(IItemHighlight item, bool isHighlighted) {
            Item = item;
            IsHighlighted = isHighlighted;
        }
    }
}
