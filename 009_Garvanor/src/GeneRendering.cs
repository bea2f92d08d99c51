/*
 * Lays out a gene's exons along one pixel row, shortens long introns so that exons keep a readable
 * share of the width, and draws the result. ExonsToPixelIntervals uses
 * CalculateIntronsTrimmingLength to build ExonPixelInterval records, which pair each exon's
 * nucleotide span with a pixel span. The two Convert methods use those records to map positions in
 * either direction, interpolating linearly inside exons and introns. The renderers draw exon
 * rectangles, intron lines (slashed where an intron was trimmed) and chevron arrows. The generic
 * renderer maps every exon through a separately supplied pixel layout, such as one built over
 * GetPseudoExons output.
 */
using EvvoLia.Annotation;
using Qualara.Common;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Garvanor
{
	public static class GeneRendering
	{
		/// <summary>
		/// One exon after layout: its pixel span, its nucleotide Start and End as given, and
		/// whether the intron before it was drawn at the fixed trimmed length instead of its real
		/// length.
		/// </summary>
		public struct ExonPixelInterval
		{
			public DoubleLightInterval PixelInterval;
			public bool PreviousIntronIsTrimmed;
			public IntLightInterval NucInterval;
		}

		/// <summary>
		/// Returns false when no trimming is needed. Otherwise it outputs a length threshold and a
		/// fixed length, and every intron longer than maxUntrimmedIntronLen should be drawn as
		/// trimmedIntronLength, so that the drawn intron total comes down to about
		/// maxIntronsToExonsRate times the exon total.
		/// </summary>
		private static bool CalculateIntronsTrimmingLength(
			ICollection<Interval> exons,
			float maxIntronsToExonsRate,
			int minUntrimmedIntronLen,
			out int maxUntrimmedIntronLen,
			out int trimmedIntronLength)
		{
			maxUntrimmedIntronLen = int.MaxValue;
			trimmedIntronLength = 0;
			var introns = new List<int>();
			int totalExonsLength = 0;
			int totalIntronsLength = 0;
			int prevEnd = 0;
			bool isFirst = true;
			foreach (var exon in exons)
			{
				var exonLength = exon.Length;
				totalExonsLength += exonLength;
				if (isFirst)
					isFirst = false;
				else
				{
					// The intron is the gap between the previous exon's End and this exon's Start,
					// excluding both ends. Abs lets it work for either direction, and Max clamps
					// touching or overlapping exons to 0.
					var intronLen = Math.Max(0, Math.Abs(exon.Start - prevEnd) - 1);
					introns.Add(intronLen);
					totalIntronsLength += intronLen;
				}
				prevEnd = exon.End;
			}
			if (totalExonsLength == 0)
				return false;
			var intronsToExonsRate = totalIntronsLength / (float)totalExonsLength;
			if (intronsToExonsRate <= maxIntronsToExonsRate)
				return false;
			// The intron length in excess of the allowed rate. For exons totalling 200 and introns
			// 400, 50 and 20 (470), the rate is 2.35 and this is about 470 - 0.7*200 = 330.
			int intronLengthToTrim = (int)Math.Floor((intronsToExonsRate - maxIntronsToExonsRate) * totalExonsLength);
			// Descending order, so the longest introns are the first to be replaced.
			introns.Sort((i1, i2) => i2 - i1);
			int sumTrimmedIntronsLens = 0;
			int countTrimmedIntrons = 0;
			bool success = false;
			// Stops one short of the end because introns[i + 1] is read below.
			for (int i = 0; i < introns.Count - 1; i++)
			{
				var intronLen = introns[i];
				if (intronLen < minUntrimmedIntronLen)
				{
					maxUntrimmedIntronLen = minUntrimmedIntronLen;
					trimmedIntronLength = minUntrimmedIntronLen;
					success = true;
					break;
				}
				sumTrimmedIntronsLens += intronLen;
				countTrimmedIntrons++;
				if (sumTrimmedIntronsLens > intronLengthToTrim)
				{
					// Spreads what is left of the summed longest introns evenly over them. In the
					// example, 400 > 330 gives about 70, which exceeds the next intron (50), so
					// introns above 50 become about 70 and the drawn total is 70+50+20 = 140.
					trimmedIntronLength = (sumTrimmedIntronsLens - intronLengthToTrim) / countTrimmedIntrons;
					var nextLen = introns[i + 1];
					if (trimmedIntronLength > nextLen)
					{
						maxUntrimmedIntronLen = nextLen;
						success = true;
						break;
					}
				}
			}
			if (!success)
			{
				// No threshold worked, so every intron longer than 0 gets the same averaged
				// length.
				trimmedIntronLength = (introns.Sum() - intronLengthToTrim) / introns.Count;
				maxUntrimmedIntronLen = 0;
			}
			return true;
		}

		public static IList<ExonPixelInterval> ExonsToPixelIntervals(
			ICollection<Interval> exons,
			int x,
			int width)
		{
			if (width <= 0 || exons.Count == 0)
				return new ExonPixelInterval[0];
			int intronMaxFixedLength = 0;
			int maxUntrimmedIntronLength = int.MaxValue;
			// Trims only when each exon and intron slot would get more than one pixel. For 3 exons
			// there are 5 slots: width 10 gives 10/5 = 2 and trims, while width 9 gives 1 and
			// keeps real intron lengths.
			if (width / (2 * exons.Count - 1) > 1)
				CalculateIntronsTrimmingLength(exons, 0.7f, 0, out maxUntrimmedIntronLength, out intronMaxFixedLength);

			int totalLen = 0;
			int sumIntronsLen = 0;
			int prevEnd = 0;
			bool isFirst = true;
			foreach (var exon in exons)
			{
				totalLen += exon.Length;
				if (isFirst)
					isFirst = false;
				else
				{
					var intronLen = Math.Max(0, Math.Abs(exon.Start - prevEnd) - 1);
					// Sums intron lengths as they will be drawn, so onePtLen below makes exons and
					// drawn introns fill exactly width pixels.
					sumIntronsLen += intronLen > maxUntrimmedIntronLength ? intronMaxFixedLength : intronLen;
				}
				prevEnd = exon.End;
			}
			// Pixels per nucleotide. For example, width 300 over 150 drawn nucleotides gives 2.0.
			double onePtLen = (double)width / (totalLen + sumIntronsLen);

			var exonPixelIntervals = new List<ExonPixelInterval>(exons.Count);
			double xPos = x;
			prevEnd = 0;
			isFirst = true;
			foreach (var exon in exons)
			{
				int intronLen = isFirst ? 0 : Math.Abs(prevEnd - exon.Start) - 1;
				var fixedIntervalLength = intronLen > maxUntrimmedIntronLength;
				if (fixedIntervalLength)
					intronLen = intronMaxFixedLength;
				// Exons are laid left to right from x in collection order, each one after its
				// preceding intron. The order of the input therefore fixes the pixel order.
				var startX = xPos + intronLen * onePtLen;
				var endX = startX + exon.Length * onePtLen;
				exonPixelIntervals.Add(new ExonPixelInterval
				{
					PixelInterval = new DoubleLightInterval(startX, endX),
					PreviousIntronIsTrimmed = fixedIntervalLength,
					NucInterval = new IntLightInterval(exon.Start, exon.End),
				});
				prevEnd = exon.End;
				xPos = endX;
				isFirst = false;
			}
			return exonPixelIntervals;
		}

		/// <summary>
		/// Finds the exon containing nucPos, or the intron before an exon, by comparing in the
		/// direction of the first interval. Inside an exon it interpolates across the exon's
		/// pixels. Positions before the first exon or after the last are extrapolated from that
		/// exon.
		/// </summary>
		public static double ConvertNucPositionToPixel([NotNull] IList<ExonPixelInterval> exonPixelIntervals, int nucPos)
		{
			var index = 0;
			int dir = 0;
			bool byIntron = false;
			foreach (var exonPixelInterval in exonPixelIntervals)
			{
				if (dir == 0)
					dir = exonPixelInterval.NucInterval.IsDir ? 1: -1;
				var d = (nucPos - exonPixelInterval.NucInterval.Start) * dir;
				if (d < 0)
				{
					if (index > 0)
					{
						byIntron = true;
						index--;
					}
					break;
				}
				d = (nucPos - exonPixelInterval.NucInterval.End) * dir;
				if (d <= 0)
					break;
				index++;
			}
			if (index == exonPixelIntervals.Count)
				index--;
			ExonPixelInterval exPix = exonPixelIntervals[index];
			if (byIntron)
			{
				ExonPixelInterval nextExPix = exonPixelIntervals[index + 1];
				// Linear position within the intron's pixel gap, capped at the next exon's start.
				// With End 100 at pixel 50 and the next Start 111 at pixel 60, intronWidth is 10;
				// nucPos 105 gives d = 6 and pixel 56.
				var d = (nucPos - exPix.NucInterval.End + dir) * dir;
				var widthPix = nextExPix.PixelInterval.Start - exPix.PixelInterval.End;
				var intronWidth = Math.Abs(nextExPix.NucInterval.Start - exPix.NucInterval.End) - 1;
				return Math.Min(exPix.PixelInterval.End + (long)d * widthPix / intronWidth, nextExPix.PixelInterval.Start);
			}
			if (nucPos == exPix.NucInterval.End)
				return exPix.PixelInterval.End;
			else
			{
				var d = (nucPos - exPix.NucInterval.Start) * dir;
				return exPix.PixelInterval.Start + (long)d * exPix.PixelInterval.Length / exPix.NucInterval.Length;
			}
		}

		/// <summary>
		/// The inverse of ConvertNucPositionToPixel. It locates the exon or intron under x and
		/// converts pixels back to nucleotides, truncating toward zero.
		/// </summary>
		public static int ConvertPixelToNucPosition([NotNull] IList<ExonPixelInterval> exonPixelIntervals, int x)
		{
			var index = 0;
			bool byIntron = false;
			foreach (var exonPixelInterval in exonPixelIntervals)
			{
				if (x < exonPixelInterval.PixelInterval.Start)
				{
					if (index > 0)
					{
						byIntron = true;
						index--;
					}
					break;
				}
				if (x <= exonPixelInterval.PixelInterval.End)
					break;
				index++;
			}
			if (index == exonPixelIntervals.Count)
				index--;
			int dir = exonPixelIntervals.First().NucInterval.IsDir ? 1 : -1;
			ExonPixelInterval exPix = exonPixelIntervals[index];
			if (byIntron)
			{
				ExonPixelInterval nextExPix = exonPixelIntervals[index + 1];
				var widthPix = nextExPix.PixelInterval.Start - exPix.PixelInterval.End;
				var intronWidth = Math.Abs(nextExPix.NucInterval.Start - exPix.NucInterval.End) - 1;
				var pixelInNucl = (float)widthPix / intronWidth;
				// Using the same layout, x = 55 gives pixelInNucl 1 and relativePos 4, so the
				// result is 100 + 1*(1+4) = 105.
				var relativePos = (int)(((x - (exPix.PixelInterval.End + 1)) / pixelInNucl));
				return dir * (1 + relativePos) + exPix.NucInterval.End;
			}
			else
			{
				var pixelInNucl = (float)exPix.PixelInterval.Length / exPix.NucInterval.Length;
				var relativePos = (int)((x - exPix.PixelInterval.Start) / pixelInNucl);
				return dir * relativePos + exPix.NucInterval.Start;
			}
		}

		public static void RenderConnectedExons(
			[NotNull] GraphicsDX gdx,
			int y,
			int height,
			[NotNull] ICollection<ExonPixelInterval> exonPixelIntervals,
			ORI arrowDirectionInRects = ORI.NO,
			IPenDX arrowsPen = null)
		{
			var rects = new Rectangle[exonPixelIntervals.Count];
			// DrawLines draws each consecutive pair of points as a separate segment, so every list
			// here holds pairs.
			var linePoints = new List<PointF>(exonPixelIntervals.Count  *3); // each couple of points - one chunk of connected exon-intron chain
			var arrowsPoints = new List<PointF>(exonPixelIntervals.Count * 4);
			int mid = y + height / 2;
			int halfHeight = height / 2;
			var index = 0;
			var prevX = 0;
			foreach (var exPix in exonPixelIntervals)
			{
				var interval = exPix.PixelInterval;
				var left = interval.Start;
				rects[index] = Rectangle.FromLTRB((int)left, y, (int)interval.End, y + height);

				// arrows
				if (arrowDirectionInRects != ORI.NO && halfHeight > 0)
				{
					int startWithOfset = 1;
					var arrowSign = arrowDirectionInRects == ORI.OPP ? -halfHeight : halfHeight;
					// Places a chevron every 2*halfHeight pixels inside the exon and stops half a
					// height before its end. Each chevron is two segments, meeting at x on the
					// midline, with arms at x + arrowSign, so OPP flips the side the arms open
					// toward and starts from the right edge.
					for (; startWithOfset < interval.Length - halfHeight; startWithOfset += 2 * halfHeight)
					{
						var x = arrowDirectionInRects == ORI.OPP ? (int)(left + interval.Length) - startWithOfset : (int)left + startWithOfset;
						arrowsPoints.Add(new PointF(x + arrowSign, mid - halfHeight));
						arrowsPoints.Add(new PointF(x, mid));
						arrowsPoints.Add(new PointF(x, mid));
						arrowsPoints.Add(new PointF(x + arrowSign, mid + halfHeight));
					}
				}
				// intron line
				if (index > 0)
				{
					if (exPix.PreviousIntronIsTrimmed)
						linePoints.AddRange(ProducePointsToRenderSlashedLine(prevX, (int)left, mid, 6));
					else
					{
						linePoints.Add(new PointF(prevX, mid));
						linePoints.Add(new PointF((int)left, mid));
					}
				}
				index++;
				prevX = (int)interval.End;
			}
			// Lines go first so that filled exon rectangles paint over their ends. Arrows go last
			// so they stay visible on top of the fill.
			gdx.DrawLines(linePoints.ToArray());
			gdx.FillRectangles(rects, -1);
			gdx.DrawRectangles(rects);
			IPenDX prevPen = null;
			if (arrowsPen != null)
			{
				// The arrow pen is swapped in only for the arrows and the previous pen is put back
				// afterwards.
				prevPen = gdx.Pen;
				gdx.Pen = arrowsPen;
			}
			
			gdx.DrawLines(arrowsPoints.ToArray());
			if (prevPen != null)
				gdx.Pen = prevPen;
		}

		/// <summary>
		/// Returns the first record whose nucleotide interval contains nuc, or null if none does.
		/// </summary>
		public static ExonPixelInterval? GetExonPixelIntervalByNuc([NotNull] ICollection<ExonPixelInterval> exonPixelIntervals, int nuc)
		{
			foreach (var exPix in exonPixelIntervals)
			{
				var interval = exPix.NucInterval;
				if (interval.Contains(nuc))
					return exPix;
			}
			return null;
		}

		/// <summary>
		/// Extended version - supports also pseudo exons to render the whole gene.
		/// </summary>
		public static void RenderConnectedExons<T>(
			[NotNull] GraphicsDX gdx,
			int y,
			int width,
			int height,
			[NotNull] ICollection<T> exonNucIntervals,
			ICollection<T> exonPixelIntervalsMain,
			IList<ExonPixelInterval> exonPseudoPixelIntervals,
			IPenDX pen,
			IBrushDX exonBrush,
			IBrushDX highlightedBrush,
			IBrushDX backgroundBrush,
			IBrushDX highlightedExonBrush,
			IPenDX highlightedExonPen,
			ORI arrowDirectionInRects,
			bool highlightGene,
			bool drawBackground,
			int mouseNucPos)
			where T: Interval
		{
			// Each main exon keeps its own slot, found by index, and slots never filled stay as
			// empty rectangles.
			var rects = new Rectangle[exonNucIntervals.Count + 2];
			var hrects = new List<Rectangle>();
			var linePoints = new List<PointF>(exonNucIntervals.Count * 3); // each couple of points - one chunk of connected exon-intron chain
			var arrowsPoints = new List<PointF>(exonNucIntervals.Count * 4);
			int mid = y + height / 2;
			int halfHeight = height / 2;
			int index = 0;
			int prevX = 0;
			int prevNucEnd = 0;
			var minX = double.MaxValue;
			var maxX = double.MinValue;
			var hmRects = new List<Rectangle>();
			// Every position goes through the pseudo layout, so exons that are not in that layout
			// still land at consistent pixels.
			var mousePx = (int)ConvertNucPositionToPixel(exonPseudoPixelIntervals, mouseNucPos);
			foreach (var exon in exonNucIntervals)
			{
				var leftD = ConvertNucPositionToPixel(exonPseudoPixelIntervals, exon.Start);
				var rightD = ConvertNucPositionToPixel(exonPseudoPixelIntervals, exon.End);
				minX = Math.Min(leftD, minX);
				maxX = Math.Max(rightD, maxX);
				var rPx = new IntervalD(leftD, rightD);
				var left = rPx.Start;
				// Exons ending at or left of pixel 0 are skipped for drawing, but prevX and index
				// still advance.
				if (exon.Contains(mouseNucPos) && rPx.End > 0d)
					hmRects.Add(Rectangle.FromLTRB((int)left, y - 1, (int)rPx.End, y + height + 1));
				// Exons outside exonPixelIntervalsMain are drawn separately with highlightedBrush.
				if (exonPixelIntervalsMain.Contains(exon))
				{
					if (rPx.End > 0d)
						rects[index] = Rectangle.FromLTRB((int)left, y, (int)rPx.End, y + height);
				}
				else
				{
					if (rPx.End > 0d)
						hrects.Add(Rectangle.FromLTRB((int)left, y, (int)rPx.End, y + height));
				}

				// arrows
				if (rPx.End > 0d && arrowDirectionInRects != ORI.NO && halfHeight > 0)
				{
					int startWithOfset = 1;
					var arrowSign = arrowDirectionInRects == ORI.OPP ? -halfHeight : halfHeight;
					for (; startWithOfset < rPx.Length - halfHeight; startWithOfset += 2 * halfHeight)
					{
						var x = arrowDirectionInRects == ORI.OPP ? (int)(left + rPx.Length) - startWithOfset : (int)left + startWithOfset;
						// Clips arrows to the drawable width.
						if (x > 0 && x + arrowSign < width)
						{
							arrowsPoints.Add(new PointF(x + arrowSign, mid - halfHeight));
							arrowsPoints.Add(new PointF(x, mid));
							arrowsPoints.Add(new PointF(x, mid));
							arrowsPoints.Add(new PointF(x + arrowSign, mid + halfHeight));
						}
					}
				}
				// intron line
				if (rPx.End > 0d && index > 0)
				{
					var isTrimmed = false;
					var isThisPixelIntervar = false;
					// Looks for a trimmed intron between the pseudo interval holding the previous
					// exon's end and the one holding this exon. If a single pseudo interval holds
					// both, no intron lies between them and the line stays plain.
					foreach (var ePi in exonPseudoPixelIntervals)
					{
						if (!isThisPixelIntervar)
						{
							isThisPixelIntervar = ePi.NucInterval.Contains(prevNucEnd);
							if (ePi.NucInterval.Contains(exon))
								break;
							continue;
						}
						if (ePi.PreviousIntronIsTrimmed)
						{
							isTrimmed = true;
							break;
						}
						if (ePi.NucInterval.Contains(exon))
							break;
					}

					if (isTrimmed)
						linePoints.AddRange(ProducePointsToRenderSlashedLine(prevX, (int)left, mid, 6));
					else
					{
						linePoints.Add(new PointF(prevX, mid));
						linePoints.Add(new PointF((int)left, mid));
					}
					// When the mouse pixel falls on this intron line, a thin highlight band is
					// added around it.
					if (prevX < mousePx && mousePx < (int)left && rPx.End > 0d)
						hmRects.Add(Rectangle.FromLTRB(prevX, mid - 1, (int)left, mid + 1));
				}
				index++;
				prevX = (int)rPx.End;
				prevNucEnd = exon.End;
			}
			// The background is drawn first so that everything else lies on top of it.
			if (drawBackground && highlightGene)
			{
				int backOffset = 4;
				gdx.Pen = pen;
				gdx.Brush = backgroundBrush;
				
				gdx.FillRectangle(Rectangle.FromLTRB((int)minX, y - backOffset, (int)maxX, y + height + backOffset));
			}
			if (hmRects.Any())
			{
				gdx.Pen = highlightedExonPen;
				gdx.Brush = highlightedExonBrush;
				gdx.DrawRectangles(hmRects.ToArray());
			}
			if (hrects.Any())
			{
				gdx.Pen = pen;
				gdx.Brush = highlightedBrush;
				gdx.FillRectangles(hrects.ToArray(), -1);
				gdx.DrawRectangles(hrects.ToArray());
			}
			gdx.Pen = pen;
			gdx.Brush = exonBrush;
			gdx.DrawLines(linePoints.ToArray());
			gdx.FillRectangles(rects, -1);
			gdx.DrawRectangles(rects);
			gdx.DrawLines(arrowsPoints.ToArray());
		}

		/// <summary>
		/// Returns segment pairs for an intron line with a small central gap. When the line is long
		/// enough, two parallel slashes are drawn in that gap.
		/// </summary>
		public static IList<PointF> ProducePointsToRenderSlashedLine(int left, int right, int lineY, int slashesHeight)
		{
			var res = new List<PointF>();
			var cDelta = right - left;
			int len = Math.Abs(cDelta);
			int dirCoeff = cDelta > 0 ? 1 : -1;
			const int slashesWidth = 4;

			// draw intron line with a middle gap for slashes
			bool isShort = len >= slashesWidth + 4;
			int widthRemoved = slashesWidth;
			if (!isShort)
				widthRemoved = 1;
			// For left 10 and right 30, len is 20 and half is 8, giving segments 10–18 and 22–30.
			// With slashesHeight 6, the slashes run from (15, y+3) to (21, y-3) and from (19, y+3)
			// to (25, y-3).
			var lineHalfHideLen = (len - widthRemoved) / 2;
			res.Add(new PointF(left, lineY));
			res.Add(new PointF(left + lineHalfHideLen * dirCoeff, lineY));
			res.Add(new PointF(right - lineHalfHideLen * dirCoeff, lineY));
			res.Add(new PointF(right, lineY));

			// render slashes, if necessary
			if (isShort)
			{
				var halfSlashesBaseLen = Math.Max(1, slashesHeight / 2);
				var halfSlashesHeight = Math.Max(1, slashesHeight / 2);
				var slashMidX = left + (len - widthRemoved) / 2 * dirCoeff;
				res.Add(new PointF(slashMidX - halfSlashesBaseLen, lineY + halfSlashesHeight));
				res.Add(new PointF(slashMidX + halfSlashesBaseLen, lineY - halfSlashesHeight));
				
				slashMidX = left + (len + widthRemoved) / 2 * dirCoeff;
				res.Add(new PointF(slashMidX - halfSlashesBaseLen, lineY + halfSlashesHeight));
				res.Add(new PointF(slashMidX + halfSlashesBaseLen, lineY - halfSlashesHeight));
			}
			return res;
		}

		/// <summary>
		/// Closed-interval overlap that also counts touching ends, so [1,5] and [5,9] cross.
		/// </summary>
		public static bool IsCrossing(ILightInterval<int> iv1, ILightInterval<int> iv2)
		{
			return iv1.Left <= iv2.Right && !(iv2.Left > iv1.Right);
		}

		/// <summary>
		/// The smallest interval covering both inputs.
		/// </summary>
		private static Interval GetUnionIntervals(Interval iv1, Interval iv2)
		{
			return new Interval(Math.Min(iv1.Left, iv2.Left), Math.Max(iv1.Right, iv2.Right));
		}

		/// <summary>
		/// Merges overlapping or touching exons into disjoint pseudo exons, sorted by Left. For
		/// example, [10,20], [15,30] and [40,50] become [10,30] and [40,50]. When direction is
		/// false, each result is built with Right passed first. Empty input gives an empty list.
		/// </summary>
		public static IList<Interval> GetPseudoExons(IEnumerable<Exon> exons, bool direction)
		{
			var exList = new List<Interval>();
			foreach (var exon in exons)
				exList.Add(exon);
			var res = new List<Interval>();
			if (!exList.Any())
				return res;
			exList.Sort((g1, g2) => g1.Left - g2.Left);
			var hasPrev = false;
			var prev = new Interval();
			for (var i = 0; i < exList.Count; i++)
			{
				var ex = exList[i];
				if (!hasPrev)
				{
					// Cloning keeps later merges from altering the caller's exon objects.
					prev = (Interval)ex.Clone();
					hasPrev = true;
				}
				else if (IsCrossing(prev, ex))
					prev = GetUnionIntervals(prev, ex);
				else
				{
					if (direction)
						res.Add(new Interval(prev.Left, prev.Right));
					else
						res.Add(new Interval(prev.Right, prev.Left));
					prev = (Interval)ex.Clone();
				}
			}
			if (direction)
				res.Add(new Interval(prev.Left, prev.Right));
			else
				res.Add(new Interval(prev.Right, prev.Left));

			return res;
		}
	}
}
