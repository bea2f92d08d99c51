using System;
using System.Collections.Generic;

namespace TorleNex.Common
{
    /// <summary>
    /// Back and forward history of the objects navigated to, as a browser keeps it: navigating from
    /// the middle of the history drops the entries ahead of the current one.
    /// </summary>
    public class NavigationController
    {
        private readonly List<object> items = new List<object>();
        private int currentIndex = -1;

        /// <summary>
        /// Raised when entries are added to or dropped from the history.
        /// </summary>
        public event EventHandler BufferChanged;

        /// <summary>
        /// Makes the object the current entry. Navigating to the current object again changes nothing.
        /// </summary>
        public void Navigate(object item)
        {
            if (currentIndex >= 0 && Equals(items[currentIndex], item))
                return;
            if (currentIndex + 1 < items.Count)
                items.RemoveRange(currentIndex + 1, items.Count - currentIndex - 1);
            items.Add(item);
            currentIndex = items.Count - 1;
            BufferChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsEmptyList() => items.Count == 0;

        /// <summary>
        /// All entries, oldest first.
        /// </summary>
        public IList<object> GetAll() => items.AsReadOnly();

        /// <summary>
        /// Index of the current entry in GetAll, or -1 when the history is empty.
        /// </summary>
        public int GetCurrentIndex() => currentIndex;

        public object GetCurrentObject() => currentIndex >= 0 ? items[currentIndex] : null;

        public bool PeekBackward() => currentIndex > 0;

        public bool PeekForward() => currentIndex >= 0 && currentIndex < items.Count - 1;

        public bool GoBackward() => GoTo(currentIndex - 1);

        public bool GoForward() => GoTo(currentIndex + 1);

        /// <summary>
        /// Makes the entry at the index current; false when there is no such entry or it is already current.
        /// </summary>
        public bool GoTo(int index)
        {
            if (index < 0 || index >= items.Count || index == currentIndex)
                return false;
            currentIndex = index;
            return true;
        }
    }
}
