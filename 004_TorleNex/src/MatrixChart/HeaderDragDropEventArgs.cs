/*
 * An event payload records a header move as old and new column and row indices, using NONE where
 * an axis is not involved.
 */
using System;

namespace TorleNex.MatrixChart
{
    public class HeaderDragDropEventArgs : EventArgs
    {
        /// <summary>
        /// Marker for an index with no position, such as the row of a column-only move.
        /// </summary>
        public const int NONE = -1;

        public readonly int OldColumnIndex;
        public readonly int NewColumnIndex;
        public readonly int OldRowIndex;
        public readonly int NewRowIndex;

        public HeaderDragDropEventArgs(int oldColumnIndex, int newColumnIndex, int oldRowIndex, int newRowIndex)
        {
            OldColumnIndex = oldColumnIndex;
            NewColumnIndex = newColumnIndex;
            OldRowIndex = oldRowIndex;
            NewRowIndex = newRowIndex;
        }

        /// <returns>
        ///     A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </returns>
        public override string ToString()
        {
            // For example, a column moved from 2 to 5 with no rows gives "(2, -1) => (5, -1)".
            return $"({OldColumnIndex}, {OldRowIndex}) => ({NewColumnIndex}, {NewRowIndex})";
        }
    }
}
