using System;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using System.Drawing;

namespace TorleNex.Common
{
    /// <summary>
    /// Describes dropped label event arguments.
    /// </summary>
    public class LabelDroppedEventArgs : EventArgs
    {
        /// <summary>
        /// The label that was dropped.
        /// </summary>
        public readonly LabelInfo Label;

        /// <summary>
        /// Where the label was dropped in host client coordinates.
        /// </summary>
        public readonly Point DropLocation;

        /// <summary>
        /// Creates a event args instance.
        /// </summary>
        /// <param name="label">The label</param>
        /// <param name="dropLocation">Where the label was dropped in host client coordinates.</param>
        public LabelDroppedEventArgs(LabelInfo label, Point dropLocation)
        {
            this.Label = label;
            this.DropLocation = dropLocation;
        }
    }

    /// <summary>
    /// Describes mouse location event arguments.
    /// </summary>
    public class LabelDragEventArgs : EventArgs
    {
        /// <summary>
        /// Where the mouse is located in host client coordinates.
        /// </summary>
        public readonly Point DragLocation;

        /// <summary>
        /// Creates a event args instance.
        /// </summary>
        /// <param name="dragLocation">Where the mouse is located in host client coordinates.</param>
        public LabelDragEventArgs(Point dragLocation)
        {
            this.DragLocation = dragLocation;
        }
    }

    /// <summary>
    /// Helps implement label drag and drop support.
    /// </summary>
    public class LabelDragHandler : ILabelDragHandler
    {
        /// <summary>
        /// Event fired when the mouse is dragged over the label's new location.
        /// </summary>
        public event EventHandler<LabelDragEventArgs> LabelDragged;

        /// <summary>
        /// Event fired when the label is dropped there.
        /// </summary>
        public event EventHandler<LabelDroppedEventArgs> LabelDropped;

        /// <summary>
        /// host is null while detached, and labelToDrag is non-null only for the length of one
        /// drag.
        /// </summary>
        private Control host;
        LabelControl labelToDrag;
        Size clickOffset;

        /// <summary>
        /// Attaches the helper to a host so a label can be dragged and dropped
        /// inside it.  This method must be called before any other methods.
        /// It is typically called from the form's constructor.
        /// </summary>
        /// <param name="host">The enclosing host control</param>
        public void Attach(Control host)
        {
            // Attaching twice throws, even to the same host, so Detach must come first.
            if (this.host != null)
                throw new InvalidOperationException("Already attached to another host. Detach from the old host first.");

            this.host = host;

            // Detach runs when the host is disposed, which drops this subscription.
            this.host.Disposed += Host_Disposed;
        }

        void Host_Disposed(object sender, EventArgs e)
        {
            Detach();
        }

        /// <summary>
        /// Begins the drag process at the specified mouse location.
        /// This starts a label editing operation.
        /// </summary>
        /// <param name="mousePosition">The location of the mouse in host client coordinates.</param>
        /// <param name="label">The label being dragged.</param>
        public void BeginDrag(Point mousePosition, LabelInfo label)
        {
            if (host == null)
                throw new InvalidOperationException("Before dragging a label you must attach to a host.");
            // Only one label can be dragged at a time.
            if (labelToDrag != null)
                throw new InvalidOperationException("There is already a label being dragged.");

            labelToDrag = CreateLabelControl(label, mousePosition);
            // clickOffset is where the label was grabbed. MouseMove subtracts it, so the label
            // keeps the same grab point under the pointer.
            clickOffset = label.ClickOffset;
            labelToDrag.MouseUp += new MouseEventHandler(LabelControl_MouseUp);
            labelToDrag.MouseMove += new MouseEventHandler(LabelControl_MouseMove);

            host.Controls.Add(labelToDrag);
            // The floating label is raised above the host's other children.
            labelToDrag.BringToFront();
        }

        /// <summary>
        /// Detaches from the host.  This method is typically called
        /// from the Dispose() or Disposed() methods of the host.
        /// </summary>
        public void Detach()
        {
            if (host == null)
                return;

            host.Disposed -= Host_Disposed;
            host = null;
        }

        /// <summary>
        /// If a label is being dragged, ends the drag operation.
        /// </summary>
        public void EndDrag()
        {
            if (labelToDrag == null)
                throw new InvalidOperationException("No label is currently being dragged.");

            // The tag and location are read before the control is disposed.
            LabelInfo label = (LabelInfo)labelToDrag.Tag;
            Point dropLocation = labelToDrag.Location;

            host.Controls.Remove(labelToDrag);
            // Mouse capture is released before the control is disposed.
            labelToDrag.Capture = false;
            labelToDrag.Dispose();
            labelToDrag = null;

            // The event fires after the field is cleared, so a handler may begin a new drag.
            OnLabelDropped(label, dropLocation);
        }

        private static LabelControl CreateLabelControl(LabelInfo labelInfo, Point position)
        {
            LabelControl newLabel = new LabelControl();

            newLabel.Text = labelInfo.Text;
            newLabel.Location = position;
            // Capture routes mouse moves and the button release to this label while the button is
            // held, even outside its bounds.
            newLabel.Capture = true;
            // EndDrag reads the LabelInfo back from Tag.
            newLabel.Tag = labelInfo;
            newLabel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            // Each style value overrides the control default only when set.
            if (labelInfo.ForeColor != null)
                newLabel.ForeColor = (Color)labelInfo.ForeColor;
            if (labelInfo.BackColor != null)
                newLabel.BackColor = (Color)labelInfo.BackColor;
            if (labelInfo.Font != null)
                newLabel.Font = labelInfo.Font;

            return newLabel;
        }

        /// <summary>
        /// Releasing the button anywhere ends the drag and raises LabelDropped.
        /// </summary>
        private void LabelControl_MouseUp(object sender, MouseEventArgs args)
        {
            EndDrag();
        }

        private void LabelControl_MouseMove(object sender, MouseEventArgs args)
        {
            // Mouse coordinates are relative to the label. Adding the label's host location
            // converts them to host coordinates. Example: label at (100,50), mouse at (12,8) and
            // offset (10,5) give (102,53).
            Point location = host.FindControlLocation(labelToDrag).Value;
            Point dragLocation = new Point(
                location.X + args.X - clickOffset.Width, 
                location.Y + args.Y - clickOffset.Height);

            labelToDrag.Location = dragLocation;
            OnMouseDragMove(dragLocation);
            // Host children overlapping the new bounds are repainted first, and then the label
            // itself.
            RefreshControls(labelToDrag.Bounds);
            labelToDrag.Refresh();
        }

        private void OnMouseDragMove(Point location)
        {
            LabelDragged?.Invoke(this, new LabelDragEventArgs(location));
        }

        private void RefreshControls(Rectangle dirtyRectangle)
        {
            foreach (Control control in host.Controls)
            {
                if (control.Bounds.IntersectsWith(dirtyRectangle))
                    control.Refresh();
            }
        }

        private void OnLabelDropped(LabelInfo label, Point location)
        {
            LabelDropped?.Invoke(this, new LabelDroppedEventArgs(label, location));
        }
    }
}
