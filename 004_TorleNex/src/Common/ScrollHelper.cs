/*
 * Keeps a scroll bar's range in step with content wider than a parent control. The usable width is
 * the parent's width minus left and right padding. Whenever padding, virtual width or the parent's
 * size changes, RecalculateScrollWidth hides the bar and resets it to 0 if the content fits, or
 * shows it with Maximum set to the overflow. The bar's Scroll and ValueChanged events are
 * re-raised to this class's subscribers.
 */
using System;
using System.Windows.Forms;
using Qualara.GUI;
using Qualara.Common;

namespace TorleNex.Common
{
	public class ScrollHelper
	{
		private int leftPadding;
		private int rightPadding;
		private double virtualWidth;

		private readonly IAnyScrollBar scrollBar;
		private readonly Control parentControl;

		public event EventHandler<ScrollEventArgs> Scroll;
		public event EventHandler ScrollValueChanged;

		public double ScrollPosition
		{
			get { return scrollBar.Value; }
			set { scrollBar.Value = value; }
		}

		public int LeftPadding
		{
			get { return leftPadding; }
			set
			{
				if (leftPadding == value)
				{
					return;
				}

				leftPadding = value;
				RecalculateScrollWidth();
			}
		}

		public int RightPadding
		{
			get { return rightPadding; }
			set
			{
				if (rightPadding == value)
				{
					return;
				}

				rightPadding = value;
				RecalculateScrollWidth();
			}
		}

		/// <summary>
		/// Example: parent width 500 with paddings 20 and 30 gives 450.
		/// </summary>
		public int PhysicalWidth => parentControl.Width - leftPadding - rightPadding;

		public double VirtualWidth
		{
			get { return virtualWidth; }
			set
			{
				// Near-equal values count as unchanged, so they do not trigger a recalculation.
				if (QualaraUtil.DoublesEqual(virtualWidth, value))
				{
					return;
				}
				virtualWidth = value;
				OnVirtualWidthChanged();
			}
		}

		public ScrollHelper(IAnyScrollBar scrollBar, Control parentControl)
		{
			this.scrollBar = scrollBar;
			this.scrollBar.Scroll += ScrollBar_Scroll;
			this.scrollBar.ValueChanged += ScrollBar_ValueChanged;

			this.parentControl = parentControl;
			this.parentControl.SizeChanged += ParentControl_SizeChanged;

			scrollBar.Minimum = 0;
		}

		private void ScrollBar_ValueChanged(object sender, EventArgs e)
		{
			ScrollValueChanged?.Invoke(sender, e);
		}

		private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			Scroll?.Invoke(sender, e);
		}

		/// <summary>
		/// Recalculates once without needing a size, padding or width change.
		/// </summary>
		public void Init()
		{
			RecalculateScrollWidth();
		}

		private void ParentControl_SizeChanged(object sender, EventArgs e)
		{
			RecalculateScrollWidth();
		}

		private void OnVirtualWidthChanged()
		{
			RecalculateScrollWidth();
		}

		private void OnNumberScrollTicksChanged()
		{
			CalculateScrollChange();
		}

		private void RecalculateScrollWidth()
		{
			var physicalWidth = PhysicalWidth;
			// Content that fits, including equal width, needs no scrolling.
			if (virtualWidth <= physicalWidth)
			{
				scrollBar.Visible = false;
				scrollBar.Value = 0;
				return;
			}

			scrollBar.Visible = true;
			CalculateScrollChange();
		}

		private void CalculateScrollChange()
		{
			// The bar's range is the overflow: virtual width 1200 and physical width 450 give
			// Maximum 750, with Minimum fixed at 0.
			scrollBar.Maximum = virtualWidth - PhysicalWidth;
		}
	}
}
