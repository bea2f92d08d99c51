/*
 * Shows GC content of the container's sequence as a one-level heat map panel. Above 5 pixels per
 * nucleotide each base is drawn as a letter, with its complement below when expanded; at lower
 * zoom a bitmap of per-pixel GC fractions is drawn instead. A whole-range "mother" bitmap is built
 * in the background through a single-task executor and stretched across the range when the visible
 * window is large or unknown. Narrower windows get a bitmap rebuilt synchronously for exactly the
 * visible span. Sequence changes cancel pending work and drop both bitmaps, so the next paint
 * rebuilds them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using JetBrains.Annotations;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using Garvanor.Tracks;

namespace Garvanor.Controls.Collapse
{
	[SupportedDisplayModes(DisplayMode.HEAT_MAP)]
	[HasOverlay(true)]
	public class CollapseGcPanel : CollapsePanel
	{
		private const int MAXBYTE = 255;
		private const int EXPANDED_H = 40;
		private const int BARH = 10;
		private const int MOTHER_SCALER = 20;
		private const int MAX_MOTHER_WIDTH = 32000;
		/// <summary>
		/// Shared brush set used by paints on the UI thread; the background build creates and
		/// disposes its own BmpBrushes.
		/// </summary>
		private static readonly BmpBrushes BRUSHES = new BmpBrushes();

		public const string NAME = "GC-content";

		private Bitmap bmp;
		private Bitmap motherBmp;
		private Interval visibleInterval;
		private readonly SingleTaskExecutor<RenderGcBitmapArgs, Bitmap> motherBitmapExecutor;

		private string Sequence => ParentContainer.Sequence;

		public override bool IsStrandAgnostic => true;

		public CollapseGcPanel() : base(
			new TrackModel { Name = NAME, DisplayMode = DisplayMode.HEAT_MAP },
			null)
		{
			// The worker makes a bitmap 20 pixels wide per inner pixel, capped at 32000:
			// InnerWidth 800 gives 16000, 2000 gives 32000 rather than 40000. The completion
			// callback stores it as motherBmp and invalidates to trigger a repaint.
			motherBitmapExecutor = new SingleTaskExecutor<RenderGcBitmapArgs, Bitmap>(a =>
					{
						Bitmap retVal = new Bitmap(Math.Min(MAX_MOTHER_WIDTH, a.InnerWidth * MOTHER_SCALER), BARH);
						using (var brushes = new BmpBrushes())
						{
							GenerateBmp(a.StartNuc, a.EndNuc,
										a.Sequence, retVal, brushes);
						}
						return retVal;
					},
					(a, r) =>
					{
						this.motherBmp = r;
						Invalidate();
					})
				  {
					  AlwaysExecute = true
				  };

			visibleInterval = new Interval();

			UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties
							   {
								   ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(20, BARH, 20),
								   MinPanelHeight = 15,
								   MaxNumberOfLevels = 1
							   });

			ResizeToBestFit();
			PanelScalingEnabled = false;
			Name = NAME;
		}

		/// <summary>
		/// Clearing bmp forces the next zoomed-out paint to regenerate the window bitmap, because
		/// the rebuild test checks bmp == null first.
		/// </summary>
		public void InvalidateBitmap()
		{
			bmp = null;
		}

		public override void RenderContents(ColPanelPaintRequest e)
		{
			Graphics g = e.Graphics;

			if (Sequence == null)
			{
				g.DrawString("no sequence", Globals.FontLabel, Brushes.Gray, 1, 1);
				return;
			}
			// A sequence whose length differs from SeqRange's length is treated as not ready yet,
			// so a placeholder rectangle is drawn.
			if (Sequence.Length != ParentContainer.SeqRange.Length)
			{
				RenderConstructionRectangle(g);
				return;
			}

			double nucPerPix = e.NucPerPix;
			double pixPerNuc = e.PixPerNuc;

			// fnt turns the first visible nucleotide into a string index by removing NucOffset.
			// lnt is one past the last visible index, clamped to the sequence length:
			// FirstVisibleNuc 1050, NucOffset 1000, InnerWidth 400 and 2.5 nucleotides per pixel
			// give fnt 50 and lnt 1050.
			int fnt = (int)(e.FirstVisibleNuc - e.NucOffset);
			string dirSeq = this.ParentContainer.DirectSequence;

			int lnt = Math.Min(dirSeq.Length, (int)(fnt + InnerWidth * nucPerPix));

			SizeF m = g.MeasureString("n", Globals.FontSeq);
			float mw = m.Width;

			if (pixPerNuc > 5)
			{
				for (int i = fnt; i < lnt; i++)
				{
					char nuc = dirSeq[i];
					// ScrollOffsetX % pixPerNuc carries the sub-nucleotide part of the scroll, so
					// letters move smoothly; ix centres the measured width of "n" within the
					// nucleotide's cell.
					double x = (i - fnt) * pixPerNuc + e.ScrollOffsetX % pixPerNuc - 2;
					float ix = (float)(x + 0.5 * pixPerNuc - 0.5 * mw);
					g.DrawString(nuc.ToString(CultureInfo.InvariantCulture),
								 Globals.FontSeq,
								 (nuc == 'n') ? BRUSHES.PolyNBrush : BRUSHES.GcBrush,
								 ix, 0);
					if (!IsCollapsed)
					{
						char compl = Dna.ComplementNuc(nuc);
						g.DrawString(compl.ToString(CultureInfo.InvariantCulture),
									 Globals.FontSeq,
									 BRUSHES.ComplBrush,
									 ix, 0 + 10);
					}
				}
			}
			else
			{
				// With no mother bitmap yet, its background build is started and the current
				// window recorded.
				if (motherBmp == null)
				{
					GenerateMotherBmpAsync(e);
					visibleInterval.Set(fnt, lnt);
				}
				// The length tested is the window recorded by an earlier paint, or just above when
				// the mother bitmap was missing. If it is invalid or over 2000 nucleotides, the
				// mother bitmap is stretched to SeqRange.Length * pixPerNuc pixels at
				// ScrollOffsetX, or a placeholder is drawn until the build finishes.
				if (!visibleInterval.IsValid
					|| visibleInterval.Length > 2000)
				{
					if (motherBmp != null)
					{
						g.DrawImage(motherBmp,
									e.ScrollOffsetX, 0,
									(float)(SeqRange.Length * pixPerNuc), motherBmp.Height);
					}
					else
					{
						RenderConstructionRectangle(g);
					}
					visibleInterval.Set(fnt, lnt);
					return;
				}

				// The window bitmap is rebuilt when missing, or when the window moved while the
				// container is not animating; during animation the old bitmap is only
				// repositioned.
				if (bmp == null
					|| (!ParentContainer.InAnimation
						&& (!visibleInterval.IsValid
							|| visibleInterval.Left != fnt
							|| visibleInterval.Right != lnt)))
				{
					bmp?.Dispose();
					bmp = new Bitmap(InnerWidth, CollapsedHeight);
					// lnt - 1, the last shown nucleotide, because GenerateBmp counts lastNuc - startNuc + 1 nucleotides.
					GenerateBmp(fnt, lnt - 1,
								this.ParentContainer.DirectSequence, bmp, BRUSHES);
					visibleInterval = new Interval(fnt, lnt);
				}

				// Placing the bitmap at the local x of the first visible nucleotide keeps it
				// aligned with model coordinates while scrolling.
				int x = this.ParentContainer.FromModelToLocalX(e.FirstVisibleNuc);
				g.DrawImage(bmp, x, 0, InnerWidth, bmp.Height);
			}
		}

		private void RenderConstructionRectangle(Graphics g)
		{
			g.FillConstructionRectangle(new Rectangle(0, 0, Width, IsCollapsed ? BARH : ExpandedHeight));
		}

		private void GenerateMotherBmpAsync(ColPanelPaintRequest e)
		{
			// Right - 1 makes EndNuc inclusive as GenerateBmp expects: SeqRange 1000 to 1500 with
			// NucOffset 1000 gives indices 0 to 499.
			motherBitmapExecutor.Execute(new RenderGcBitmapArgs
										 {
											 StartNuc = (int)(SeqRange.Left - e.NucOffset),
											 EndNuc = (int)(SeqRange.Right - 1 - e.NucOffset),
											 SeqRange = this.SeqRange,
											 Sequence = ParentContainer.DirectSequence,
											 InnerWidth = this.InnerWidth
										 });
		}
		/// <summary>
		/// Request for a mother bitmap. Equality and hashing use width, nucleotide bounds and
		/// SeqRange but not Sequence.
		/// </summary>
		private struct RenderGcBitmapArgs : IEquatable<RenderGcBitmapArgs>
		{
			public int InnerWidth { get; set; }

			public int StartNuc { get; set; }

			public int EndNuc { get; set; }

			public Interval SeqRange { get; set; }

			public string Sequence { get; set; }

			public bool Equals(RenderGcBitmapArgs other)
			{
				return InnerWidth == other.InnerWidth
					   && StartNuc == other.StartNuc
					   && EndNuc == other.EndNuc
					   && Equals(SeqRange, other.SeqRange);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
					return false;
				return obj is RenderGcBitmapArgs && Equals((RenderGcBitmapArgs)obj);
			}

			public override int GetHashCode()
			{
				// unchecked lets the multiply-xor hash wrap around instead of throwing in a
				// checked context.
				unchecked
				{
					int hashCode = InnerWidth;
					hashCode = (hashCode * 397) ^ StartNuc;
					hashCode = (hashCode * 397) ^ EndNuc;
					hashCode = (hashCode * 397) ^ (SeqRange != null ? SeqRange.GetHashCode() : 0);
					return hashCode;
				}
			}

			public static bool operator ==(RenderGcBitmapArgs left, RenderGcBitmapArgs right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(RenderGcBitmapArgs left, RenderGcBitmapArgs right)
			{
				return !left.Equals(right);
			}
		}

		/// <summary>
		/// Paints GC content for the inclusive index range startNuc..lastNuc as a BARH-high strip.
		/// With more nucleotides than pixels, each column summarises a slice: blue if it contains
		/// any N, otherwise a gray where more GC means darker. Otherwise runs of neighbouring
		/// nucleotides in the same class merge into one rectangle: DimGray for G/C, blue for N,
		/// nothing for the rest.
		/// </summary>
		private static void GenerateBmp(int startNuc, int lastNuc, string seq, [NotNull] Image bitmap, BmpBrushes brushes)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException(nameof(bitmap));
			}

			// A null brush set falls back to the shared BRUSHES.
			brushes = brushes ?? BRUSHES;
			int countGc = 0;
			int countN = 0;

			int nucCount = lastNuc - startNuc + 1;
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				if (bitmap.Width < nucCount)
				{
					for (int i = 0; i < bitmap.Width; i++)
					{
						countGc = countN = 0;
						// Column i covers startNuc + i*nucCount/Width through startNuc +
						// (i+1)*nucCount/Width, both inclusive, so neighbouring slices share a
						// boundary nucleotide. The long product keeps it from overflowing int. For
						// 1000 nucleotides into 400 columns, column 0 covers 0..2 and column 1
						// covers 2..5.
						int fnt = Math.Min(seq.Length - 1, (int)(startNuc + (long)i * nucCount / bitmap.Width));
						int lnt = Math.Min(seq.Length - 1, (int)(startNuc + (long)(i + 1) * nucCount / bitmap.Width));
						for (int j = fnt; j <= lnt; j++)
						{
							ClassifyNuc(seq[j], ref countGc, ref countN);
						}

						if (countN > 0)
						{
							g.FillRectangle(brushes.PolyNBrush, i, 0, 1, BARH);
						}
						else
						{
							// All GC gives 0 (black) and no GC gives 255 (white); 2 of 3 gives 255
							// - 510/3 = 85. The clamp keeps the index within GrayBrushes' 0..255.
							int h = MAXBYTE - MAXBYTE * countGc / (lnt - fnt + 1);
							if (h < 0)
							{
								h = 0;
							}
							else if (h > MAXBYTE)
							{
								h = MAXBYTE;
							}
							g.FillRectangle(brushes.GrayBrushes[h], i, 0, 1, BARH);
						}
					}
				}
				else
				{
					using (g.TemporarilySwitchTo(SmoothingMode.HighQuality))
					{
						Brush prevBrush = null;
						// With 100 nucleotides in 400 pixels, pixelPerNuc is 4, so a run starting
						// at index 10 begins at x 40.
						double pixelPerNuc = (double)bitmap.Width / nucCount;
						double prevX = 0;
						for (int i = startNuc; i <= lastNuc && i < seq.Length; i++)
						{
							countGc = countN = 0;
							ClassifyNuc(seq[i], ref countGc, ref countN);
							Brush currentBrush = countGc > 0
													 ? brushes.GcBrushDim
													 : countN > 0
														   ? brushes.PolyNBrush
														   : null;
							// A run is filled only when the class changes, reaching from its start
							// to the new x plus one pixel, so it overlaps the next run.
							if (currentBrush != prevBrush)
							{
								double x = (i - startNuc) * pixelPerNuc;
								if (prevBrush != null)
								{
									g.FillRectangle(prevBrush, (float)prevX, 0, (float)Math.Max(x - prevX + 1, 1), 10);
								}
								prevBrush = currentBrush;
								prevX = x;
							}
						}
						// The last open run extends to the bitmap's right edge.
						if (prevBrush != null)
						{
							g.FillRectangle(prevBrush, (float)prevX, 0, (float)Math.Max(bitmap.Width - prevX + 1, 1), 10);
						}
					}
				}
			}
		}

		/// <summary>
		/// Characters other than c, g or n count toward neither total, but they still enlarge the
		/// slice length, so they lower the GC fraction.
		/// </summary>
		private static void ClassifyNuc(char nuc, ref int gcCount, ref int nCount)
		{
			// Counted in either case, as the sequence may come in upper or lower case.
			nuc = char.ToLowerInvariant(nuc);
			if (nuc == 'c' || nuc == 'g')
			{
				gcCount++;
			}
			else if (nuc == 'n')
			{
				nCount++;
			}
		}

		/// <summary>
		/// Cancels the pending mother build, drops both bitmaps and repaints the panel's screen
		/// area. The next paint then starts a fresh build from the new sequence.
		/// </summary>
		private void InvalidateAll()
		{
			motherBitmapExecutor.Cancel();
			this.motherBmp = null;
			InvalidateBitmap();
			ParentContainer.Invalidate(ScreenRect);
		}

		public override void SequenceChangedHandler(object sender, EventArgs e)
		{
			InvalidateAll();
		}

		public override void SeqRangeChangedHandler(object sender, EventArgs e)
		{ }

		/// <summary>
		/// The background build is cancelled before both bitmaps are released and nulled, so later
		/// paints rebuild them.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			motherBitmapExecutor.Cancel();
			bmp?.Dispose();
			motherBmp?.Dispose();
			bmp = null;
			motherBmp = null;
		}

		/// <summary>
		/// Owns 256 gray brushes and pens indexed by level, from 0 (black) to 255 (white), plus the
		/// letter and run brushes; Dispose releases all of them.
		/// </summary>
		private class BmpBrushes : IDisposable
		{
			public readonly SolidBrush[] GrayBrushes;
			public readonly Pen[] GrayPens;
			public readonly Brush PolyNBrush;
			public readonly Brush GcBrush;
			public readonly Brush ComplBrush;
			public readonly Brush GcBrushDim;

			public BmpBrushes()
			{
				GrayBrushes = new SolidBrush[256];
				GrayPens = new Pen[256];
				PolyNBrush = new SolidBrush(Color.Blue);
				GcBrush = new SolidBrush(Color.Black);
				ComplBrush = new SolidBrush(Color.DimGray);
				GcBrushDim = new SolidBrush(Color.DimGray);

				for (int i = 0; i < 256; i++)
				{
					Color c = Color.FromArgb(i, i, i);
					GrayBrushes[i] = new SolidBrush(c);
					GrayPens[i] = new Pen(c);
				}
			}

			public void Dispose()
			{
				foreach (SolidBrush brush in GrayBrushes)
				{
					brush.Dispose();
				}
				foreach (Pen pen in GrayPens)
				{
					pen.Dispose();
				}
				PolyNBrush.Dispose();
				GcBrush.Dispose();
				ComplBrush.Dispose();
				GcBrushDim.Dispose();
			}
		}
	}
}
