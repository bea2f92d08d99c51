using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.GUI.Facet;

namespace TorleNex.Facet
{
	/// <summary>A single panel inside of a <see cref="FacetControl"/>,
	/// representing items that are docked to the left, middle, or right</summary>
	[Description("A single panel inside of a FacetControl, representing items that are docked to the left, middle, or right")]
	public class FacetPanel: XtraUserControl
	{
		/// <summary>Gets/sets the dock style that will be applied to all items in this panel</summary>
		[Description(@"This control will contain items that are docked with this style.")]
		public DockStyle ItemDockStyle { get; set; }


		[Description("Fires when a control is dropped on top of the layout, this signals the parent to update the model.")]
		public event EventHandler<ItemDroppedEventArgs> ItemDropped;
		public FacetPanel()
		{
			InitializeComponent();
			_dragging = false;
			_targetItemIndex = -1;
		}

		/// <summary>
		/// the size that has to fit all the boxes in a natural unsqueezed way
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size InnerSize
		{
			get { return scrollPanel.Size; }
		}

		public void AddControl(Control box)
		{
			if (box == null) return;
			// The box height fills the scroll area less a small margin and a horizontal scroll
			// bar, but is never less than 1.
			int flowLayoutHeight = Math.Max(1, scrollPanel.Height
				- HEIGHT_MARGIN - SystemInformation.HorizontalScrollBarHeight);

			flowLayout.SuspendLayout();
			try
			{
				flowLayout.Controls.Add(box);
				box.Height = flowLayoutHeight;
			}
			finally
			{
				flowLayout.ResumeLayout();
			}
		}

		public int GetWidestItem()
		{
			// An empty strip reports 5 pixels, which keeps its table column narrow but still open.
			return flowLayout.Controls.Count == 0 ? MIN_PANEL_WIDTH : flowLayout.Controls.OfType<Control>().Max(c => c.Width);
		}

		public void ResizeControls(int narrowWidth, int mediumWidth, int wideWidth)
		{
			int flowLayoutHeight = Math.Max(1, scrollPanel.Height
				- HEIGHT_MARGIN 
				- SystemInformation.HorizontalScrollBarHeight);

			int totalWidth = 0;
			foreach (Control box in flowLayout.Controls)
			{
				var item = box.Tag as FacetListItem;
				if (item == null)
					continue;
				int width;
				switch (item.Weight)
				{
					case FacetListItem.WeightType.Medium : width = mediumWidth; break;
					case FacetListItem.WeightType.Wide : width = wideWidth; break;
					case FacetListItem.WeightType.Narrow : width = narrowWidth; break;
					default : width = narrowWidth; break;
				}				
				box.Width = width;
				box.Height = flowLayoutHeight;
				totalWidth += width + box.Margin.Left + box.Margin.Right;
			}

			// An empty strip keeps MIN_PANEL_WIDTH so it still has a surface to drop boxes on.
			flowLayout.Size = new Size(Math.Max(MIN_PANEL_WIDTH, totalWidth) + flowLayout.Margin.Left + flowLayout.Margin.Right, flowLayoutHeight);
		}

		public const int HEIGHT_MARGIN = 3;	// the margin of real available height for the best item height
		public const int PLACEHOLDER_OFFSET = 3;   // in pixels

		private bool _dragging;
		private int _targetItemIndex;
		private const int MIN_PANEL_WIDTH = 5;

		private void flowLayout_DragEnter(object sender, DragEventArgs e)
		{
            if (GetGroupBox(sender, e) != null)
			{
                // make sure a draggable control is dropped
                e.Effect = DragDropEffects.All;
                _dragging = true;
			}
        }

		private void flowLayout_DragOver(object sender, DragEventArgs e)
		{
            if (GetGroupBox(sender, e) != null)
			{
                // dropping a control, not some junk
                CalculateInsertAfter(sender, e);
				_dragging = true;
				flowLayout.Invalidate();
            }
        }

		private void flowLayout_DragDrop(object sender, DragEventArgs e)
		{
            _dragging = false;

			var box = GetGroupBox(sender, e);

            if (box == null)
                return;

			// where do we want to put it?
			CalculateInsertAfter(sender, e);
            // move the control to the dock panel if it isn't there yet
            if (box.Parent != null && box.Parent != flowLayout)
			{
				box.Parent.Controls.Remove(box);
				flowLayout.Controls.Add(box);
			}

			// set the target index
			int newIndex = flowLayout.Controls.GetChildIndex(box) > _targetItemIndex ? _targetItemIndex + 1 : _targetItemIndex;
			flowLayout.Controls.SetChildIndex(box, newIndex);
			flowLayout.Invalidate();
            OnItemDropped(new ItemDroppedEventArgs(box, box.Tag as FacetListItem, ItemDockStyle, newIndex));
        }

		private void flowLayout_DragLeave(object sender, EventArgs e)
		{
			_dragging = false;
			flowLayout.Invalidate();
		}

		private Control GetGroupBox(object sender, DragEventArgs e)
		{
            // Only a control already hosted in a flow layout and tagged with a FacetListItem
            // counts as a box. Other drag data is ignored.
            var box = e.Data.GetData(typeof(Control)) ?? e.Data.GetData(typeof(GroupControl));
            var panel = box as Control;
            if (panel == null)
                return null;
			if (!(panel.Parent is FlowLayoutPanel))
                return null;
			if (!(panel.Tag is FacetListItem))
                return null;
            return panel;
        }

