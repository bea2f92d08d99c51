/*
 * Turns decoded SNP lanes into bitmap columns for one chromosome and computes a distance score for
 * the lane. CalcAndRenderSnps is the main entry point. It reads the lane and parent SNP sequences
 * under the model locks, then either builds a sliding-window histogram (CalcHistogram, then
 * RenderSnpHistogram) or paints coloured lines for each pixel row (PaintSnps). Both paths validate
 * their input and then run the same lazy pipeline in AssembleSnpQuery, where AssignSnpColors
 * writes each SNP's ColorType for the later steps to read. Bitmap rows stand for chromosome
 * positions, and every position-matching step expects the SNPs and the parent streams to arrive in
 * ascending position order.
 */
namespace Garvanor.Tiles.Snp {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Diagnostics;
	using System.Linq;
	
	using Qualara.Common;
	using Qualara.Threading;
	using NorveRel;
	using static NorveRel.CommonModels.Snps;
	using NorveRel.QuantModels;
	using NorveRel.SnpModels;
	using NorveRel.Snp;
	using Qualara.Db;
	using Garvanor.Tracks.Snp;
	using Garvanor.Tracks;

	public static class SnpRenderUtils {
		/// <summary>
		/// Smallest sliding-window length in scored SNPs. It is also the divisor that turns the
		/// window length into the threshold used when there is no gradient.
		/// </summary>
		private const int MIN_WINDOW_SIZE = 15;
		/// <summary>
		/// When the gap between consecutive scored SNPs is larger than this percentage of the
		/// chromosome length, the sliding window restarts.
		/// </summary>
		private const int MAX_SNP_DISTANCE_PERCENT = 20;

		/// <summary>
		/// Returns the positions where the lanes differ. A position is added when at least one lane
		/// has no SNP there, or when the SNPs at that position are not all equal.
		/// </summary>
		public static IList<int> FindNonIdenticalSnpPositions(IEnumerable<KeyValuePair<NumId, IList<SnpModel>>> snpLanes, int numLanes) {
			if (numLanes == 1) {
				// With a single lane there is nothing to compare, so every SNP position of that
				// lane is returned.
				return snpLanes.First().Value.Select(snp => snp.Pos).ToList();
			}

			List<int> posList = new();
			KeyValuePair<int, IList<SnpModel>> entry;
			SnpModel[] snps;
			SnpModel first;
			bool isIdentical;

			// Each combined entry is used as a position paired with the SNPs that the lanes hold
			// at that position.
			foreach (KeyValuePair<int, IList<SnpModel>> e in QuantUtils.CombineQuantNucs(snpLanes.Select(l => l.Value.Select(s => new KeyValuePair<int, SnpModel>(s.Pos, s))).ToList())) {
				entry = e;
				snps = entry.Value.ToArray();

				// A position is skipped only when its SNP count equals numLanes and every SNP
				// equals the first one.
				if (snps.Length == numLanes) {
					first = snps[0];
					isIdentical = true;

					for (int i = 1; i < snps.Length; i++) {
						if (!first.Equals(snps[i])) {
							isIdentical = false;
							break;
						}
					}

					if (isIdentical) {
						continue;
					}
				}

				posList.Add(entry.Key);
			}

			return posList;
		}

