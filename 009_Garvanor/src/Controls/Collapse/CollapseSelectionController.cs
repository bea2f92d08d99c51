using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;

namespace Garvanor.Controls.Collapse
{
	/// <summary>
	/// The selected span of the collapse view, in nucleotides. Shift and a left drag in the
	/// sequence area select from the nucleotide pressed to the one under the mouse; while a
	/// panel is being scaled (or its scaling icon is lit) no selection starts. Each new selection
	/// keeps the one before it as PreviousSelection, so that it can be restored; a drag counts as
	/// one new selection. The selection handed out is a copy, so changing it changes nothing
	/// until it is set back.
	/// </summary>
	public class CollapseSelectionController
	{
		private readonly CollapseContainerControl container;
		private Interval selection = new Interval();
		private int anchorNuc;

		public event EventHandler SelectionChanged;

		public CollapseSelectionController(CollapseContainerControl container)
		{
			this.container = container;
			container.MouseDown += container_MouseDown;
			container.MouseMove += container_MouseMove;
			container.MouseUp += container_MouseUp;
		}

		public bool IsUserDragging { get; private set; }

		public bool IsPanelScaling { get; set; }

		public bool IsPanelScalingOverlayHighlighted { get; set; }

		public Interval PreviousSelection { get; private set; }

		public Interval Selection
		{
			get => selection.IsValid ? (Interval)selection.Clone() : new Interval();
			set => SetSelection(value, true);
		}

		private void SetSelection(Interval value, bool keepPrevious)
		{
			var newSelection = value == null || !value.IsValid ? new Interval() : (Interval)value.Clone();
			if (newSelection.Equals(selection) && newSelection.IsValid == selection.IsValid)
				return;
			if (keepPrevious && selection.IsValid)
				PreviousSelection = selection;
			selection = newSelection;
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		private void container_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || (Control.ModifierKeys & Keys.Shift) == 0
				|| e.X < CollapseContainerControl.SEQUENCE_AREA_X || IsPanelScaling || IsPanelScalingOverlayHighlighted)
				return;
			IsUserDragging = true;
			anchorNuc = container.FromGlobalXtoModel(e.X);
			if (selection.IsValid)
				PreviousSelection = selection;
			SetSelection(new Interval(anchorNuc, anchorNuc), false);
		}

		private void container_MouseMove(object sender, MouseEventArgs e)
		{
			if (!IsUserDragging)
				return;
			var nuc = container.FromGlobalXtoModel(Math.Max(e.X, CollapseContainerControl.SEQUENCE_AREA_X));
			SetSelection(new Interval(Math.Min(anchorNuc, nuc), Math.Max(anchorNuc, nuc)), false);
		}

		private void container_MouseUp(object sender, MouseEventArgs e)
		{
			IsUserDragging = false;
		}
	}
}
