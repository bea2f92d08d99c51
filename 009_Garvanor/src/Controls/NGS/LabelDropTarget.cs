/*
 * Holds one IDroppableItem and shows either its text or a prompt. UpdateText works out Text and
 * ForeColor from the item, the prompt and the two colours, and every setter of those values calls
 * it again. Drag enter and drop both go through GetDroppedItem: enter decides whether the drop is
 * offered, and drop assigns Item, which raises ItemChanged with the old and new items. With
 * Animate on, OnPaint adds small triangles in two corners.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorveRel.CommonModels;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// A label that takes one item dragged onto it. It shows the item's text in ItemColor, or
    /// PromptText in PromptColor while empty; with Animate on, it folds its corners to show that
    /// it accepts the item being dragged.
    /// </summary>
    public class LabelDropTarget : Label
    {
        /// <summary>
        /// EAR_SIZE is the leg length, in pixels, of each corner triangle.
        /// </summary>
        private const int EAR_SIZE = 6;

        private IDroppableItem item;
        private string promptText = string.Empty;
        private Color itemColor = SystemColors.ControlText;
        private Color promptColor = SystemColors.GrayText;
        private bool animate;

        [Description("Fires when the item changes, by a drop or by code.")]
        public event EventHandler<DroppableItemEventArgs> ItemChanged;

        /// <summary>The type of item the label accepts; null accepts any droppable item.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Type ItemDataType { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDroppableItem Item
        {
            get => item;
            set
            {
                // Assigning an equal item changes nothing and raises no event; assigning null
                // shows the prompt again and does raise ItemChanged.
                if (Equals(item, value)) return;
                var oldItem = item;
                item = value;
                UpdateText();
                ItemChanged?.Invoke(this, new DroppableItemEventArgs(oldItem, value));
            }
        }

        public string PromptText
        {
            get => promptText;
            // A null prompt is stored as an empty string.
            set { promptText = value ?? string.Empty; UpdateText(); }
        }

        public Color ItemColor
        {
            get => itemColor;
            set { itemColor = value; UpdateText(); }
        }

        public Color PromptColor
        {
            get => promptColor;
            set { promptColor = value; UpdateText(); }
        }

        [DefaultValue(false)]
        public bool Animate
        {
            get => animate;
            // The label repaints only when the flag actually changes.
            set { if (animate != value) { animate = value; Invalidate(); } }
        }

        public LabelDropTarget()
        {
            // AutoSize is turned off so the label keeps its size when the text switches between
            // the prompt and the item.
            AutoSize = false;
            TextAlign = ContentAlignment.MiddleLeft;
            UpdateText();
        }

        private void UpdateText()
        {
            Text = item != null ? item.Text : promptText;
            ForeColor = item != null ? itemColor : promptColor;
        }

        private IDroppableItem GetDroppedItem(IDataObject data)
        {
            if (data == null) return null;
            // The exact ItemDataType format is tried first; if it is missing, every format is
            // scanned and the first one holding an IDroppableItem is used.
            object dropped = ItemDataType != null ? data.GetData(ItemDataType) : null;
            if (dropped == null)
            {
                foreach (var format in data.GetFormats())
                {
                    if (data.GetData(format) is IDroppableItem droppable)
                    {
                        dropped = droppable;
                        break;
                    }
                }
            }
            // The type check runs on the final candidate, so an item found by scanning is still
            // rejected when it is not an ItemDataType; in that case the drop is refused.
            return dropped is IDroppableItem result && (ItemDataType == null || ItemDataType.IsInstanceOfType(result)) ? result : null;
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            // Copy is offered only for data that yields an acceptable item; otherwise the effect
            // is None.
            drgevent.Effect = GetDroppedItem(drgevent.Data) != null ? DragDropEffects.Copy : DragDropEffects.None;
            base.OnDragEnter(drgevent);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            var dropped = GetDroppedItem(drgevent.Data);
            if (dropped != null)
            {
                // A drop that yields no acceptable item leaves the current Item and its text
                // unchanged.
                Item = dropped;
            }
            base.OnDragDrop(drgevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!animate) return;
            // The triangles use the same colour as the text currently shown.
            using (var brush = new SolidBrush(item != null ? itemColor : promptColor))
            {
                int w = ClientSize.Width, h = ClientSize.Height;
                // The top-left and bottom-right corners get the triangles, each drawn from the
                // client corner inward.
                e.Graphics.FillPolygon(brush, new[] { new Point(0, 0), new Point(EAR_SIZE, 0), new Point(0, EAR_SIZE) });
                e.Graphics.FillPolygon(brush, new[] { new Point(w, h), new Point(w - EAR_SIZE, h), new Point(w, h - EAR_SIZE) });
            }
        }
    }
}