		/// <summary>
		/// Builds one bin per pixel row from a rolling sum of SNP scores, where reference counts -1
		/// and anti-reference counts +1. Rows with no scored SNPs become empty bins, and maxDensity
		/// records the busiest row.
		/// </summary>
		public static SnpHistogram CalcHistogram(IEnumerable<SnpModel> snps, int chromLengthNucs, int numPixels, int numSnps, SnpRenderOptions options) {
			int pix = -1;
			int maxDensity = 0;
			int score = 0;
			List<SnpHistBin> scores = new();
			int pixSnps = 0;
			int threshold = -1;
			int totalSnps = 0;
			int blueSnps = 0;
			int redSnps = 0;
			bool isEnd = true;
			// For example, 30000 SNPs over 500 rows gives a window of 60. Sparse data keeps the
			// floor of 15.
			int windowSize = Math.Max(MIN_WINDOW_SIZE, numSnps / numPixels);
			int[] history = new int[windowSize];
			int i = 0;

			for (int j = 0; j < history.Length; j++) {
				history[j] = 0;
			}

			if (!options.UseGradient) {
				// Without a gradient, bins are reduced to -1, 0 or 1 against this value. A window
				// of 15 gives a threshold of 2, and a window of 60 gives 8.
				threshold = windowSize * 2 / MIN_WINDOW_SIZE;
			}

			int lastPixelPos = 0;
			int distThreshold = (int)((long)chromLengthNucs * MAX_SNP_DISTANCE_PERCENT / 100);

			// Only shown SNPs are read. Among them, only those for which GetSnpScore returns true
			// change the counts or the window.
			foreach (SnpModel snp in snps.Where(s => s.IsShown)) {
				int matchPos = snp.Pos;
				// The long cast keeps the product from overflowing. For example, position
				// 50,000,000 times 500 rows exceeds int range.
				int newPix = (int)((long)matchPos * numPixels / chromLengthNucs);

				// Runs once, on the first shown SNP even if that SNP is unscored. It adds empty
				// bins for rows 1 up to that SNP's row.
				if (isEnd) {
					isEnd = false;
					for (int p = 1; p < newPix; p++) {
						// Empty bins go first if chromosome start unused
						scores.Add(new SnpHistBin(p, 0, 0, 0));
					}
				}

				bool homcolor = GetSnpScore(snp.ColorType, out int linecolor);

				if (homcolor) {
					bool firstpos = false;
					if (pix < 0) {
						pix = newPix;
					} else if (newPix > pix) {
						// The finished row is emitted before the counters reset, so a bin holds
						// the score as it stood after the row's last SNP.
						if (pixSnps > 0) {
							scores.Add(CreateBin(pix, score, blueSnps, redSnps, threshold));
						}

						if (newPix > pix + 1) {
							for (int p = 1; p < (newPix - pix); p++) {
								// Empty bins go in between
								scores.Add(new SnpHistBin(pix + p, 0, 0, 0));
							}
						}

						if (pixSnps > maxDensity) {
							maxDensity = pixSnps;
						}

						pix = newPix;
						redSnps = blueSnps = pixSnps = 0;

						// After a long jump, the window is restarted so that scores from far away
						// do not colour the new region.
						if (matchPos - lastPixelPos > distThreshold) {
							firstpos = true;
						}
					}

					lastPixelPos = matchPos;
					totalSnps++;
					pixSnps++;

					if (linecolor < 0) {
						blueSnps++;
					} else {
						redSnps++;
					}

					if (firstpos) {
						// The window restarts holding only this SNP's score, and the next score
						// goes into slot 1.
						history[0] = score = linecolor;
						i = 1;
					} else {
						//remove last item from history
						score -= history[i];
						//add new matching item to history
						history[i] = linecolor;
						//add to score
						score += linecolor;
						// The buffer is circular, so score stays the sum of the last windowSize
						// scores.
						if (++i >= history.Length) {
							i = 0;
						}
					}
				}
			}

			if (pix > 0 && pixSnps > 0) {
				// Catch the last point
				scores.Add(CreateBin(pix, score, blueSnps, redSnps, threshold));

				if (pixSnps > maxDensity) {
					maxDensity = pixSnps;
				}

				// Trailing empty bins fill the rows up to numPixels - 1.
				for (int p = 1; p < numPixels - pix; p++) {
					// Empty bins go last if chromosome end unused
					scores.Add(new SnpHistBin(pix + p, 0, 0, 0));
				}
			}

			return new SnpHistogram(scores, maxDensity, windowSize, totalSnps);
		}

		/// <summary>
		/// Maps a colour type to -1 for reference and +1 for anti-reference and returns true for
		/// these two. Every other type gets 0 and returns false, which leaves it out of the
		/// histogram.
		/// </summary>
		public static bool GetSnpScore(byte colorType, out int score) {
			switch (colorType) {
				case ColorTypeReference:
					score = -1;
					return true;
				case ColorTypeAntiReference:
					score = 1;
					return true;
				case ColorTypeUnknown: // HomoZygous
					score = 0;
					return false;
				default:
					score = 0;
					return false;
			}
		}

