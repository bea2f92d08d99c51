/*
 * Draws one lane of the SNP translation: a nucleotide row, an amino acid row 15 pixels below it,
 * SNP boxes, highlights for differing letters, changed-allele marks and an exon parity stripe.
 * Letter positions are built lazily on the first render, and the horizontal scroll comes from the
 * shared model's OffsetX. A non-base lane is drawn only while it is the selected lane. Each new
 * instance overwrites the static CommonWidth and CommonLeft, so they hold the most recently built
 * element's rectangle, which CalculateOffsetToShowTranscriptCoordInTheMiddle uses.
 */
#region

using System;
using System.Windows.Forms;
using System.Drawing;
using Qualara.Common;
using Qualara.GUI;

#endregion

namespace Garvanor.Elements.SnpTranslation
{
	/// <summary>
	///Dark brick for differing nucs
	///Red for differing codons
	///Black for aa
	///Blue for nucs of unchanged codons
	/// </summary>
	public class SnpTranslationElement
	{
		public const int HEIGHT = 40;
		private const int LINE_PITCH = 15;
		public const int CHARW = 8;
		private const int CHARH = 14;
		private const int HIGHLIGHTED_SNP_RADIUS = 15;

		#region Var TranslatedLetterModel

		public readonly TranslatedSnpLaneModel Model;

		/// <summary>
		/// To correctly display the model, the two offsets are needed
		/// The first is to split the whole seqence into small pieces
		/// The second is to put the selected nt in the middle
		/// </summary>
		private int offsetX { get { return SnpTranModel.OffsetX; } }

		#endregion
		private static readonly Brush ODD_EXON_BRUSH = Brushes.Yellow;
		private static readonly Brush EVEN_EXON_BRUSH = Brushes.Green;
		private static readonly Brush CLICKED_POSITION_BRUSH = Brushes.Yellow;
		private static readonly Brush SNP_WITH_CHANGED_ALLELE_BRUSH = Brushes.Black;
		public static readonly int CharSize = 8;

		public static int CommonWidth;
		public static int CommonLeft;
		/// <summary>
		/// Letter index of the clicked position; a yellow circle is drawn around it in the element
		/// that the model names as ElementWithHighlightedSnp.
		/// </summary>
		public static  int HighligtedClickedPosition;

		public Rectangle RectInParent;
		#region externally modified properties
		public int Y { get { return RectInParent.Y; } set { RectInParent.Y = value; } }
		#endregion

		public SnpTranslationModel SnpTranModel => Model.Parent;

		public SnpTranslationElement(TranslatedSnpLaneModel model, Rectangle rip)
		{
			RectInParent = rip;
			CommonWidth = rip.Width;
			CommonLeft = rip.Left;
			Model = model;
		}

