using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using EvvoLia.Annotation;
using GeneCompactView;

namespace Garvanor.Controls
{
	/// <summary>
	/// Draws one gene along its whole span, with Extra5 and Extra3 nucleotides of flank before and
	/// after it in the gene's direction: a line for the introns and a box for each exon. A click
	/// selects the nucleotide under the mouse (Shift extends the selection); the selection is
	/// drawn as a band, and its end as a line. The special positions that Ctrl+arrow jumps to are
	/// the exon edges and the ends of the coding span.
	/// </summary>
	public class GeneCompactView : Control
	{
		private const int MARGIN_X = 8;
		private const int EXON_HEIGHT = 14;

		private GeneCoords geneCoords;
		private Interval selection = new Interval();
		private KeyListener keyListener;
		private uint extra5;
		private uint extra3;

		[Description("Fires when the selection changes.")]
		public event EventHandler PositionChanged;

		public GeneCompactView()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = Color.White;
			PenColor = Color.Black;
			ExonBrushColor = Color.SteelBlue;
			TabStop = true;
		}

		public Color PenColor { get; set; }

		public Color ExonBrushColor { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GeneCoords GeneCoords
		{
			get => geneCoords;
			set
			{
				geneCoords = value;
				// the sequence views read the selection once they have the gene: it starts at the gene's start
				if (!selection.IsValid && value?.Span?.IsValid == true) selection = new Interval(value.Span.Start, value.Span.Start);
				Invalidate();
			}
		}

		/// <summary>Nucleotides shown before the gene's start, in its direction.</summary>
		[DefaultValue(0u)]
		public uint Extra5
		{
			get => extra5;
			set { extra5 = value; Invalidate(); }
		}

		/// <summary>Nucleotides shown after the gene's end, in its direction.</summary>
		[DefaultValue(0u)]
		public uint Extra3
		{
			get => extra3;
			set { extra3 = value; Invalidate(); }
		}

		/// <summary>The selected nucleotides, Start being where the selection began.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Interval Selection
		{
			get => selection;
			set
			{
				var newSelection = value ?? new Interval();
				if (Interval.SafeEquals(selection, newSelection) && selection.Ori == newSelection.Ori) return;
				selection = newSelection;
				Invalidate();
				PositionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		[Browsable(false)]
		public int SelectionRight => selection.IsValid ? selection.Right : -1;

		/// <summary>The shown nucleotides: the gene's span with its flanks.</summary>
		[Browsable(false)]
		public Interval VisibleRange
		{
			get
			{
				var span = geneCoords?.Span;
				if (span == null || !span.IsValid) return new Interval();
				uint before = span.IsDir ? extra5 : extra3;
				uint after = span.IsDir ? extra3 : extra5;
				return new Interval(span.Left - (int)before, span.Right + (int)after);
			}
		}

		public bool IsSelectionRightPositionWithinVisibleRange()
		{
			var range = VisibleRange;
			return selection.IsValid && range.IsValid && range.Contains(selection.Right);
		}

		/// <summary>The exon holding the selection's end, or EMPTY.</summary>
		public IntLightInterval GetSelectedExonInterval()
		{
			if (!selection.IsValid || geneCoords?.Exons == null) return IntLightInterval.EMPTY;
			var exon = geneCoords.Exons.FirstOrDefault(e => e.IsValid && e.Contains(selection.End));
			return exon != null ? new IntLightInterval(exon.Left, exon.Right) : IntLightInterval.EMPTY;
		}

		/// <summary>The first special position after the selection's end, in the gene's direction.</summary>
		public int GetNextSpecialPosition()
		{
			return FindSpecialPosition(forward: true);
		}

		/// <summary>The first special position before the selection's end, in the gene's direction.</summary>
		public int GetPreviousSpecialPosition()
		{
			return FindSpecialPosition(forward: false);
		}

		private int FindSpecialPosition(bool forward)
		{
			int current = selection.IsValid ? selection.End : (geneCoords?.Span?.IsValid == true ? geneCoords.Span.Start : 0);
			bool up = forward == (geneCoords?.Span == null || !geneCoords.Span.IsValid || geneCoords.Span.IsDir);
			var positions = SpecialPositions().Distinct().OrderBy(p => p).ToList();
			if (positions.Count == 0) return current;
			if (up)
			{
				var next = positions.Where(p => p > current).DefaultIfEmpty(positions.Last()).First();
				return next;
			}
			return positions.Where(p => p < current).DefaultIfEmpty(positions.First()).Last();
		}

		private IEnumerable<int> SpecialPositions()
		{
			if (geneCoords == null) yield break;
			if (geneCoords.Exons != null)
			{
				foreach (var exon in geneCoords.Exons.Where(e => e.IsValid))
				{
					yield return exon.Left;
					yield return exon.Right;
				}
			}
			var cds = geneCoords.CdsSpan;
			if (cds != null)
			{
				if (cds.IsStartValid) yield return cds.Start;
				if (cds.IsEndValid) yield return cds.End;
			}
		}

		/// <summary>Hands the keys that the listener takes to it.</summary>
		public void SetKeyListener(KeyListener listener)
		{
			keyListener = listener;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			var keys = keyListener?.InputKeys;
			if (keys != null && keys.Contains(keyData & Keys.KeyCode)) return true;
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			var keys = keyListener?.InputKeys;
			if (keys != null && keys.Contains(e.KeyCode))
			{
				keyListener.ProcessKeyDown(e);
				if (e.Handled) return;
			}
			base.OnKeyDown(e);
		}

		#region coordinates

		private double PixPerNuc
		{
			get
			{
				var range = VisibleRange;
				int width = Math.Max(1, ClientSize.Width - 2 * MARGIN_X);
				return range.IsValid ? width / (double)range.Length : 1;
			}
		}

		/// <summary>The left edge of a nucleotide; the gene's 5' end is on the left.</summary>
		private float NucToX(int nuc)
		{
			var range = VisibleRange;
			if (!range.IsValid) return MARGIN_X;
			int offset = geneCoords.Span.IsDir ? nuc - range.Left : range.Right - nuc;
			return (float)(MARGIN_X + offset * PixPerNuc);
		}

		private int XToNuc(int x)
		{
			var range = VisibleRange;
			int offset = (int)Math.Floor((x - MARGIN_X) / PixPerNuc);
			offset = Math.Max(0, Math.Min(range.Length - 1, offset));
			return geneCoords.Span.IsDir ? range.Left + offset : range.Right - offset;
		}

		#endregion

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button != MouseButtons.Left || !VisibleRange.IsValid) return;
			int nuc = XToNuc(e.X);
			int start = (ModifierKeys & Keys.Shift) != 0 && selection.IsValid ? selection.Start : nuc;
			Selection = new Interval(start, nuc);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button != MouseButtons.Left || !selection.IsValid || !VisibleRange.IsValid) return;
			Selection = new Interval(selection.Start, XToNuc(e.X));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var range = VisibleRange;
			if (!range.IsValid) return;

			var g = e.Graphics;
			int middle = ClientSize.Height / 2;
			float pix = (float)PixPerNuc;
			using (var pen = new Pen(PenColor))
			using (var exonBrush = new SolidBrush(ExonBrushColor))
			{
				g.DrawLine(pen, NucToX(geneCoords.Span.Left), middle, NucToX(geneCoords.Span.Right), middle);
				if (geneCoords.Exons != null)
				{
					foreach (var exon in geneCoords.Exons.Where(x => x.IsValid))
					{
						float x1 = NucToX(exon.Left), x2 = NucToX(exon.Right);
						var rect = new RectangleF(Math.Min(x1, x2), middle - EXON_HEIGHT / 2f, Math.Abs(x2 - x1) + pix, EXON_HEIGHT);
						g.FillRectangle(exonBrush, rect);
						g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
					}
				}
			}

			if (selection.IsValid)
			{
				float x1 = NucToX(selection.Left), x2 = NucToX(selection.Right);
				float left = Math.Min(x1, x2), width = Math.Abs(x2 - x1) + Math.Max(1, pix);
				using (var band = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
				{
					g.FillRectangle(band, left, 0, width, ClientSize.Height);
				}
				float endX = NucToX(selection.End);
				g.DrawLine(Focused ? Pens.Red : Pens.DarkRed, endX, 0, endX, ClientSize.Height);
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}
	}
}