		/// <summary>
		/// Writes ColorType into each element of the given array and returns that same array. In
		/// parent modes it merge-walks the parent streams forward, so both the lane and the parents
		/// must be sorted by position. Colour modes not listed here leave ColorType unchanged.
		/// </summary>
		public static SnpModel[] AssignSnpColors(SnpModel[] snps, IEnumerable<SnpModel> parent1, IEnumerable<SnpModel> parent2, SnpRenderOptions options) {
			if (snps == null) {
				return null;
			}

			ColorMode colorMode = options.ColorMode;
			SnpEnumeratorWrapper r1 = null, r2 = null;

			// The enumerators are moved to their first element so that Current is valid for
			// SkipToSnp. An empty parent sets IsEnd straight away.
			switch (colorMode) {
				case ColorMode.SelGenotype:
					r1 = new(parent1.GetEnumerator());
					_ = r1.MoveNext();
					break;
				case ColorMode.TwoParents:
					r1 = new(parent1.GetEnumerator());
					_ = r1.MoveNext();
					r2 = new(parent2.GetEnumerator());
					_ = r2.MoveNext();
					break;
			}

			SnpModel p1, p2;

			for (int i = 0; i < snps.Length; i++) {
				switch (colorMode) {
					case ColorMode.RefGenome:
						// Anything that is neither reference nor anti-reference is treated as
						// heterozygous.
						snps[i].ColorType = snps[i].IsReference ? ColorTypeReference : (snps[i].IsAntiReference ? ColorTypeAntiReference : ColorTypeHetero);
						break;
					case ColorMode.SelGenotype:
						p1 = SkipToSnp(r1, snps[i].Pos);
						// No parent SNP at this position gives unknown. Equal to the parent gives
						// reference, and different gives anti-reference.
						snps[i].ColorType = !p1.IsValid ? ColorTypeUnknown : (p1.Equals(snps[i]) ? ColorTypeReference : ColorTypeAntiReference);
						break;
					case ColorMode.TwoParents:
						p1 = SkipToSnp(r1, snps[i].Pos);
						p2 = SkipToSnp(r2, snps[i].Pos);

						if (p1.IsValid && p2.IsValid) {
							if (p1.Equals(snps[i])) {
								// A SNP matching both parents, or neither, is unknown. A SNP
								// matching only parent 1 is reference, and one matching only
								// parent 2 is anti-reference.
								snps[i].ColorType = (p2.Equals(snps[i]) ? ColorTypeUnknown : ColorTypeReference);
							} else {
								snps[i].ColorType = (p2.Equals(snps[i]) ? ColorTypeAntiReference : ColorTypeUnknown);
							}
						} else {
							snps[i].ColorType = ColorTypeUnknown;
						}
						break;
				}
			}

			return snps;
		}

		/// <summary>
		/// Counts are updated lazily as each SNP is pulled through. The score and total reflect
		/// only what consumers have enumerated, and include SNPs that later filters drop.
		/// </summary>
		public static IEnumerable<SnpModel> UpdateSnpDistance(IEnumerable<SnpModel> snps, SnpDistanceScore distance) {
			if (snps == null) {
				yield break;
			}

			foreach (SnpModel snp in snps) {
				switch (snp.ColorType) {
					case ColorTypeReference:
						distance.Score--;
						distance.Total++;
						break;
					case ColorTypeAntiReference:
						distance.Score++;
						distance.Total++;
						break;
				}

				yield return snp;
			}
		}

		/// <summary>
		/// Keeps only shown SNPs. It also drops reference-coloured SNPs when HideReference is set,
		/// except on the parent 1 lane, which would otherwise lose most of its SNPs.
		/// </summary>
		public static IEnumerable<SnpModel> FilterHiddenSnps(IEnumerable<SnpModel> snps, SnpRenderOptions options, bool laneIsParent1) {
			if (snps == null) {
				return null;
			}

			var snpQuery = snps.Where(snp => snp.IsShown);

			if (options.HideReference && !laneIsParent1) {
				return FilterReferenceSnps(snpQuery);
			}

			return snpQuery;
		}


		/// <summary>
		/// Because this is an iterator, the input is read into an array only when enumeration
		/// starts. Dropped SNPs also have IsShown set to false.
		/// </summary>
		private static IEnumerable<SnpModel> FilterReferenceSnps(IEnumerable<SnpModel> snps) {
			SnpModel[] snpsArr = snps.ToArray();
			for (int i = 0; i < snpsArr.Length; i++) {
				if (snpsArr[i].ColorType == ColorTypeReference) {
					snpsArr[i].IsShown = false;
					continue;
				} else {
					yield return snpsArr[i];
				}
			}
		}

		/// <summary>
		/// Moves the parent stream forward past invalid SNPs and lower positions. It returns the
		/// SNP at pos, or an invalid SnpModel(-1) when that position is absent or the stream has
		/// ended.
		/// </summary>
		private static SnpModel SkipToSnp(SnpEnumeratorWrapper stream, int pos) {
			if (stream.IsEnd) {
				return new SnpModel(-1);
			}

			while (!stream.Current.IsValid || stream.Current.Pos < pos) {
				if (!stream.MoveNext()) {
					return new SnpModel(-1);
				}
			}

			// A match is not consumed, so a second lane SNP at the same position finds the same
			// parent SNP again.
			return (stream.Current.Pos == pos) ? stream.Current : new SnpModel(-1);
		}

