/*
 * Draws a scaled overview of plates and their links onto a GraphicsDX surface. Each plate's bounds
 * are mapped from the mini map's coordinate space into a target rectangle and filled as a coloured
 * handle strip plus a body. The resulting screen rectangles are collected by plate id, and links
 * are drawn from centre to centre using them, with the border drawn last. Brushes and pens for one
 * alpha are built into a MiniMapAssets bundle. The first graphics object seen gets a cached bundle
 * that is reused while that same object is passed, and other graphics objects get temporary
 * bundles that are disposed after the call.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using TorleNex.GraphicsDX;
using Garvanor.Elements;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Garvanor.Controls.Stage
{
  public class MiniMapRenderer : IDisposable
  {
    public const int HANDLE_WIDTH_PIX = 5;
    
    /// <summary>
    /// A plate shows a separate body only when its span leaves at least this many pixels beyond the
    /// handle, so 10 pixels in total.
    /// </summary>
    public const int BODY_VISIBLE_WIDTH_PIX = 5;

    private int alpha;

    public bool IsVertical { get; set; }

    public bool RenderBorder { get; set; }

    public int Alpha
    {
      get
      {
        return alpha;
      }
      set
      {
        // Changing alpha discards the cached bundle. The default value has a null ParentGraphics,
        // so the next RenderMiniMap rebuilds the bundle with the new alpha. The constructor's
        // first assignment also runs this and disposes a default bundle, whose fields are all
        // null.
        if (alpha != value)
        {
          alpha = value;

          // Kill off local assets
          localAssets.ForceDispose();
          localAssets = default(MiniMapAssets);
        }
      }
    }

    /// <summary>
    /// Copies of this struct share the same brush and pen objects, so ForceDispose on any copy
    /// releases them for all. AutoDispose false marks the renderer's cached bundle: its Dispose
    /// does nothing, and it is released only through ForceDispose.
    /// </summary>
    public struct MiniMapAssets : IDisposable
    {
      public readonly GraphicsDX ParentGraphics;

      public readonly IBrushDX[] TitleBrushes;
      public readonly IPenDX[] LinkPens;
      public readonly IList<IBrushDX> BodyBrushes;
      public readonly IPenDX OutlinePen;
      public readonly IPenDX BorderPen;

      public readonly int Alpha;
      public readonly bool AutoDispose;

      internal MiniMapAssets(GraphicsDX g, int alpha, bool autoDispose)
      {
        this.Alpha = alpha;
        this.AutoDispose = autoDispose;
        // One title brush per entry of Plate.TITLE_COLORS, indexed by a plate's DistanceUnit when
        // drawing.
        this.TitleBrushes = new IBrushDX[Plate.TITLE_COLORS.Length];
        for (int i = 0; i < Plate.TITLE_COLORS.Length; i++)
        {
          TitleBrushes[i] = g.CreateBrush(Color.FromArgb(alpha, Plate.TITLE_COLORS[i]));
        }

        // Positions follow the selection level: 0 white, 1 gold, 2 goldenrod. LinkPens below use
        // the same 0 to 2 positions.
        this.BodyBrushes = new IBrushDX[]
        {
          g.CreateBrush(Color.FromArgb(alpha, Color.White)),
          g.CreateBrush(Color.FromArgb(alpha, Color.Gold)),
          g.CreateBrush(Color.FromArgb(alpha, Color.Goldenrod))
        };

        this.LinkPens = new IPenDX[]
        {
          g.CreatePen(Color.FromArgb(alpha, Color.DarkBlue), 3f),
          g.CreatePen(Color.FromArgb(alpha, Color.DarkGoldenrod), 3f),
          g.CreatePen(Color.FromArgb(alpha, Color.Blue), 2f)
        };

        this.OutlinePen = g.CreatePen(Color.FromArgb(alpha, Color.Black), 1f);
        this.BorderPen = g.CreatePen(Color.FromArgb(alpha, Color.Black), 1f);
        this.ParentGraphics = g;
      }

      public void Dispose()
      {
        if (!AutoDispose)
        {
          // Lifetime of those assets will be managed by the parent
          return;
        }

        ForceDispose();
      }

      internal void ForceDispose()
      {
         this.TitleBrushes?.ForEach(b => b?.Dispose());
         this.BodyBrushes?.ForEach(b => b?.Dispose());
         this.LinkPens?.ForEach(p => p?.Dispose());
         this.OutlinePen?.Dispose();
         this.BorderPen?.Dispose();
      }
    }

    private MiniMapAssets localAssets;

    public MiniMapRenderer()
    {
      this.IsVertical = true;
      this.RenderBorder = true;
      this.Alpha = 64;
    }

    public MiniMapAssets GetAssets(GraphicsDX g)
    {
      // The cached bundle is handed out only for the identical graphics object. Any other caller
      // gets a new bundle with AutoDispose set, and that caller owns its disposal.
      if (!ReferenceEquals(localAssets.ParentGraphics, g))
      {
        return new MiniMapAssets(g, alpha, true);
      }
      else
      {
        return localAssets;
      }
    }

    public void RenderMiniMap(
      GraphicsDX g,
      Rectangle bounds,
      MiniMap miniMap,
      IDictionary<NumId, Rectangle> plateToRect = null,
      IDictionary<NumId, int> manualHighlights = null,
      ISet<MiniPlateLink> manualLinks = null)
    {
      MiniMapAssets assets;
      // On the first render the bundle becomes the cache and is created non-auto-disposing, so the
      // Dispose in the finally block leaves it alive.
      if (localAssets.ParentGraphics == null)
      {
        localAssets = new MiniMapAssets(g, alpha, false);
        assets = localAssets;
      }
      else if (!object.Equals(g, localAssets.ParentGraphics))
      {
        // A different graphics object gets a temporary bundle, which the finally block releases.
        // The cache stays tied to the first graphics object.
        assets = new MiniMapAssets(g, alpha, true);
      }
      else
      {
        assets = localAssets;
      }

      try
      {
        DoRenderMiniMap(g, bounds, assets, miniMap, plateToRect, manualHighlights, manualLinks);
      }
      finally
      {
        // Fire off the assets if they're new
        assets.Dispose();
      }  
    }

    /// <summary>
    /// Assets passed straight to this method stay owned by the caller and are not disposed here. A
    /// supplied plateToRect receives each plate's screen rectangle, and entries with the same id
    /// are overwritten.
    /// </summary>
    public void DoRenderMiniMap(
      GraphicsDX g,
      Rectangle bounds,
      MiniMapAssets assets,
      MiniMap miniMap,
      IDictionary<NumId, Rectangle> plateToRect = null,
      IDictionary<NumId, int> manualHighlights = null,
      ISet<MiniPlateLink> manualLinks = null)
    {
      if (bounds.IsEmpty)
      {
        return;
      }

      if (miniMap.Plates != null)
      {
        if (plateToRect == null)
        {
          plateToRect = new Dictionary<Qualara.Db.NumId, Rectangle>(miniMap.Plates.Count);
        }

        double graphWidth = miniMap.Bounds.Right - miniMap.Bounds.Left;
        double graphHeight = miniMap.Bounds.Bottom - miniMap.Bounds.Top;

        // Pass 1:  Plates
        foreach (var plate in miniMap.Plates)
        {
          // Example: with miniMap.Bounds spanning 0 to 200 and bounds 100 wide starting at Left
          // 10, a plate Left of 50 maps to 50*100/200+10 = 35, and the int cast truncates any
          // fraction.
          var left = (int)(((plate.Bounds.Left - miniMap.Bounds.Left) * bounds.Width / graphWidth) + bounds.Left);
          var top = (int)(((plate.Bounds.Top - miniMap.Bounds.Top) * bounds.Height / graphHeight) + bounds.Top);
          var right = (int)(((plate.Bounds.Right - miniMap.Bounds.Left) * bounds.Width / graphWidth) + bounds.Left);
          var bottom = (int)(((plate.Bounds.Bottom - miniMap.Bounds.Top) * bounds.Height / graphHeight) + bounds.Top);

          int selectionIndex;
          // When manualHighlights is given, plate.SelectionIndex is ignored and plates missing
          // from the dictionary get level 0.
          if (manualHighlights == null)
          {
            selectionIndex = plate.SelectionIndex;
          }
          else if (!manualHighlights.TryGetValue(plate.PlateId, out selectionIndex))
          {
            selectionIndex = 0;
          }

          // A negative selection index falls back to the white body brush at position 0.
          var brushToUse = assets.BodyBrushes[Math.Max(0, selectionIndex)];
          var titleBrush = assets.TitleBrushes[(int)plate.DistanceUnit];

          int width;
          int height;

          if (IsVertical)
          {
            // Spans are inclusive, hence the +1. Example: left 20 and right 27 give width 8 and
            // innerWidth 3, which is below 5, so only the 5-pixel handle strip is filled: in the
            // title colour for level 0 or less, otherwise in the body colour.
            width = Math.Max(HANDLE_WIDTH_PIX, right - left + 1);
            height = Math.Max(1, bottom - top + 1);
            var innerWidth = width - HANDLE_WIDTH_PIX;
            if (innerWidth >= BODY_VISIBLE_WIDTH_PIX)
            {
              g.FillRectangle(titleBrush, left, top, HANDLE_WIDTH_PIX, height);
              g.FillRectangle(brushToUse, left + HANDLE_WIDTH_PIX, top, innerWidth, height);
            }
            else
            {
              g.FillRectangle(selectionIndex < 1 ? titleBrush : brushToUse, left, top, HANDLE_WIDTH_PIX, height);
            }
          }
          else
          {
            width = Math.Max(1, right - left + 1);
            // Horizontal layout mirrors the vertical one: the handle runs along the top edge with
            // the body below it, and the minimum handle size applies to height.
            height = Math.Max(HANDLE_WIDTH_PIX, bottom - top + 1);
            var innerHeight = height - HANDLE_WIDTH_PIX;
            if (innerHeight >= BODY_VISIBLE_WIDTH_PIX)
            {
              g.FillRectangle(assets.TitleBrushes[(int)plate.DistanceUnit], left, top, width, HANDLE_WIDTH_PIX);
              // This branch uses the same clamped body brush as the vertical branch.
              g.FillRectangle(brushToUse, left, top + HANDLE_WIDTH_PIX, width, innerHeight);
            }
            else
            {
              g.FillRectangle(selectionIndex < 1 ? titleBrush : brushToUse, left, top, width, HANDLE_WIDTH_PIX);
            }
          }

          // The outline and the recorded rectangle use the clamped size, which in the narrow case
          // can be larger than the strip actually filled.
          var r = new Rectangle(left, top, width, height);
          g.DrawRectangle(assets.OutlinePen, r);
          plateToRect[plate.PlateId] = r;
        }

        // Pass 2:  Manual Links
        if (manualLinks != null)
        {
          // Links are drawn only after every plate, so both of their ends already have rectangles.
          foreach (var link in manualLinks)
          {
            RenderLink(g, plateToRect, link, assets);
          }
        }

        // Pass 3:  Links
        if (miniMap.Links != null)
        {
          foreach (var link in miniMap.Links)
          {
            // A link found in both sets is drawn once, using the manual entry drawn in pass 2.
            if (manualLinks == null || !manualLinks.Contains(link))
            {
              RenderLink(g, plateToRect, link, assets);
            }
          }
        }
      }

      if (RenderBorder)
      {
        // The border is drawn even when Plates is null, and last so that it sits above everything
        // else.
        g.DrawRectangle(assets.BorderPen, bounds);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void RenderLink(
      GraphicsDX g,
      IDictionary<NumId, Rectangle> plateToRect,
      MiniPlateLink link,
      MiniMapAssets assets)
    {
      // A link is silently skipped when either of its plates has no rectangle.
      if (plateToRect.TryGetValue(link.FromPlateId, out Rectangle fromRect) && plateToRect.TryGetValue(link.ToPlateId, out Rectangle toRect))
      {
        g.DrawLine(ClampIndex(assets.LinkPens, link.SelectionIndex), fromRect.Center(), toRect.Center());
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private T ClampIndex<T>(T[] items, int index)
    {
      // A link selection index outside the pen array falls back to the first pen.
      if (index >= 0 && index < items.Length)
      {
        return items[index];
      }

      // Return a default value (hack)
      return items[0];
    }

    public void Dispose()
    {
      // Releases the cached bundle regardless of AutoDispose. Temporary bundles were already
      // disposed at the end of each render.
      this.localAssets.ForceDispose();
    }
  }
}
