/*
 * Builds the ScaffoldRenderInfo for a track from its model's style, falling back to fixed default
 * colours.
 */
using System.Drawing;
using Qualara.GUI;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
  public static class ScaffoldUtils
  {
    public static readonly Color DEFAULT_DIR_COLOR = Color.Green;
    public static readonly Color DEFAULT_OPP_COLOR = Color.Tomato;
    public static readonly Color DEFAULT_BACK_COLOR = Color.WhiteSmoke;
    /// <summary>
    /// The defaults apply when the model or its Style is null, and also separately for each style
    /// colour that is Color.Empty. Highlight brushes use a lighter shade of each colour and pens a
    /// darker one. The caller owns the returned object and must dispose it.
    /// </summary>
    public static ScaffoldRenderInfo GetBrushPen(TrackModel model)
    {
      var dirColor = DEFAULT_DIR_COLOR;
      var oppColor = DEFAULT_OPP_COLOR;
      var backBrush = (Brush)new SolidBrush(DEFAULT_BACK_COLOR);
      if (model != null && model.Style != null)
      {
        if (!model.Style.ElementColor.IsEmpty) dirColor = model.Style.ElementColor;
        if (!model.Style.AltElementColor.IsEmpty) oppColor = model.Style.AltElementColor;
        if (!model.Style.BackColor.IsEmpty) backBrush = new SolidBrush(model.Style.BackColor);
      }
      var dirBrush = new SolidBrush(dirColor);
      var oppBrush = new SolidBrush(oppColor);
      var highlightDirBrush = new SolidBrush(dirColor.LighterColor());
      var highlightOppBrush = new SolidBrush(oppColor.LighterColor());
      var dirPen = new Pen(dirColor.DarkerColor());
      var oppPen = new Pen(oppColor.DarkerColor());
      return new ScaffoldRenderInfo(highlightDirBrush, highlightOppBrush, dirBrush, oppBrush, dirPen, oppPen, backBrush);
    }
  }
}