		/// <summary>
		/// With threshold 2, a score of 3 gives 1, a score of -3 gives -1, and a score of -2 gives
		/// 0. A negative threshold (gradient mode) keeps the raw score.
		/// </summary>
		private static SnpHistBin CreateBin(int pos, int score, int blue, int red, int threshold) {
			if (threshold < 0) {
				return new SnpHistBin(pos, score, blue, red);
			}

			if (score > 0) {
				return new SnpHistBin(pos, score > threshold ? 1 : 0, blue, red);
			}

			return new SnpHistBin(pos, score < -threshold ? -1 : 0, blue, red);
		}

		/// <summary>
		/// Decodes the tiles lazily and in list order, joining their SNPs into a single sequence.
		/// </summary>
		public static IEnumerable<SnpModel> DecomressSnps(IList<SnpTile> tiles) {
			return tiles.SelectMany(t => SnpDao.DecodeSnpTileAsStream(t, null));
		}

		/// <summary>
		/// Paints each bin as a horizontal band from the previous bin's row down to its own row.
		/// Colour comes from the score and opacity from the density. A gloss, an edge shade, a
		/// centre line and an outline are drawn on top.
		/// </summary>
		public static void RenderSnpHistogram(Bitmap bmp, SnpHistogram histogram, SnpRenderOptions options, int padding) {
			int maxDensity = histogram.MaxDensity;
			if (histogram.ScoreByPos.Count < 1) {
				return;
			}

			// maxScore can be 0 when every bin scores 0, and the gradient divisions below are then
			// skipped.
			int maxScore = histogram.ScoreByPos.Select(b => Math.Abs(b.Score)).Max();
			int startx = padding, stopx = Math.Max(startx + 1, bmp.Width - padding);
			int width = Math.Max(1, bmp.Width - (padding * 2));
			int curPos = 0;
			Point start = new(startx, 0), stop = new(stopx, 0);
			Color clr = Color.Empty, clr2 = Color.Empty;

			using (Graphics g = Graphics.FromImage(bmp)) {
				foreach (SnpHistBin bin in histogram.ScoreByPos) {
					// The band covers rows curPos through bin.Pos, so rows with no bin of their
					// own take the next bin's colour.
					int height = bin.Pos - curPos + 1, redVal, blueVal, alpha;

					if (options.UseGradient) {
						if (bin.Score < 0) {
							// Negative scores keep full blue, and red fades as the score nears
							// -maxScore. For example, with maxScore 10 and score -4, redVal is
							// 255*6/10 = 153.
							redVal = bin.Red > 0 ? 255 * (maxScore + bin.Score) / maxScore : 0;
							blueVal = 255;
						} else {
							redVal = 255;
							blueVal = bin.Blue > 0 ? (maxScore > 0 ? 255 * (maxScore - bin.Score) / maxScore : 255) : 0;
						}
						// Opacity scales with the bin's count relative to the densest row.
						alpha = maxDensity > 0 ? 255 * bin.Count / maxDensity : 0;
					} else if (bin.Score < 0) {
						redVal = 0;
						blueVal = 255;
						alpha = 255;
					} else if (bin.Score > 0) {
						redVal = 255;
						blueVal = 0;
						alpha = 255;
					} else {
						alpha = blueVal = redVal = 0;
					}

					clr = Color.FromArgb(Math.Min(255, alpha), redVal, 0, blueVal);
					// The second gradient stop is a darker version at 70% of each channel, with
					// alpha raised by the same factor and capped at 255.
					clr2 = Color.FromArgb((int)Math.Min(255f, alpha / 0.7f), (int)(redVal * 0.7f), 0, (int)(blueVal * 0.7f));
					using LinearGradientBrush brush = new(start, stop, clr, clr2);
					// TileFlipX mirrors the gradient outside the start and stop x range, so no
					// hard seam appears at the padding.
					brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;
					g.FillRectangle(brush, padding, curPos, width, height);
					curPos = bin.Pos;
				}

				// Any row left below the last bin is filled with the colours of the last bin.
				if (!clr.IsEmpty) {
					using LinearGradientBrush brush = new(start, stop, clr, clr2);
					brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;
					g.FillRectangle(brush, padding, curPos, width, bmp.Height - curPos + 1);
				}

				// Gloss
				float hwidth;
				Rectangle rect;
				// Centre line x position, kept 3 pixels left of the true centre.
				hwidth = bmp.Width / 2 - 3;
				rect = new Rectangle(padding + 1, 0, Math.Max(1, (bmp.Width / 2) - padding + 2), bmp.Height);
				using (LinearGradientBrush brush = new(rect, Color.FromArgb(128, Color.White), Color.FromArgb(40, Color.White), LinearGradientMode.Horizontal)) {
					brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;
					g.FillRectangle(brush, rect);
				}

				// A 2-pixel dark strip at the right edge shades the column.
				rect = new Rectangle(stopx - 2, 0, 2, bmp.Height);
				using (LinearGradientBrush brush = new(rect, Color.FromArgb(32, Color.Black), Color.FromArgb(128, Color.Black), LinearGradientMode.Horizontal)) {
					g.FillRectangle(brush, rect);
				}

				// Center Line
				using (Pen linePen = new(Controls.NGS.SnpLaneElement.HIGHLIGHT_COLOR)) {
					g.DrawLine(linePen, hwidth, 0, hwidth, bmp.Height);
				}

				// Outline
				g.DrawRectangle(Pens.Gray, padding, 0, width, bmp.Height);
			}
		}