		/// <summary>
		/// Render even if refers to unselected lane
		/// </summary>
		public void Render(PaintEventArgs e)
		{
			//Crash protection
			if (SnpTranModel.SelectedLane.BaseProtein == null)
				return;

			#region RectInScreen and "if inside scope do return"
			var rip = RectInParent;

			if (!e.ClipRectangle.IntersectsWith(rip))
				return;
			#endregion

			if (!Model.IsBaseProtein && SnpTranModel.SelectedLaneId != Model.LaneId)
				return;



			Graphics g = e.Graphics;


			Brush brush;
			if (Model.IsBaseProtein)
			{
				brush = Brushes.Black;
			}
			else
			{
				brush = Brushes.Gray;
			}

			#region Lazy recalc letter pos
			// InitLetterPosArray fills LetterPositions on first use; the null check after it
			// covers a build that yields nothing.
			if (Model.LetterPositions == null)
			{
				Model.InitLetterPosArray();
			}

			//Crash protection
			if (Model.LetterPositions == null)
				return;
			#endregion

			//Pixel from left side to draw
			int x = offsetX + RectInParent.X;

			//Index of a most left visible character
			int minIndex = Math.Max(0, -offsetX / CharSize);

			//Circle around the clicked position
			if (ReferenceEquals(this, Model.Parent.ElementWithHighlightedSnp))
			{
				// Centres the 30 pixel circle on the letter; e.g. with x 0 and index 10, left = 80
				// - 15 + 4 + 1 = 70, so the centre lands at 85.
				g.FillEllipse(CLICKED_POSITION_BRUSH, x + HighligtedClickedPosition * CharSize - HIGHLIGHTED_SNP_RADIUS + CharSize/2 + 1, RectInParent.Y - HIGHLIGHTED_SNP_RADIUS + CHARH / 2, HIGHLIGHTED_SNP_RADIUS*2, HIGHLIGHTED_SNP_RADIUS*2);
			}

			int mainY = RectInParent.Y;
			int aaY = mainY + LINE_PITCH;

			var tn = Model.SeqArray;
			var lp = Model.LetterPositions;
			// Iterating up to the shorter array's length keeps the two arrays' indexes in range.
			int count = Math.Min(tn.Length, lp.Length);

			// In non-base lanes with HideUselessSnps set, a SNP box is drawn only for letters
			// whose SNP has multiple alternative alleles.
			var removeUselessSnps = !Model.IsBaseProtein && Model.Parent.HideUselessSnps;

			for (int i = minIndex; i < count; i++)
			{
				var p = lp[i];
				int xn = p.X + x;

				if (p.HasSnp && (!removeUselessSnps  || p.HasMultiAlts))
				{
					g.DrawFilledRectangle(Pens.DarkGray, Brushes.White, new Rectangle(xn, mainY, CharSize * p.SnpLength + 2, CHARH));
				}

				if (p.IsDifNuc)
				{
					g.FillRectangle(Brushes.DarkRed, xn, mainY,CharSize+2, CHARH);
				}
				// A differing nucleotide is white on dark red; otherwise letters of odd codons use
				// the lane brush and the rest are blue, so neighbouring codons alternate in
				// colour.
				g.DrawString(tn[i].Nuc.ToString(),Globals.FontSeq, p.IsDifNuc ? Brushes.White : p.IsOddCodon ? brush : Brushes.Blue, xn,mainY);
				if (p.InFramePos == 0)
				{
					if (p.IsDifAa)
					{
						g.FillRectangle(Brushes.Red, xn, aaY, CharSize + 2, CHARH);
					}

					g.DrawString(p.Aa.ToString(),Globals.FontSeq, p.IsDifAa ? Brushes.White : brush, xn,aaY);
				}

				if (tn[i].IsChanged)
				{
					g.FillRectangle(SNP_WITH_CHANGED_ALLELE_BRUSH, xn, aaY + CHARH + 2, CharSize + 2, 2); 
				}

				if (!Model.IsBaseProtein)
				{
					// The 2 pixel exon parity stripe is drawn at y 0 of the drawing surface, not
					// at this lane's Y.
					g.FillRectangle(tn[i].IsOddExon ? ODD_EXON_BRUSH : EVEN_EXON_BRUSH, xn, 0, CharSize+2, 2);
				}
				// The check comes after drawing, so one letter past the clip's right edge is still
				// drawn before the loop stops.
				if (xn > e.ClipRectangle.Right)
					break;
			}


			#region AddEllipsis
			if (Model.AddEllipsis)
			{
				int shift = 0;
				// The three dots are placed in 8 pixel steps after the last letter's X, stopping
				// at the clip's right edge.
				ushort lastNucX = lp[lp.Length - 1].X;
				for (int i = 0; i < "...".Length; i++)
				{
					shift += CharSize;
					int xn = x + lastNucX + shift;
					if (xn > e.ClipRectangle.Right)
						break;
					g.DrawString("..."[i].ToString(),Globals.FontSeq, Brushes.Black, xn, mainY);
				}
			}
			#endregion
		}

		//-----------------------------------------------------------------------------------------
		public int CalculateOffsetToShowTranscriptCoordInTheMiddle(int transcriptCoord)
		{
			// Example: with CommonWidth 800 and coordinate 30 the offset is 400 - 240 = 160, so
			// letter 30 is drawn at 160 + 240 = 400, the middle.
			return CommonWidth/2 - ((transcriptCoord )*CharSize);
		}
	}
}
