/*
 * Lets the user drag DraggableLabel items within and between a "selected" panel and an
 * "unselected" panel inside a host control. Each label lives in one of two DraggableLabelList
 * instances and is mapped to its on-screen LabelControl. RearrangeLabelsInPanel copies each list's
 * order onto its panel's child order. Property values set before the host's handle exists are held
 * and applied on HandleCreated, available labels first, then selected. A mouse-down picks a label
 * up and hands it to the drag handler; drag events build a LandingCursor (panel, index, position)
 * that the paint handlers draw and the drop handler uses to reinsert the label, then LabelsChanged
 * is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Drawing;
using DevExpress.XtraEditors.Controls;

namespace TorleNex.Common
{
	public class DraggableLabelController : IDisposable
	{
		/// <summary>
		/// CURSOR_PADDING offsets the landing cursor from labels and panel edges, CURSOR_LENGTH is
		/// the drawn cursor line's height and CURSOR_WIDTH is the pen width.
		/// </summary>
		private const int CURSOR_PADDING = 5;
		private const int CURSOR_LENGTH = 15;
		private const int CURSOR_WIDTH = 3;
		private const int LABEL_PADDING = 1;
		private const int LABEL_MARGIN = 5;

		private readonly ILabelDragHandler labelDragHandler;
		private readonly Control hostControl;
		private readonly DraggableLabelList unselectedLabels;
		private readonly DraggableLabelList selectedLabels;
		/// <summary>
		/// Holds an entry for every label currently shown in either panel; drag, drop and rearrange
		/// code look controls up here, and Dictionary.Add throws if the same label is added twice.
		/// </summary>
		private readonly IDictionary<DraggableLabel, LabelControlInfo> labelControls;
		private readonly Panel selectedPanel;
		private readonly Panel unselectedPanel;
		/// <summary>
		/// Records which panel the dragged label came from, so a drag outside both panels aims the
		/// cursor back at the end of that panel.
		/// </summary>
		private bool wasLabelInHandSelected;
		/// <summary>
		/// Set by OnLabelsChanged whenever the selected list is empty; SelectedPanel_Paint then
		/// draws the hint text.
		/// </summary>
		private bool paintInstructionalLabel;
		/// <summary>
		/// Null when no drag target is known; replaced on every drag event and cleared at the start
		/// of a drop.
		/// </summary>
		private LandingCursor landingCursor;
		private readonly Pen landingCursorPen;
		/// <summary>
		/// False until the host's HandleCreated fires; until then the two setters only store copies
		/// in the OnLoad fields below.
		/// </summary>
		private bool loaded;
		private IList<DraggableLabel> availableLabelsOnLoad;
		private IList<DraggableLabel> selectedLabelsOnLoad;

		public event EventHandler<EventArgs> LabelsChanged;

		public IList<DraggableLabel> AvailableLabels
		{
			get
			{
				// With selected [A] and unselected [B, C] the getter returns [A, B, C], so
				// "available" here means every label in both panels.
				List<DraggableLabel> ret = new List<DraggableLabel>(selectedLabels.ToList());
				ret.AddRange(unselectedLabels.ToList());
				return ret;
			}
			set
			{
				if (!loaded)
				{
					availableLabelsOnLoad = value?.ToList();
				}
				else
				{
					var newList = value?.ToList();
					// A null value is applied as an empty list, which removes every label from
					// both panels.
					if (newList == null)
					{
						newList = new List<DraggableLabel>();
					}
					SetAllLabels(newList);
				}
			}
		}

		public IList<DraggableLabel> SelectedLabels
		{
			get
			{
				return selectedLabels.ToList();
			}
			set
			{
				if (!loaded)
				{
					selectedLabelsOnLoad = value?.ToList();
				}
				else
				{
					var newList = value == null ? null : new List<DraggableLabel>(value);
					// Null clears the selected panel; labels removed from it are dropped, not
					// moved back to the unselected panel.
					if (newList == null)
					{
						newList = new List<DraggableLabel>();
					}
					SetSelectedLabels(newList);
				}
			}
		}

		/// <summary>
		/// The panels are created now but only configured and added to selectedControl and
		/// unselectedControl once the host's handle exists; the drag handler is attached to the
		/// host at once.
		/// </summary>
		public DraggableLabelController(Control hostControl, Control selectedControl, Control unselectedControl)
		{
			this.hostControl = hostControl;
			this.hostControl.HandleCreated += (o, e) =>
			{
				ConfigurePanel(unselectedPanel);
				ConfigurePanel(selectedPanel);
				selectedControl.Controls.Add(selectedPanel);
				unselectedControl.Controls.Add(unselectedPanel);

				// Set before calling the setters so they apply the buffered lists instead of
				// storing them again.
				loaded = true;
				// Available labels go first because SetAllLabels puts new labels in the unselected
				// panel; for available [A, B, C] and selected [B], the second call then moves B
				// from unselected to selected.
				if (availableLabelsOnLoad != null)
				{
					AvailableLabels = availableLabelsOnLoad;
				}
				if (selectedLabelsOnLoad != null)
				{
					SelectedLabels = selectedLabelsOnLoad;
				}
			};

			landingCursorPen = new Pen(Color.Gold, CURSOR_WIDTH);

			unselectedLabels = new DraggableLabelList();
			selectedLabels = new DraggableLabelList();
			labelControls = new Dictionary<DraggableLabel, LabelControlInfo>();

			selectedPanel = new FlowLayoutPanel();
			selectedPanel.Paint += SelectedPanel_Paint;
			unselectedPanel = new FlowLayoutPanel();
			unselectedPanel.Paint += UnselectedPanel_Paint;

			labelDragHandler = new LabelDragHandler();
			labelDragHandler.Attach(hostControl);
			labelDragHandler.LabelDropped += LabelDragHandler_LabelDropped;
			labelDragHandler.LabelDragged += LabelDragHandler_LabelDragged;
		}

		private static void ConfigurePanel(Panel panel)
		{
			panel.Dock = DockStyle.Fill;
			panel.AutoSize = true;
			panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			panel.AutoScroll = true;
			panel.Visible = true;
		}

		/// <summary>
		/// Makes the union of both panels equal to labels: labels not in it are removed from either
		/// panel, kept labels stay in their own panel but follow the collection's order, and
		/// unknown labels are appended to the unselected panel.
		/// </summary>
		private void SetAllLabels(ICollection<DraggableLabel> labels)
		{
			var labelsToRemove = new List<DraggableLabel>();
			foreach (var label in unselectedLabels)
			{
				if (!labels.Contains(label))
				{
					labelsToRemove.Add(label);
				}
			}

			foreach (var label in labelsToRemove)
			{
				RemoveUnselectedLabel(label);
			}

			var selectedLabelsToRemove = new List<DraggableLabel>();
			foreach (var label in selectedLabels)
			{
				if (!labels.Contains(label))
				{
					selectedLabelsToRemove.Add(label);
				}
			}

			foreach (var label in selectedLabelsToRemove)
			{
				RemoveSelectedLabel(label);
			}

			// Each panel is packed from index 0 separately; for labels [X, Y, Z] with Y selected,
			// X goes to unselected 0, Y to selected 0 and Z to unselected 1.
			int indexInUnselected = 0;
			int indexInSelected = 0;
			foreach (var label in labels)
			{
				var labelInPanel = unselectedLabels.FirstOrDefault(pl => Equals(pl, label));
				if (labelInPanel != null)
				{
					unselectedLabels.MoveLabel(labelInPanel, indexInUnselected++);
				}
				else
				{
					var labelInOtherPanel = selectedLabels.FirstOrDefault(ll => Equals(ll, label));
					if (labelInOtherPanel != null)
					{
						selectedLabels.MoveLabel(labelInOtherPanel, indexInSelected++);
					}
					else
					{
						// The new label is appended at the end; later MoveLabel calls push it into
						// place, e.g. unselected [A] with labels [N, A] gives [A, N], then moving
						// A to index 1 yields [N, A].
						AddNewUnselectedLabel(label);
						indexInUnselected++;
					}
				}
			}

			// MoveLabel only reorders the lists, so each panel's child order has to be copied from
			// its list for the FlowLayoutPanel to show the new order.
			RearrangeLabelsInPanel(selectedPanel, selectedLabels);
			RearrangeLabelsInPanel(unselectedPanel, unselectedLabels);

			OnLabelsChanged();
		}

		/// <summary>
		/// A negative index appends; otherwise the label is inserted at index in both the list and
		/// the panel's children.
		/// </summary>
		private void AddNewUnselectedLabel(DraggableLabel label, int index = -1)
		{
			LabelControl labelControl;
			if (index < 0)
			{
				unselectedLabels.Add(label);
				labelControl = CreateLabel(label, unselectedLabels.Count - 1);
				unselectedPanel.Controls.Add(labelControl);
			}
			else
			{
				unselectedLabels.Insert(index, label);
				labelControl = CreateLabel(label, index);
				unselectedPanel.Controls.Add(labelControl);
				unselectedPanel.Controls.SetChildIndex(labelControl, index);
			}

			// BringToFront changes the control's child index, which is why callers follow with
			// RearrangeLabelsInPanel.
			labelControl.BringToFront();
			labelControls.Add(label, new LabelControlInfo(labelControl, false));
		}

		private void AddNewSelectedLabel(DraggableLabel label, int index = -1)
		{
			LabelControl labelControl;
			if (index < 0)
			{
				selectedLabels.Add(label);
				labelControl = CreateLabel(label, selectedLabels.Count - 1);
				selectedPanel.Controls.Add(labelControl);
			}
			else
			{
				selectedLabels.Insert(index, label);
				labelControl = CreateLabel(label, index);
				selectedPanel.Controls.Add(labelControl);
				selectedPanel.Controls.SetChildIndex(labelControl, index);
			}

			labelControl.BringToFront();
			labelControls.Add(label, new LabelControlInfo(labelControl, true));
		}

		/// <summary>
		/// Does nothing if the label is not in the unselected list; otherwise drops its mapping and
		/// removes and disposes its control.
		/// </summary>
		private void RemoveUnselectedLabel(DraggableLabel label)
		{
			if (!unselectedLabels.Remove(label))
			{
				return;
			}

			if (!labelControls.TryGetValue(label, out var info))
			{
				return;
			}

			labelControls.Remove(label);
			unselectedPanel.Controls.Remove(info.LabelControl);
			info.LabelControl.Dispose();
		}

		private void RemoveSelectedLabel(DraggableLabel label)
		{
			if (!selectedLabels.Remove(label))
			{
				return;
			}

			if (!labelControls.TryGetValue(label, out var info))
			{
				return;
			}

			labelControls.Remove(label);
			selectedPanel.Controls.Remove(info.LabelControl);
			info.LabelControl.Dispose();
		}

		/// <summary>
		/// Makes the selected panel hold exactly labels, in their order: matching labels leave the
		/// unselected panel, selected labels not in the collection are removed entirely, and others
		/// get new controls in the selected panel.
		/// </summary>
		private void SetSelectedLabels(ICollection<DraggableLabel> labels)
		{
			var labelsToRemove = new List<DraggableLabel>();
			foreach (var label in unselectedLabels)
			{
				if (labels.Contains(label))
				{
					labelsToRemove.Add(label);
				}
			}

			foreach (var label in labelsToRemove)
			{
				RemoveUnselectedLabel(label);
			}

			var selectedLabelsToRemove = new List<DraggableLabel>();
			foreach (var label in selectedLabels)
			{
				if (!labels.Contains(label))
				{
					selectedLabelsToRemove.Add(label);
				}
			}

			foreach (var label in selectedLabelsToRemove)
			{
				RemoveSelectedLabel(label);
			}

			// Example: selected [A, B], unselected [C], labels [C, A]; C leaves unselected, B is
			// removed, C is appended giving [A, C], then A moves to index 1 giving [C, A].
			int indexInSelected = 0;
			foreach (var label in labels)
			{
				var labelInOtherPanel = selectedLabels.FirstOrDefault(ll => Equals(ll, label));
				if (labelInOtherPanel != null)
				{
					selectedLabels.MoveLabel(labelInOtherPanel, indexInSelected++);
				}
				else
				{
					AddNewSelectedLabel(label);
					indexInSelected++;
				}
			}

			RearrangeLabelsInPanel(selectedPanel, selectedLabels);
			RearrangeLabelsInPanel(unselectedPanel, unselectedLabels);

			OnLabelsChanged();
		}

		/// <summary>
		/// Tag keeps the DraggableLabel so the mouse-down handler can find which label was pressed;
		/// order becomes the TabIndex.
		/// </summary>
		private LabelControl CreateLabel(DraggableLabel draggableLabel, int order)
		{
			var labelControl = new LabelControl();
			labelControl.Text = draggableLabel.Label;

			labelControl.Tag = draggableLabel;
			labelControl.BorderStyle = BorderStyles.HotFlat;
			labelControl.Padding = new Padding(LABEL_PADDING);
			labelControl.Margin = new Padding(LABEL_MARGIN);
			labelControl.TabIndex = order;
			labelControl.Visible = true;
			labelControl.MouseDown += LabelControl_MouseDown;

			return labelControl;
		}

		/// <summary>
		/// Picks a label up: removes it from its list and panel, notes the source panel, and starts
		/// the drag at the label's position in host coordinates.
		/// </summary>
		private void LabelControl_MouseDown(object sender, MouseEventArgs e)
		{
			var labelControl = sender as LabelControl;
			var controlLocation = labelControl.Location;
			var label = labelControl.Tag as DraggableLabel;

			Point locationOfLabelPanel;
			Control sourcePanel;
			if (unselectedLabels.Contains(label))
			{
				wasLabelInHandSelected = false;
				RemoveUnselectedLabel(label);
				locationOfLabelPanel = ControlExtensions.FindControlLocation(hostControl, unselectedPanel).Value;
				sourcePanel = unselectedPanel;
			}
			else
			{
				wasLabelInHandSelected = true;
				RemoveSelectedLabel(label);
				locationOfLabelPanel = ControlExtensions.FindControlLocation(hostControl, selectedPanel).Value;
				sourcePanel = selectedPanel;
			}

			//remove label from screen.
			labelControl.Dispose();

			// The control's Location is relative to its panel, so the panel's offset in the host
			// is added; a label at (10, 4) in a panel at (20, 100) starts at (30, 104).
			var dragStartLocation = new Point(controlLocation.X + locationOfLabelPanel.X, controlLocation.Y + locationOfLabelPanel.Y);
			labelDragHandler.BeginDrag(dragStartLocation,
				new LabelInfo {Text = label.Label, SourceControl = sourcePanel, Data = label, ClickOffset = new Size(e.Location)});
			OnLabelsChanged();
		}

		/// <summary>
		/// Picks the target panel from the drag point, testing the selected panel first; an empty
		/// panel puts the cursor at (5, 5), otherwise DetermineLandingCursorPosition gives position
		/// and index.
		/// </summary>
		private void LabelDragHandler_LabelDragged(object sender, LabelDragEventArgs e)
		{
			Point landingCursorPosition;
			bool isSelectedPanel;
			int potentialIndex = -1;

			if (IsSelected(e.DragLocation))
			{
				if (selectedLabels.Count == 0)
				{
					landingCursorPosition = new Point(CURSOR_PADDING, CURSOR_PADDING);
				}
				else
				{
					var locationOfLabelPanel = ControlExtensions.FindControlLocation(hostControl, selectedPanel).Value;
					landingCursorPosition = DetermineLandingCursorPosition(e.DragLocation, locationOfLabelPanel, selectedLabels, out potentialIndex);
				}
				isSelectedPanel = true;
			}
			else if (IsUnselected(e.DragLocation))
			{
				if (unselectedLabels.Count == 0)
				{
					landingCursorPosition = new Point(CURSOR_PADDING, CURSOR_PADDING);
				}
				else
				{
					var locationOfLabelPanel = ControlExtensions.FindControlLocation(hostControl, unselectedPanel).Value;
					landingCursorPosition = DetermineLandingCursorPosition(e.DragLocation, locationOfLabelPanel, unselectedLabels, out potentialIndex);
				}
				isSelectedPanel = false;
			}
			else
			{
				// Outside both panels the label aims back at its source panel, after its last
				// label.
				if (wasLabelInHandSelected)
				{
					isSelectedPanel = true;
					if (selectedLabels.Count == 0)
					{
						landingCursorPosition = new Point(CURSOR_PADDING, CURSOR_PADDING);
					}
					else
					{
						LabelControlInfo lastLabelInfo = labelControls[selectedLabels[selectedLabels.Count - 1]];
						landingCursorPosition = new Point(lastLabelInfo.LabelControl.Right + CURSOR_PADDING, lastLabelInfo.LabelControl.Top + CURSOR_PADDING);
					}
				}
				else
				{
					if (unselectedLabels.Count == 0)
					{
						landingCursorPosition = new Point(CURSOR_PADDING, CURSOR_PADDING);
					}
					else
					{
						LabelControlInfo lastLabelInfo = labelControls[unselectedLabels[unselectedLabels.Count - 1]];
						landingCursorPosition = new Point(lastLabelInfo.LabelControl.Right + CURSOR_PADDING, lastLabelInfo.LabelControl.Top + CURSOR_PADDING);
					}
					isSelectedPanel = false;
				}
			}

			// potentialIndex stays -1 for an empty panel or a drag outside both panels, and the
			// AddNew methods treat a negative index as append.
			landingCursor = new LandingCursor(isSelectedPanel, potentialIndex, landingCursorPosition);
		}

		/// <summary>
		/// Uses the cursor from the last drag event, so at least one LabelDragged must have fired
		/// before a drop.
		/// </summary>
		private void LabelDragHandler_LabelDropped(object sender, LabelDroppedEventArgs e)
		{
			bool isSelected = landingCursor.IsSelectedPanel;
			int index = landingCursor.Index;
			// Cleared before the refresh below so neither paint handler draws the cursor again.
			landingCursor = null;

			var label = e.Label.Data as DraggableLabel;
			if (isSelected)
			{
				AddNewSelectedLabel(label, index);
				RearrangeLabelsInPanel(selectedPanel, selectedLabels);
			}
			else
			{
				AddNewUnselectedLabel(label, index);
				RearrangeLabelsInPanel(unselectedPanel, unselectedLabels);
			}

			OnLabelsChanged();
			selectedPanel.Refresh();
			unselectedPanel.Refresh();
		}

		/// <summary>
		/// Tests the point against the selected panel's bounds in host coordinates; IsUnselected
		/// does the same for the other panel.
		/// </summary>
		private bool IsSelected(Point point)
		{
			var selectedPanelLocation = ControlExtensions.FindControlLocation(hostControl, selectedPanel).Value;
			var selectedPanelRectangle = new Rectangle(selectedPanelLocation.X, selectedPanelLocation.Y, selectedPanel.Width, selectedPanel.Height);
			return selectedPanelRectangle.Contains(point);
		}

		private bool IsUnselected(Point point)
		{
			var unselectedPanelLocation = ControlExtensions.FindControlLocation(hostControl, unselectedPanel).Value;
			var unselectedPanelRectangle = new Rectangle(unselectedPanelLocation.X, unselectedPanelLocation.Y, unselectedPanel.Width, unselectedPanel.Height);
			return unselectedPanelRectangle.Contains(point);
		}

		/// <summary>
		/// Walks the labels in order and stops at the first one whose horizontal midpoint is at or
		/// right of the point and whose bottom is at or below it, returning a cursor just left of
		/// that label; otherwise index ends at Count with the cursor after the last label.
		/// </summary>
		private Point DetermineLandingCursorPosition(Point point, Point locationOfLabelPanel, IList<DraggableLabel> labels, out int index)
		{
			var landingPosition = new Point(locationOfLabelPanel.X + CURSOR_PADDING, locationOfLabelPanel.Y + CURSOR_PADDING);
			index = 0;
			foreach (var label in labels)
			{
				var labelInfo = labelControls[label];
				// The point is in host coordinates but the label's bounds are panel-relative, so
				// the panel's X is added.
				var halfWidthOfCurrentLabel = locationOfLabelPanel.X + labelInfo.LabelControl.Left + labelInfo.LabelControl.Width/2;
				// Example: panel at (0, 0), A at Left 5 Width 40 (midpoint 25), B at Left 55 Width
				// 40 (midpoint 75), both Bottom 20; the point (60, 10) passes A, stops at B with
				// index 1 and the cursor X at 50.
				if (point.X <= halfWidthOfCurrentLabel && point.Y <= labelInfo.LabelControl.Bottom + locationOfLabelPanel.Y)
				{
					return new Point(labelInfo.LabelControl.Left - CURSOR_PADDING, labelInfo.LabelControl.Top + CURSOR_PADDING);
				}

				landingPosition = new Point(labelInfo.LabelControl.Right + CURSOR_PADDING, labelInfo.LabelControl.Top + CURSOR_PADDING);
				index++;
			}

			return landingPosition;
		}

		/// <summary>
		/// Sets child index i for the i-th label's control; every label in the list must be in
		/// labelControls or the indexer throws.
		/// </summary>
		private void RearrangeLabelsInPanel(Control panel, IList<DraggableLabel> labels)
		{
			for (int i = 0; i < labels.Count; i++)
			{
				var labelInfo = labelControls[labels[i]];
				panel.Controls.SetChildIndex(labelInfo.LabelControl, i);
			}
		}

		private void OnLabelsChanged()
		{
			// The hint text is shown only while no label is selected.
			paintInstructionalLabel = !selectedLabels.Any();
			LabelsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Draws a vertical line CURSOR_LENGTH tall from the cursor's Location, only while the
		/// cursor targets this panel.
		/// </summary>
		private void UnselectedPanel_Paint(object sender, PaintEventArgs e)
		{
			if (landingCursor == null || landingCursor.IsSelectedPanel)
			{
				return;
			}

			e.Graphics.DrawLine(landingCursorPen, landingCursor.Location,
				new Point(landingCursor.Location.X, landingCursor.Location.Y + CURSOR_LENGTH));
		}

		/// <summary>
		/// A landing cursor aimed at this panel takes priority; the hint text is drawn only when
		/// there is no such cursor and the selected list is empty.
		/// </summary>
		private void SelectedPanel_Paint(object sender, PaintEventArgs e)
		{
			if (landingCursor != null && landingCursor.IsSelectedPanel)
			{
				e.Graphics.DrawLine(landingCursorPen, landingCursor.Location,
					new Point(landingCursor.Location.X, landingCursor.Location.Y + CURSOR_LENGTH));
				return;
			}

			if (!paintInstructionalLabel)
			{
				return;
			}

			e.Graphics.DrawString("Drag available fields here", SystemFonts.MessageBoxFont, Brushes.Gray, 
				selectedPanel.Left, selectedPanel.Top);
		}

		public void Dispose()
		{
			// Detaches the drag handler from the host.
			labelDragHandler.Detach();
		}

		/// <summary>
		/// Index is the insertion index in the target list, or -1 to append.
		/// </summary>
		protected class LandingCursor
		{
			public bool IsSelectedPanel;
			public int Index;
			public Point Location;

			public LandingCursor(bool isSelected, int index, Point location)
			{
				IsSelectedPanel = isSelected;
				Index = index;
				Location = location;
			}
		}

		protected class LabelControlInfo
		{
			public readonly LabelControl LabelControl;
			public bool IsSelected;

			public LabelControlInfo(LabelControl control, bool isSelected)
			{
				LabelControl = control;
				IsSelected = isSelected;
			}
		}

		/// <summary>
		/// Keeps label order in a list plus a dictionary from label to position; Contains and
		/// IndexOf read the dictionary, so labels must be unique and usable as dictionary keys.
		/// </summary>
		protected class DraggableLabelList: IList<DraggableLabel>
		{
			private readonly IList<DraggableLabel> draggableLabels;
			private readonly IDictionary<DraggableLabel, int> draggableLabelPositions;

			public int Count
			{
				get { return draggableLabels.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public DraggableLabel this[int index]
			{
				get { return draggableLabels[index]; }
				set { Insert(index, value); }
			}

			public DraggableLabelList()
			{
				draggableLabels = new List<DraggableLabel>();
				draggableLabelPositions = new Dictionary<DraggableLabel, int>();
			}

			public DraggableLabelList(IEnumerable<DraggableLabel> draggableLabels)
			{
				this.draggableLabels = new List<DraggableLabel>();
				this.draggableLabelPositions = new Dictionary<DraggableLabel, int>();
				SetLabels(draggableLabels);
			}

			/// <summary>
			/// A null argument leaves the list empty.
			/// </summary>
			public void SetLabels(IEnumerable<DraggableLabel> draggableLabels)
			{
				this.draggableLabels.Clear();
				if (draggableLabels == null)
				{
					return;
				}

				int i = 0;
				foreach(var label in draggableLabels)
				{
					this.draggableLabels.Add(label);
					this.draggableLabelPositions.Add(label, i++);
				}
			}

			/// <summary>
			/// newIndex must lie in 0..Count-1 and the label must be present, else
			/// ArgumentException; the labels between the old and new index shift by one toward the
			/// old slot.
			/// </summary>
			public void MoveLabel(DraggableLabel label, int newIndex)
			{
				if (newIndex < 0 || newIndex > draggableLabels.Count-1)
				{
					throw new ArgumentException("newIndex is out of range.");
				}

				if (!draggableLabelPositions.TryGetValue(label, out var labelIndex))
				{
					throw new ArgumentException("Label doesn't exist in current list.");
				}

				labelIndex = draggableLabels.IndexOf(label);

				// Example: [A, B, C, D] moving D to 1 copies C into slot 3 and B into slot 2,
				// giving [A, B, B, C], then writes D into slot 1 for [A, D, B, C].
				if (newIndex > labelIndex)
				{
					for (int i = labelIndex; i < newIndex; i++)
					{
						draggableLabels[i] = draggableLabels[i+1];
					}
				}
				else
				{
					for (int i = labelIndex; i > newIndex; i--)
					{
						draggableLabels[i] = draggableLabels[i-1];
					}
				}

				draggableLabels[newIndex] = label;
			}

			public IEnumerator<DraggableLabel> GetEnumerator()
			{
				return draggableLabels.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public void Add(DraggableLabel item)
			{
				draggableLabels.Add(item);
				draggableLabelPositions.Add(item, draggableLabels.Count-1);
			}

			public void Clear()
			{
				draggableLabels.Clear();
				draggableLabelPositions.Clear();
			}

			public bool Contains(DraggableLabel item)
			{
				return draggableLabelPositions.ContainsKey(item);
			}

			public void CopyTo(DraggableLabel[] array, int arrayIndex)
			{
				draggableLabels.CopyTo(array, arrayIndex);
			}

			/// <summary>
			/// The dictionary entry is dropped only if the list held the item.
			/// </summary>
			public bool Remove(DraggableLabel item)
			{
				if (draggableLabels.Remove(item))
				{
					draggableLabelPositions.Remove(item);
					return true;
				}

				return false;
			}

			public int IndexOf(DraggableLabel item)
			{
				return draggableLabelPositions[item];
			}

			public void Insert(int index, DraggableLabel item)
			{
				draggableLabels.Insert(index, item);
				draggableLabelPositions.Add(item, index);
			}

			/// <summary>
			/// An index past the last element throws ArgumentException.
			/// </summary>
			public void RemoveAt(int index)
			{
				if (index > draggableLabels.Count-1)
				{
					throw new ArgumentException("index is out of range.");
				}

				var item = draggableLabels[index];
				draggableLabels.RemoveAt(index);
				draggableLabelPositions.Remove(item);
			}
		}
	}
}