		/// <summary>
		/// Returns false and logs a message when the lane SNPs are missing, or when a parent that
		/// the colour mode needs is missing. Callers turn this into a NaN distance.
		/// </summary>
		private static bool ValidateSnps(IEnumerable<SnpModel> snps, IEnumerable<SnpModel> parent1Snps, IEnumerable<SnpModel> parent2Snps, SnpRenderOptions options) {
			// Validate the input
			if (snps == null) {
				Trace.TraceError("Missing chunks for lane");
				return false;
			} else {
				switch (options.ColorMode) {
					case ColorMode.SelGenotype:
						if (parent1Snps == null) {
							Trace.TraceWarning("Missing chunks for snp reference {0}", options.Parent1Id);
							return false;
						}
						break;
					case ColorMode.TwoParents:
						if (parent1Snps == null) {
							Trace.TraceWarning("Missing chunks for parent1 {0}", options.Parent1Id);
							return false;
						}
						if (parent2Snps == null) {
							Trace.TraceWarning("Missing chunks for parent2 {0}", options.Parent2Id);
							return false;
						}
						break;
				}
			}

			return true;
		}

		/// <summary>
		/// Order matters here. Colours must be assigned before the distance count and the reference
		/// filter read ColorType. distanceScore fills only while the returned sequence is
		/// enumerated.
		/// </summary>
		private static IEnumerable<SnpModel> AssembleSnpQuery(IEnumerable<SnpModel> snps, IEnumerable<SnpModel> parent1Snps, IEnumerable<SnpModel> parent2Snps, IEnumerable<int> variantSnpPositions, SnpRenderOptions options, bool laneIsParent1, out SnpDistanceScore distanceScore) {
			distanceScore = new();

			// ToArray decodes every lane tile at this point, because colouring works on the array
			// in place.
			snps = SnpRenderUtils.AssignSnpColors(snps.ToArray(), parent1Snps, parent2Snps, options);
			snps = SnpRenderUtils.UpdateSnpDistance(snps, distanceScore);
			if (options.VariantsOnly) {
				snps = FilterSnpsByPosition(snps, variantSnpPositions);
			}
			snps = SnpRenderUtils.FilterHiddenSnps(snps, options, laneIsParent1);

			return snps;
		}

		/// <summary>
		/// Returns NaN when validation fails. Otherwise it returns the distance read after the
		/// histogram has consumed the pipeline.
		/// </summary>
		public static float CalcAndRenderSnpHistogram(IEnumerable<SnpModel> snps, IEnumerable<SnpModel> parent1Snps, IEnumerable<SnpModel> parent2Snps, IEnumerable<int> variantSnpPositions, SnpRenderOptions options, bool laneIsParent1, int chromLength, int snpCount, Bitmap bmp, int padding) {
			if (!ValidateSnps(snps, parent1Snps, parent2Snps, options)) {
				return float.NaN;
			}

			snps = AssembleSnpQuery(snps, parent1Snps, parent2Snps, variantSnpPositions, options, laneIsParent1, out SnpDistanceScore distanceScore);

			if (snpCount < 0) {
				// Slow! Requires render chunks
				snpCount = snps.Count();
			}

			// Bitmap height is passed as the pixel count, so each histogram bin lines up with one
			// bitmap row.
			var histogram = SnpRenderUtils.CalcHistogram(snps, chromLength, bmp.Height, snpCount, options);
			SnpRenderUtils.RenderSnpHistogram(bmp, histogram, options, padding);

			return distanceScore.Distance;
		}

