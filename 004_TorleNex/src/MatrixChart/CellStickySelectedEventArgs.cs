using System;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// Arguments for a change of the sticky-selected cell.
    /// </summary>
    public class CellStickySelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Cell that held the sticky selection before the change; both fields are fixed once the
        /// event is raised.
        /// </summary>
        public readonly EmbeddedCell OldStickySelectedCell;
        public readonly EmbeddedCell StickySelectedCell;

        public CellStickySelectedEventArgs(EmbeddedCell oldStickySelectedCell, EmbeddedCell stickySelectedCell)
        {
            this.OldStickySelectedCell = oldStickySelectedCell;
            this.StickySelectedCell = stickySelectedCell;
        }
    } // class CellStickySelectedEventArgs
} // namespace TorleNex.MatrixChart