		private void CalculateInsertAfter(object sender, DragEventArgs e)
		{
            var p = flowLayout.PointToClient(new Point(e.X, e.Y));

            if (GetGroupBox(sender, e) == null)
				return;
            
            // The search walks left 2 pixels at a time from the cursor until it hits a box or
            // passes the left edge, so gaps between boxes resolve to the box on their left.
            Control c;
			do
			{
				c = flowLayout.GetChildAtPoint(p);
				p.X -= 2;
			} while (c == null && p.X >= 0);

			// Running off the left edge means the drop goes at the front (-1: before box 0). A miss
			// elsewhere keeps the previous index.
			if (p.X < 0)
			{
				_targetItemIndex = -1;
				return;
            }
			if (c == null) return;
			_targetItemIndex = flowLayout.Controls.GetChildIndex(c, false);
        }

		private void flowLayout_Paint(object sender, PaintEventArgs e)
		{
			if (!_dragging) return;
			// where do we want to put it?
			int left;
			// The insertion marker is drawn one pixel wide, just right of the target box, or at
			// the left edge when there is no valid target.
			if (_targetItemIndex >= 0 && _targetItemIndex < flowLayout.Controls.Count)
				left = flowLayout.Controls[_targetItemIndex].Right;
			else
				left = 0;

			// add the placeholder offset
			left += PLACEHOLDER_OFFSET;
			e.Graphics.FillRectangle(Brushes.Black, left, 0, 1, flowLayout.Height);
		}

        #region events

        protected virtual void OnItemDropped(ItemDroppedEventArgs e)
		{
			var handler = ItemDropped;
			if (handler != null) handler(this, e);
		}
		#endregion

		/// <summary>Scrolls the panel,
		/// so that the specified <see cref="FacetListItem"/> is in view
		/// </summary>
		/// <returns>Returns <c>True</c> if the specified item was found and scrolled into view,
		/// <c>False</c> otherwise</returns>
		public bool ScrollIntoView(FacetListItem item)
		{
			if (item == null) return false;
			foreach (Control it in flowLayout.Controls)
			{
				var it2 = it.Tag as FacetListItem;
				// Items are matched by Name, not by reference.
				if (it2 != null && Equals(it2.Name, item.Name))
				{
					// scroll the target item in view
					var p = scrollPanel.AutoScrollPosition;
					// The horizontal scroll is clamped so the box is shown without scrolling past
					// the content width. The vertical position is kept; AutoScrollPosition reads
					// back negative, which is why it is negated.
					scrollPanel.AutoScrollPosition = new Point(
						Math.Max(0, Math.Min(flowLayout.Width - SystemInformation.VerticalScrollBarWidth - it.Width, it.Left)), 
						-p.Y);
					return true;
				}
			}
			return false;
		}

		/// <summary>Resets the scroll position</summary>
		public void ResetScroll()
		{
			scrollPanel.AutoScrollPosition = new Point(0, 0);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		private XtraScrollableControl scrollPanel;
		public FlowLayoutPanel flowLayout;

		private void InitializeComponent()
		{
			this.scrollPanel = new XtraScrollableControl();
			this.flowLayout = new FlowLayoutPanel();
			this.scrollPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// scrollPanel
			// 
			this.scrollPanel.Controls.Add(this.flowLayout);
			this.scrollPanel.Dock = DockStyle.Fill;
			this.scrollPanel.Location = new Point(0, 0);
			this.scrollPanel.Name = "scrollPanel";
			this.scrollPanel.Size = new Size(23, 249);
			this.scrollPanel.TabIndex = 8;
			// 
			// flowLayout
			// 
			this.flowLayout.AllowDrop = true;
			this.flowLayout.AutoSize = true;
			this.flowLayout.Location = new Point(0, 0);
			this.flowLayout.Name = "flowLayout";
			this.flowLayout.Size = new Size(598, 231);
			this.flowLayout.TabIndex = 8;
			this.flowLayout.WrapContents = false;
			this.flowLayout.DragDrop += new DragEventHandler(this.flowLayout_DragDrop);
			this.flowLayout.DragEnter += new DragEventHandler(this.flowLayout_DragEnter);
			this.flowLayout.DragOver += new DragEventHandler(this.flowLayout_DragOver);
			this.flowLayout.DragLeave += new EventHandler(this.flowLayout_DragLeave);
			this.flowLayout.Paint += new PaintEventHandler(this.flowLayout_Paint);
			// 
			// FacetPanel
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.scrollPanel);
			this.Name = "FacetControlBase";
			this.Size = new Size(23, 249);
			this.scrollPanel.ResumeLayout(false);
			this.scrollPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}

	/// <summary>Signals the parent that an item was dropped;
	/// the parent is responsible for updating its model accordingly</summary>
	public class ItemDroppedEventArgs: EventArgs
	{
		public ItemDroppedEventArgs(Control droppedControl, FacetListItem item, DockStyle newDockStyle, int newIndex)
		{
			DroppedControl = droppedControl;
			Item = item;
			NewIndex = newIndex;
			NewDockStyle = newDockStyle;
		}
		public readonly Control DroppedControl;
		public readonly FacetListItem Item;
		public readonly int NewIndex;
		public readonly DockStyle NewDockStyle;
	}
}