		/// <summary>
		/// Gathers the lane and parent SNPs under read locks, renders in histogram or line mode,
		/// and stores a non-NaN distance in the lane model under its write lock.
		/// </summary>
		public static float CalcAndRenderSnps(SnpChromLaneModel laneModel, Bitmap bmp, SnpRenderOptions options, int padding) {
			bool variantsOnly = options.VariantsOnly;
			SnpChromModel chromModel = laneModel.ChromModel;
			int snpCount = -1;
			IEnumerable<SnpModel> laneSnps = null;
			IEnumerable<SnpModel> parent1Snps, parent2Snps;
			IList<int> variantSnpPositions = null;

			// The chromosome lock is taken before the lane lock, and the parent lookups run under
			// the chromosome lock only.
			using (chromModel.rwLock.AcquireRead("SnpRenderUtils.CalcAndRenderSnps_chrom")) {
				using (laneModel.rwLock.AcquireRead("SnpRenderUtils.CalcAndRenderSnps_lane")) {
					laneSnps = GetSnps(laneModel, laneModel.DnaLibId);
					if (laneSnps != null) {
						if (variantsOnly) {
							variantSnpPositions = laneModel.VariantSnpPositions;
						} else {
							// Summing the SnpCount of the low-resolution tiles avoids a full
							// count. With no tiles, -1 makes the histogram path count the SNPs
							// itself.
							snpCount = laneModel.LowResChunks.Tiles.Count > 0 ? laneModel.LowResChunks.Tiles.Sum(t => t.SnpCount) : -1;
						}
					}
				}

				parent1Snps = GetSnps(laneModel, options.Parent1Id);
				parent2Snps = GetSnps(laneModel, options.Parent2Id);
			}

			float distance;
			if (options.SlidingWindow) {
				// A lane counts as parent 1 when its LaneId equals Parent1Id. That lane then keeps
				// its reference SNPs.
				distance = SnpRenderUtils.CalcAndRenderSnpHistogram(laneSnps, parent1Snps, parent2Snps, variantSnpPositions, options, options.Parent1Id.HasValue && laneModel.LaneId == options.Parent1Id.Value, chromModel.Length, snpCount, bmp, padding);
			} else {
				distance = SnpRenderUtils.PaintSnps(laneSnps, parent1Snps, parent2Snps, variantSnpPositions, options, options.Parent1Id.HasValue && laneModel.LaneId == options.Parent1Id.Value, chromModel.Length, bmp);
			}

			// NaN means validation failed, and the previous distance is kept.
			if (!float.IsNaN(distance)) {
				using (laneModel.rwLock.AcquireWrite("SnpRenderUtils.CalcAndRenderSnps_lane_distance")) {
					laneModel.DistanceToRef = distance;
				}
			}

			return distance;
		}

		/// <summary>
		/// Returns null for a null id, for a lane that cannot be found in ChromModel.Lanes, or for
		/// a lane without low-resolution chunks. The lane's own DnaLibId resolves to the lane
		/// itself.
		/// </summary>
		private static IEnumerable<SnpModel> GetSnps(SnpChromLaneModel laneModel, NumId? dnaLibId) {
			if (dnaLibId == null) {
				return null;
			}

			SnpChromLaneModel curLaneModel;
			if (dnaLibId.Value == laneModel.DnaLibId) {
				if (laneModel.LowResChunks == null) {
					return null;
				}

				curLaneModel = laneModel;
			} else if (!laneModel.ChromModel.Lanes.TryGetValue(dnaLibId.Value, out curLaneModel) || curLaneModel.LowResChunks == null) {
				return null;
			}

			return DecomressSnps(curLaneModel.LowResChunks.Tiles);
		}

		/// <summary>
		/// Merge-walks SNPs and allowed positions, both ascending. For example, positions {5, 9}
		/// against SNPs at 3, 5, 7, 9 and 12 yield 5 and 9, and iteration stops at 12 once the
		/// positions run out.
		/// </summary>
		public static IEnumerable<SnpModel> FilterSnpsByPosition(IEnumerable<SnpModel> snps, IEnumerable<int> allowedPositions) {
			if (allowedPositions != null) {
				if (snps == null) {
					yield break;
				}

				IEnumerator<int> posIter = allowedPositions.GetEnumerator();
				int pos = int.MinValue;
				foreach (SnpModel snp in snps) {
					while (pos < snp.Pos) {
						if (!posIter.MoveNext()) {
							yield break;
						}
						pos = posIter.Current;
					}

					if (pos == snp.Pos) {
						yield return snp;
					}
				}
			}
		}

