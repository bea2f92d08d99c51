/*
 * Extends the dot-plot cell colors with three settable multi-map colors, whose defaults the
 * constructor assigns.
 */
using System.Drawing;
using TorleNex.MatrixChart;

namespace Garvanor.Controls.MultiMap
{
  public class MultiMapColors : DotPlotCellColors
  {
    /// <summary>
    /// default constructor
    /// </summary>
    public MultiMapColors()
    {
      // An alpha of 64 out of 255 makes these fills about one quarter opaque, so the cells beneath
      // stay visible.
      PinnedClusterColor = Color.FromArgb(64, Color.Gold);
      ConnectorCountBackColor = Color.FromArgb(64, Color.LightGray);
      ConnectorCountTextColor = Color.Black;
    }

    public Color PinnedClusterColor { get; set; }
    public Color ConnectorCountBackColor { get; set; }
    public Color ConnectorCountTextColor { get; set; }
  }
}
