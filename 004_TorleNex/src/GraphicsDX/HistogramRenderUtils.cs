/*
 * Draws a MultiColorHistogram as one-pixel-tall rows, where row y is the bin key. First each
 * default bin is drawn as a BinWidth-wide rectangle whose alpha grows with its value; then colored
 * segments are laid over it from left to right. All brushes are made before drawing, as a lookup
 * table by alpha plus one brush per histogram color. The finally block disposes every one of them,
 * even if drawing throws.
 */
using Qualara.Statistics;

using System;
using System.Collections.Generic;
using System.Drawing;

namespace TorleNex.GraphicsDX
{
    public static class HistogramRenderUtils
    {
        public static void RenderMultiColorHistogram(GraphicsDX g, MultiColorHistogram histogram, Color defaultBinColor, int minAlpha = 32, int maxAlpha = 255, int alphaStep = 2, int colorAlpha = 255)
        {
            var defaultColors = new IBrushDX[byte.MaxValue + 1];
            var multiColors = new IBrushDX[histogram.Colors.Length];
            var disposables = new List<IDisposable>(256);
            try
            {
                // Each brush serves alphaStep consecutive alphas: with minAlpha 32 and step 2, the
                // brush of alpha 32 fills entries 32 and 33. Entries below minAlpha stay null.
                for (var alpha = minAlpha; alpha <= maxAlpha; alpha += alphaStep)
                {
                    IBrushDX brush = g.CreateBrush(Color.FromArgb(alpha, defaultBinColor));
                    disposables.Add(brush);
                    for (int alphaI = alpha; alphaI < alpha + alphaStep; alphaI++)
                        defaultColors[alphaI] = brush;
                }

                for (int i = 0; i < histogram.Colors.Length; i++)
                {
                    var color = histogram.Colors[i];
                    // Multi-color brushes are added to disposables, so they are released below.
                    multiColors[i] = g.CreateBrush(Color.FromArgb(colorAlpha, Color.FromArgb(color)));
                    disposables.Add(multiColors[i]);
                }

                foreach (var kv in histogram.DefaultBinValues)
                {
                    int alpha;
                    // A maximum of 0 or 1 gives no useful scale, so every bin gets maxAlpha.
                    if (histogram.MaxDefaultValue <= 1)
                        alpha = maxAlpha;
                    else
                    {
                        // Example: a value of 10 with a maximum of 40 gives 255 * 10 / 40 = 63.
                        // Clamping to the range minAlpha to maxAlpha keeps the index on a filled
                        // table entry.
                        alpha = (int)(byte.MaxValue * kv.Value / histogram.MaxDefaultValue);
                        if (alpha < minAlpha)
                            alpha = minAlpha;
                        else if (alpha > maxAlpha)
                            alpha = maxAlpha;
                    }

                    g.FillRectangle(defaultColors[alpha], 0, kv.Key, histogram.BinWidth, 1);
                }

                foreach (var kv in histogram.ColorBarWidths)
                {
                    int x = 0;
                    int y = kv.Key;
                    // Zero widths are skipped and x advances by each width, so the segments sit
                    // side by side in color order.
                    for (int colorIndex = 0; colorIndex < histogram.Colors.Length; colorIndex++)
                    {
                        var width = kv.Value[colorIndex];
                        if (width > 0)
                        {
                            g.FillRectangle(multiColors[colorIndex], x, y, width, 1);
                            x += width;
                        }
                    }
                }

            }
            finally
            {
                foreach (var disposable in disposables)
                    disposable.Dispose();
            }
        }

        public static Image RenderVerticalMultiColorHistogramBitmap(int bitmapHeight, MultiColorHistogram histogram, Color defaultBinColor, int minAlpha = 32, int maxAlpha = 255, int alphaStep = 2, int colorAlpha = 255)
        {
            // Disposing the surface disposes its Graphics but not its bitmap, so the returned
            // image survives and the caller must dispose it.
            using (var bitmapGdi = new BitmapGraphicsDXGDI(histogram.BinWidth, bitmapHeight))
            {
                RenderMultiColorHistogram(bitmapGdi, histogram, defaultBinColor, minAlpha, maxAlpha, alphaStep, colorAlpha);
                return ((BitmapGDI)bitmapGdi.GetBitmap()).Bitmap;
            }
        }
    }
}