		/// <summary>
		/// Groups consecutive SNPs by pixel row and emits one colour count per row that is reached.
		/// Only shown SNPs are counted, but a hidden SNP still opens its row. A SNP whose row is
		/// lower than the current one is added to the current row.
		/// </summary>
		public static IEnumerable<SnpPixelColor> GetSnpPixelColors(IEnumerable<SnpModel> snps, int chromLength, int numPixels) {
			int newPix, pix = int.MinValue;
			short blueSnps = 0, redSnps = 0, greenSnps = 0, graySnps = 0;
			foreach (SnpModel snp in snps) {
				newPix = (int)((long)snp.Pos * numPixels / chromLength);
				if (pix == int.MinValue) {
					pix = newPix;
					graySnps = greenSnps = redSnps = blueSnps = 0;
				} else if (newPix > pix) {
					yield return new SnpPixelColor(pix, redSnps, blueSnps, graySnps, greenSnps);
					pix = newPix;
					graySnps = greenSnps = redSnps = blueSnps = 0;
				}

				switch (snp.ColorType) {
					case ColorTypeUnknown:
						if (snp.IsShown) {
							graySnps++;
						}
						break;
					case ColorTypeReference:
						if (snp.IsShown)
							redSnps++;
						break;
					case ColorTypeAntiReference:
						if (snp.IsShown)
							blueSnps++;
						break;
					case ColorTypeHetero:
						if (snp.IsShown)
							greenSnps++;
						break;
				}
			}

			if (pix != int.MinValue) {
				yield return new SnpPixelColor(pix, redSnps, blueSnps, graySnps, greenSnps);
			}
		}

		public static IEnumerable<SnpPixelStrip> GetSnpPixelStrips(IEnumerable<SnpModel> snps, Func<int, float> nucToPix) {
			bool[] sequence = new bool[4];
			int pix = int.MinValue;
			foreach (SnpModel snp in snps) {
				int newPix = (int)nucToPix.Invoke(snp.Pos);
				if (newPix > pix) {
					if (pix != int.MinValue) {
						yield return new SnpPixelStrip(sequence, pix);
					}
					// A fresh array is allocated for each pixel instead of clearing the old one,
					// so the array given to the previous strip is never written again.
					sequence = new bool[4];
					pix = newPix;
				}

				switch (snp.ColorType) {
					case 0://HOMOZYGOUS_COLOR:
						sequence[3] = true;//gray
						break;
					case 1://OPPOSITE_REF_COLOR:
						sequence[0] = true;//red
						break;
					case 2://OPPOSITE_ALT_COLOR:
						sequence[1] = true;//blue
						break;
					case 3://NO_MATCH_COLOR:
						sequence[2] = true;//green
						break;
					default:
						Trace.TraceError("Unknown SNP color type: " + snp.ColorType);
						break;
				}
			}

			if (pix > int.MinValue) {
				yield return new SnpPixelStrip(sequence, pix);
			}
		}

		/// <summary>
		/// Draws one horizontal line per pixel row. Unknown SNPs are drawn light gray across the
		/// full width, with blue, red and green segments in the left, middle and right thirds drawn
		/// over them. Returns the distance once every SNP has been consumed.
		/// </summary>
		public static float PaintSnps(IEnumerable<SnpModel> lane, IEnumerable<SnpModel> parent1, IEnumerable<SnpModel> parent2, IEnumerable<int> variantSnpPositions, SnpRenderOptions options, bool laneIsParent1, int chromLengthNucs, Bitmap bmp) {
			// Validate the input
			if (!ValidateSnps(lane, parent1, parent2, options)) {
				return float.NaN;
			}

			// Create points
			int width = bmp.Width;
			int third = width / 3;
			int third2 = width * 2 / 3;
			bool gradient = options.UseGradient;
			SnpDistanceScore distance;
			List<SnpPixelColor> pcs = GetSnpPixelColors(AssembleSnpQuery(lane, parent1, parent2, variantSnpPositions, options, laneIsParent1, out distance), chromLengthNucs, bmp.Height).ToList();
			// max is at least 1, so CountToAlpha never divides by zero, even when there are no
			// rows.
			int max = pcs.Count == 0 ? 1 : Math.Max(1, pcs.Max(c => c.Total));

			// Paint the drawing
			using (Graphics gfx = Graphics.FromImage(bmp)) {
				foreach (SnpPixelColor snp in pcs) {
					int pos = snp.Pos;
					int useful = snp.Reds + snp.Blues + snp.Greens;

					// by default, non-differential SNPs are light gray
					if (snp.Grays > 0) {
						using (Pen myPen = new(Color.FromArgb(CountToAlpha(snp.Grays, max, gradient), Color.LightGray))) {
							gfx.DrawLine(myPen, 0, pos, width, pos);
						}
					}

					if (useful > 0) {
						int blueAlpha = CountToAlpha(snp.Blues, max, gradient);
						int redAlpha = CountToAlpha(snp.Reds, max, gradient);
						int greenAlpha = CountToAlpha(snp.Greens, max, gradient);
						if (blueAlpha > 0) {
							using Pen blue = new(Color.FromArgb(blueAlpha, Color.Blue));
							gfx.DrawLine(blue, 0, pos, third, pos);
						}
						if (redAlpha > 0) {
							using Pen red = new(Color.FromArgb(redAlpha, Color.Red));
							gfx.DrawLine(red, third, pos, third2, pos);
						}
						if (greenAlpha > 0) {
							using Pen green = new(Color.FromArgb(greenAlpha, Color.Green));
							gfx.DrawLine(green, third2, pos, width, pos);
						}
					}
				}
			}

			// Return the distance to the reference lane
			return distance.Distance;
		}

