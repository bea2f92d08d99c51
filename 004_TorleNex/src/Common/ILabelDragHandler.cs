/*
 * Contract for dragging a label over a host control: attach to a host, start a drag from a mouse
 * position with a LabelInfo, end it, and observe drag and drop events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace TorleNex.Common
{
    public interface ILabelDragHandler
    {
        void Attach(Control host);

        void Detach();

        void BeginDrag(Point mousePosition, LabelInfo label);

        void EndDrag();

        event EventHandler<LabelDroppedEventArgs> LabelDropped;

        event EventHandler<LabelDragEventArgs> LabelDragged;
    }

    //-------------------------------------------------------------------------

    public struct LabelInfo
    {
        [NotNull] public string Text;

        [CanBeNull] public Control SourceControl;

        /// <summary>
        /// Nullable colors and CanBeNull members let a label leave its appearance and payload
        /// unset.
        /// </summary>
        [CanBeNull] public Color? ForeColor;

        [CanBeNull] public Color? BackColor;

        [CanBeNull] public Font Font;

        [CanBeNull] public object Data;

        public Size ClickOffset;
    }
}
