/*
 * Derives a set of GDI+ brushes and pens from a single colour: one opaque brush, two translucent
 * brushes at alpha 128 and 64, and two pens. The static constructor fills two four-entry palettes,
 * one for direct-strand hits and one for opposite-strand hits, and GetBrush picks an entry from
 * one of them.
 */
using System.Drawing;
using Qualara.Common;

namespace Garvanor.Forms.BlastRun
{
	internal class BrushSet
	{
		public static readonly Color[] DIR_COLORS = { Color.ForestGreen, Color.LimeGreen, Color.DarkGreen, Color.DarkCyan };
		public static readonly Color[] OPP_COLORS = { Color.Red, Color.Firebrick, Color.DarkMagenta, Color.Sienna };

		public const int GENOME_ALPHA = 128;
		public const int RIBBON_ALPHA = 64;

		public readonly Brush FillBrush;
		public readonly Brush RibbonBrush;
		public readonly Pen OutlinePen;
		public readonly Pen ThinOutlinePen;
		public readonly Brush TriangleFillBrush;
		public readonly Color Color;

		/// <summary>
		/// Both use gold and differ only in alpha: 128/255 for a highlight and 64/255 for
		/// mouse-over.
		/// </summary>
		public static readonly Brush HighlightBrush = new SolidBrush(Color.FromArgb(GENOME_ALPHA, Color.Gold));
		public static readonly Brush MouseOverBrush = new SolidBrush(Color.FromArgb(RIBBON_ALPHA, Color.Gold));

		public static readonly BrushSet FOREIGN_HSP = new BrushSet(Color.Gray);
		/// <summary>
		/// These arrays are sized from the colour arrays declared above. Static initializers run in
		/// textual order, so moving these lines above the colour arrays would read a null array and
		/// make type initialization fail.
		/// </summary>
		public static readonly BrushSet[] DIR_BRUSHES = new BrushSet[DIR_COLORS.Length];
		public static readonly BrushSet[] OPP_BRUSHES = new BrushSet[OPP_COLORS.Length];

		public BrushSet(Color color)
		{
			Color = color;
			TriangleFillBrush = new SolidBrush(color);
			FillBrush = new SolidBrush(Color.FromArgb(GENOME_ALPHA, color));
			RibbonBrush = new SolidBrush(Color.FromArgb(RIBBON_ALPHA, color));
			OutlinePen = new Pen(color);
			// Uses a fixed alpha of 80 and a 0.2-pixel width, independent of the two alpha
			// constants.
			ThinOutlinePen = new Pen(Color.FromArgb(80, color), 0.2f);
		}

		/// <summary>
		/// ORI.OPP picks the opposite-strand palette and every other orientation picks the direct
		/// one; the index wraps modulo the palette size, so neighbouring hits cycle through four
		/// colours. A negative index would give a negative remainder and fail.
		/// </summary>
		public static BrushSet GetBrush(ORI ori, int index)
		{
			return ori == ORI.OPP ? OPP_BRUSHES[index % OPP_BRUSHES.Length] : DIR_BRUSHES[index % DIR_BRUSHES.Length];
		}

		/// <summary>
		/// Runs after all static field initializers, so both arrays exist but hold only nulls until
		/// these calls fill them.
		/// </summary>
		static BrushSet()
		{
			CreateBrushes(DIR_BRUSHES, DIR_COLORS);
			CreateBrushes(OPP_BRUSHES, OPP_COLORS);
		}
		private static void CreateBrushes(BrushSet[] brushes, Color[] colors)
		{
			for (var i = 0; i < colors.Length; ++i)
			{
				brushes[i] = new BrushSet(colors[i]);
			}
		}
	}
}