		/// <summary>
		/// Without a gradient, the result is 0 or 255. With a gradient it is the fourth root of
		/// count/max times 255, raised to at least 64 when the count is not zero. For example,
		/// count 1 of max 16 gives 127, and count 1 of max 10000 gives 25, which is raised to 64.
		/// </summary>
		private static int CountToAlpha(int count, float max, bool gradient) {
			if (!gradient) {
				return count == 0 ? 0 : 255;
			} else {
				double alpha = Math.Sqrt(Math.Sqrt(count / (float)max)) * 255;

				if (alpha < 64 && alpha > 0) {
					alpha = 64;
				}

				return (int)alpha;
			}
		}

		/// <summary>
		/// Returns the largest per-tile SNP count for the library across ready tiles. It reports
		/// false when any ready tile cannot supply a count, while still giving the maximum from
		/// those that could.
		/// </summary>
		public static bool GetMaxSnpCount(IEnumerable<SnpTrackTile> tiles, NumId dnaLibId, int numPixels, out int snpCount) {
			int max = 0;
			bool complete = true;

			foreach (SnpTrackTile t in tiles.Where(t => t.IsReady)) {
				if (t.TryGetSnpCount(dnaLibId, out int curSnps)) {
					max = Math.Max(max, curSnps);
				} else {
					complete = false;
				}
			}

			snpCount = max;
			return complete;
		}

		/// <summary>
		/// Fails as soon as any lane has an incomplete count or too dense a tile. For example, 3000
		/// SNPs over 1000 pixels is 3 per pixel, which exceeds a limit of 2. An empty lane list
		/// returns true.
		/// </summary>
		public static bool CanRenderAllTiles(IEnumerable<NumId> laneIds, IEnumerable<SnpTrackTile> readyTiles, int numPixels, float maxSnpsPerPix) {
			foreach (NumId laneId in laneIds)
				if (GetMaxSnpCount(readyTiles, laneId, numPixels, out int snps)) {
					if (((float)snps / numPixels) > maxSnpsPerPix) {
						return false;
					}
				} else {
					return false;
				}

			return true;
		}

		/// <summary>
		/// Paints the model's interpolated scores into bmp and returns it. Returns null when the
		/// model has no scores.
		/// </summary>
		public static Bitmap RenderSnpAssociationBitmap(Bitmap bmp, IInterpolatedScoreModel model, int mapLength) {
			IEnumerable<KeyValuePair<int, float>> curSnps;
			NormScale scale = new();
			// The scores reference and a copy of the scale are taken under the model lock, so
			// painting runs without holding it.
			lock (model) {
				curSnps = model.Scores;
				scale.Replace(model.Scale);
			}

			if (curSnps == null) {
				return null;
			}

			QuantUtils.PaintInterpolatedBitmap(bmp, curSnps, mapLength, scale, 100000, Color.White, Color.Navy);

			return bmp;
		}

		/// <summary>
		/// Remembers when the stream has ended, so SkipToSnp can check IsEnd and later MoveNext
		/// calls never touch the exhausted enumerator.
		/// </summary>
		private class SnpEnumeratorWrapper {
			private IEnumerator<SnpModel> enumerator;

			public bool IsEnd { get; private set; }

			public SnpEnumeratorWrapper(IEnumerator<SnpModel> enumerator) {
				this.enumerator = enumerator;
			}

			public SnpModel Current {
				get {
					return this.enumerator.Current;
				}
			}

			public bool MoveNext() {
				if (IsEnd) {
					return false;
				}

				bool moved = this.enumerator.MoveNext();
				// IsEnd is set the first time the underlying enumerator reports no more items.
				this.IsEnd = !moved;
				return moved;
			}
		}
	}
}
