using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
	/// <summary>
	/// Draws a track's marker histogram into one tall bitmap that stands for the whole map: each
	/// bin of <c>binSize</c> map units becomes a band whose darkness (or, without shading, whose
	/// bar length) follows its count. The track shows the bitmap when zoomed out too far to draw
	/// single markers.
	/// </summary>
	public class BitmapRenderer : IDisposable
	{
		private static readonly Color BIN_COLOR = Color.FromArgb(40, 40, 140);

		private readonly Track track;
		private readonly int width;
		private readonly int height;
		private readonly int binSize;
		private readonly bool densityShading;
		private bool inverted;

		public BitmapRenderer(Track track, int width, int height, int binSize, bool densityShading)
		{
			this.track = track;
			this.width = width;
			this.height = height;
			this.binSize = Math.Max(1, binSize);
			this.densityShading = densityShading;
			inverted = track.IsInverted;
		}

		/// <summary>
		/// The last rendered bitmap; null until the model holds a histogram.
		/// </summary>
		public Bitmap Bitmap { get; private set; }

		public void Render()
		{
			var model = track.Model as DenseBpMarkerTrackModel;
			IDictionary<int, int> histogram = model?.HighResHistogram;
			MapModel map = model?.MapModel;
			if (histogram == null || map == null || map.Length <= 0)
				return;

			var bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Transparent);
				int max = histogram.Count == 0 ? 0 : histogram.Values.Max();
				foreach (KeyValuePair<int, int> bin in histogram)
				{
					if (bin.Value <= 0 || max <= 0)
						continue;
					int top = ToBitmapY(bin.Key, map);
					int bottom = ToBitmapY(bin.Key + binSize, map);
					if (inverted)
					{
						top = height - top;
						bottom = height - bottom;
					}
					int y = Math.Min(top, bottom);
					int h = Math.Max(1, Math.Abs(bottom - top));
					double share = (double)bin.Value / max;
					if (densityShading)
					{
						using (var brush = new SolidBrush(Color.FromArgb(32 + (int)(223 * share), BIN_COLOR)))
							g.FillRectangle(brush, 0, y, width, h);
					}
					else
					{
						using (var brush = new SolidBrush(BIN_COLOR))
							g.FillRectangle(brush, 0, y, Math.Max(1, (int)Math.Round(width * share)), h);
					}
				}
			}
			Bitmap old = Bitmap;
			Bitmap = bitmap;
			old?.Dispose();
		}

		private int ToBitmapY(double coord, MapModel map)
		{
			double y = (coord - map.MinCoord) / map.Length * height;
			return (int)Math.Round(Math.Max(0, Math.Min(height, y)));
		}

		/// <summary>
		/// Turns the bitmap upside down, with the track.
		/// </summary>
		public void Invert()
		{
			inverted = !inverted;
			Bitmap?.RotateFlip(RotateFlipType.RotateNoneFlipY);
		}

		public void Dispose()
		{
			Bitmap?.Dispose();
			Bitmap = null;
		}
	}
}
