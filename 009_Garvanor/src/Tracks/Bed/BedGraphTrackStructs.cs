/*
 * Small data carriers for bedgraph tracks. QuantRectangle holds the gathered span and values and
 * formats them for the status bar or a balloon. QuantitativeBalloonDto carries view state to
 * BedGraphTrackModel.CreateBalloon, and BarRenderInfo bundles render info with a start nucleotide
 * and a bar scale.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Qualara.Common;
using NorveRel.CommonModels;
using LandaNor.Balloon;
using Garvanor.Controls;

namespace Garvanor.Tracks.Bed
{
	public class QuantRectangle
	{
		internal readonly int MinNuc;
		internal readonly int MaxNuc;
		/// <summary>
		/// MinValue is stored as an absolute magnitude, which is why ToStatusText adds a minus sign
		/// in front of it.
		/// </summary>
		internal double MinValue;
		internal double MaxValue;

		public static readonly QuantRectangle EMPTY = new QuantRectangle(-1, -1, double.NaN, double.NaN);

		public QuantRectangle(int minNuc, int maxNuc, double minValue, double maxValue)
		{
			MinNuc = minNuc;
			MaxNuc = maxNuc;
			MinValue = minValue;
			MaxValue = maxValue;
		}

		/// <summary>
		/// Returns an empty string when both values are NaN. With MinValue 5 and MaxValue 3 the
		/// status text is "location: …: from -5 to 3", and the balloon text is a space, -5, a line
		/// break and 3. A single value follows a lone space. Values use three significant digits in
		/// the current culture.
		/// </summary>
		public string ToStatusText(double minCoord, bool ballon = false)
		{
			var sb = new StringBuilder();
			var fromStr = " ";
			var toStr = " ";

			var hasMinValue = !double.IsNaN(MinValue);
			var hasMaxValue = !double.IsNaN(MaxValue);

			if (hasMinValue || hasMaxValue)
			{
				if (!ballon)
				{
					sb.Append("location: ");
					// MaxNuc is one past the last base, so the shown end is one less than MaxNuc.
					sb.Append(ModelUtils.GetLocationText(MinNuc + (int)minCoord, MaxNuc + (int)minCoord - 1, "bp"));
					sb.Append(": ");
				}

				if (hasMinValue && hasMaxValue)
				{
					if (ballon)
					{
						toStr = "\n";
					}
					else
					{
						fromStr = "from ";
						toStr = " to ";
					}
				}

				if (hasMinValue)
				{
					sb.Append(fromStr).Append("-" + MinValue.ToString("G3", System.Globalization.CultureInfo.CurrentCulture));
				}

				if (hasMaxValue)
				{
					sb.Append(toStr).Append(MaxValue.ToString("G3", System.Globalization.CultureInfo.CurrentCulture));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Checks only the nucleotides, so a rectangle that has positions but NaN values is not
		/// empty.
		/// </summary>
		public bool IsEmpty => MinNuc == -1 && MaxNuc == -1;
	}


	public class QuantitativeBalloonDto : BalloonDto
	{
		public double PixPerNuc;
		public bool IsInverted;
		public bool IsVertical;
		public Interval NucRange;
		public QuantRectangle Values { get; set; }
		public Brush MessageBrush { get; set; }
		public Brush AltMessageBrush { get; set; }
		public Control DrawingControl { get; set; }
		public double ScrollOffSetNucs { get; set; }
		public IHasStatusText StatusControl { get; set; }
	}

	public struct BarRenderInfo
	{
		public int NucStart;
		public MapRenderInfo MapRenderInfo;
		public double MaxPeakValue;
		public BarRenderInfo(MapRenderInfo mapRenderInfo, int nucStart, double maxPeakValue)
		{
			MaxPeakValue = maxPeakValue;
			MapRenderInfo = mapRenderInfo;
			NucStart = nucStart;
		}
	}
}
