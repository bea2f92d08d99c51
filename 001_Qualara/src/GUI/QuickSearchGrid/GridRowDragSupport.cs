/*
 * Adds row drag-and-drop to a DataGridView by hooking its mouse and drag events. A press on a row
 * records that row and a small box around the press point, then raises RowDragStarted. Moving
 * outside that box with the left button held starts a copy drag. QueryContinueDrag clears the box
 * and raises RowDragEnded with whether a drop happened. Enabled silences every handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Qualara.GUI.QuickSearchGrid {

    public class GridRowDragSupport {
        private readonly DataGridView grid;
        private readonly Func<DataGridViewRow, Object> dataExtractor;

        /// <summary>
        /// Empty means no drag is pending; otherwise it is centred on the press point and sized by
        /// the system drag threshold.
        /// </summary>
        private Rectangle dragBox;
        /// <summary>
        /// Row index from the hit test; -1 when the press fell outside any row.
        /// </summary>
        private Int32 draggedRowIndex;

        public Boolean Enabled { get; set; }

        public event EventHandler<RowDraggedEventArgs> RowDragStarted;

        public event EventHandler<RowDragEndedEventArgs> RowDragEnded;

        public GridRowDragSupport(DataGridView grid, Func<DataGridViewRow, Object> dataExtractor) {
            this.grid = grid;
            this.dataExtractor = dataExtractor;
            this.Enabled = true;
            grid.MouseMove += grid_MouseMove;
            grid.MouseDown += grid_MouseDown;
            grid.MouseUp += grid_MouseUp;
            grid.DragOver += grid_DragOver;
            grid.QueryContinueDrag += grid_QueryContinueDrag;
        }

        private void grid_DragOver(object sender, DragEventArgs e) {
            if (!Enabled) {
                return;
            }
            e.Effect = DragDropEffects.Copy;
        }

        private void grid_MouseDown(object sender, MouseEventArgs e) {
            if (!Enabled) {
                return;
            }
            draggedRowIndex = grid.HitTest(e.X, e.Y).RowIndex;
            if (draggedRowIndex != -1) {
                Size dragSize = SystemInformation.DragSize;
                // With a 4x4 drag size and a press at (100,50), the box covers x 98 to 101 and y
                // 48 to 51, so moving to x=102 starts the drag.
                dragBox = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
                OnRowDragStarted(new RowDraggedEventArgs(grid.Rows[draggedRowIndex]));
            } else {
                dragBox = Rectangle.Empty;
            }
        }

        private void grid_MouseMove(object sender, MouseEventArgs e) {
            if (!Enabled) {
                return;
            }
            // An empty box blocks the drag, as it does after a press off a row or a finished drag.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left &&
              !dragBox.IsEmpty && !dragBox.Contains(e.X, e.Y)) {
                // Proceed with the drag and drop, passing in the list item.
                DataGridViewRow row = grid.Rows[draggedRowIndex];
                // Without an extractor, the DataGridViewRow itself becomes the drag data.
                object rowStuff = (dataExtractor == null) ? row : dataExtractor(row);
                grid.DoDragDrop(rowStuff, DragDropEffects.Copy);
            }
        }

        private void grid_MouseUp(object sender, MouseEventArgs e) {
            if (!Enabled) {
                return;
            }
            // The box is set only after a press on a row that no finished drag has cleared, so a
            // plain click-release is reported as an undropped drag end.
            if (!dragBox.IsEmpty) {
                OnRowDragEnded(false);
            }
        }

        private void grid_QueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
            if (!Enabled) {
                return;
            }
            if (e.Action == DragAction.Cancel) {
                dragBox = Rectangle.Empty;
                OnRowDragEnded(false);
            } else if (e.Action == DragAction.Drop) {
                dragBox = Rectangle.Empty;
                OnRowDragEnded(true);
            }
        }

        protected virtual void OnRowDragStarted(RowDraggedEventArgs e) {
            if (!Enabled) {
                return;
            }
            RowDragStarted?.Invoke(this, e);
        }

        protected virtual void OnRowDragEnded(Boolean dropped) {
            if (!Enabled) {
                return;
            }
            if (RowDragEnded != null) {
                DataGridViewRowCollection rows = grid.Rows;
                // Row is null when the stored index is -1 or no longer within the grid's rows.
                RowDragEndedEventArgs args = new RowDragEndedEventArgs(draggedRowIndex >= 0 && draggedRowIndex < rows.Count ? rows[draggedRowIndex] : null, dropped);
                RowDragEnded(this, args);
            }
        }
    }

    public class RowDraggedEventArgs : EventArgs {
        public readonly DataGridViewRow Row;

        public RowDraggedEventArgs(DataGridViewRow row) {
            this.Row = row;
        }
    }

    /// <summary>
    /// Dropped is true for a drop, and false for a cancel or a release without dragging.
    /// </summary>
    public class RowDragEndedEventArgs : RowDraggedEventArgs {
        public readonly Boolean Dropped;

        public RowDragEndedEventArgs(DataGridViewRow row, Boolean dropped) : base(row) {
            this.Dropped = dropped;
        }
    }
}
