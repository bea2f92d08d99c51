using System;
using System.Collections.Generic;
using NorveRel.Highlight;

namespace Garvanor.Tracks
{
    /// <summary>
    /// The generic methods require IEquatable&lt;T&gt;, so highlighted items are matched by
    /// equality, not by reference.
    /// </summary>
    public interface IItemHighlightManager
    {
        /// <summary>
        /// Checks whether item is highlighted.
        /// </summary>
        bool IsHighlighted<T>(T item) where T : IItemHighlight, IEquatable<T>;

        /// <summary>
        /// Returns a list of all highlighted items.
        /// </summary>
        IEnumerable<T> GetHighlightedItems<T>() where T : IItemHighlight, IEquatable<T>;

        /// <summary>
        /// Returns a list of all highlighted items of the specified type.
        /// </summary>
        IEnumerable<IItemHighlight> GetHighlightedItems(Type itemType);

        /// <summary>
        /// Sets the highlighted value of item.
        /// </summary>
        void SetHighlighted<T>(T item, bool highlighted) where T : IItemHighlight, IEquatable<T>;

        /// <summary>
        /// Applies several highlight changes in one call; each pair gives an item and its new
        /// state.
        /// </summary>
        void SetHighlighted(params KeyValuePair<IItemHighlight, bool>[] newHighlights);

        // ReSharper disable once UnusedMemberInSuper.Global This interface is meant to be shared
        event EventHandler<HighlightEventArgs> ItemHighlightChanged;
    }
}
