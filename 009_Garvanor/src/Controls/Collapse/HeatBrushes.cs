using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
  /// <summary>
  /// Cache of 256 brushes per gradient or colour, one per alpha step, for heat maps; this object
  /// owns them and frees them in Dispose.
  /// </summary>
  public class HeatBrushes : IDisposable
  {
    private const int ALPHA_RANGE = 256;
    private readonly IDictionary<TwoToneGradient, Brush[]> gradientBrushes;
    private readonly IDictionary<Color, Brush[]> solidBrushes;
    private readonly Color transparentColor;
    private Rectangle lastFadeRect;

    public HeatBrushes(Color? transparentColor = null)
    {
      // Lookups of an unseen key allocate an empty 256-slot array, so indexing never fails on a
      // new gradient or colour.
      gradientBrushes = new SafeDictionary<TwoToneGradient, Brush[]>(AllocateBrushes);
      solidBrushes = new SafeDictionary<Color, Brush[]>(AllocateBrushes);
      this.transparentColor = transparentColor ?? Color.White;
      lastFadeRect = Rectangle.Empty;
    }

    private static Brush[] AllocateBrushes()
    {
      return new Brush[ALPHA_RANGE];
    }

    /// <summary>
    /// Build and cache brushes representing the specified gradient or color for values
    /// in the range of [0,ALPHA_RANGE).
    /// </summary>
    /// <param name="fadeRect">If not Empty, the rectangle over which each brush fades vertically to transparent</param>
    public void BuildBrushes(TwoToneGradient gradient, Color color, Rectangle fadeRect)
    {
      var brushes = gradient != null ? gradientBrushes[gradient] : solidBrushes[color];
      // The fade rectangle is global, not per key, so a change frees every cached array and
      // rebuilds the one now being built; other keys are rebuilt when they are next built.
      if (!Equals(fadeRect, lastFadeRect))
      {
        foreach (var cached in gradientBrushes.Values)
          DisposeBrushes(cached);
        foreach (var cached in solidBrushes.Values)
          DisposeBrushes(cached);
        DisposeBrushes(brushes);
      }
      // Slot 0 marks a built array: DisposeBrushes nulls every slot and building fills every slot.
      if (brushes[0] == null)
      {
        lastFadeRect = fadeRect;
        for (var i = 0; i < ALPHA_RANGE; ++i)
        {
          Color curColor;
          if (gradient == null)
          {
            curColor = color;
            // A colour equal to the transparent colour turns into black at alpha i; other colours
            // use their darker shade at alpha i, e.g. i = 128 gives about 50% opacity.
            if (transparentColor.Equals(curColor))
              curColor = Color.FromArgb(i, Color.Black);
            else
              curColor = Color.FromArgb(i, curColor.DarkerColor());
          }
          else
          {
            curColor = gradient.GetColorAtLinear((float) i / (ALPHA_RANGE - 1));
          }
          if (fadeRect.IsEmpty)
          {
            brushes[i] = new SolidBrush(curColor);
          }
          else
          {
            // Each brush fades from its colour at the top of fadeRect to fully transparent at the
            // bottom.
            brushes[i] = new LinearGradientBrush(fadeRect, curColor, Color.Transparent, LinearGradientMode.Vertical);
          }
        }
      }
    }

    /// <summary>
    /// Get a brush of the specified gradient or color, at the specified alpha, a value in the range [0, ALPHA_RANGE).
    /// Brushes must have been previously built through the BuildBrushes method.
    /// </summary>
    public Brush GetBrush(TwoToneGradient gradient, Color color, int alpha)
    {
      // alpha must be 0 to 255 and BuildBrushes must have run for this key, otherwise the result
      // is null or an index exception is thrown.
      return (gradient != null ? gradientBrushes[gradient] : solidBrushes[color])[alpha];
    }

    private static void DisposeBrushes(Brush[] brushes)
    {
      if (brushes[0] == null)
        return;

      for (var i = 0; i < ALPHA_RANGE; ++i)
      {
        brushes[i].Dispose();
        brushes[i] = null;
      }
    }

    public void Dispose()
    {
      foreach (var brushes in gradientBrushes.Values)
        DisposeBrushes(brushes);
      foreach (var brushes in solidBrushes.Values)
        DisposeBrushes(brushes);
    }
  }
}
