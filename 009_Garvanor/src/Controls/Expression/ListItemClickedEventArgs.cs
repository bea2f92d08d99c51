using System;

namespace Garvanor.Controls.Expression
{
    /// <summary>
    /// The list item that was clicked.
    /// </summary>
    public class ListItemClickedEventArgs : EventArgs
    {
        public object Item { get; }

        public ListItemClickedEventArgs(object item)
        {
            Item = item;
        }
    }
}
