/*
 * Hands out cached pens and brushes for a fixed palette of colors plus one fallback color,
 * creating them lazily through two abstract factory methods that a subclass supplies. Plain pens
 * and brushes live in arrays with one slot per color and a last slot for the fallback. Alpha
 * variants live in jagged arrays, one row of alphaLevels steps per slot, built the first time that
 * slot is asked for. Every lookup maps its color index through GetColorIndex first. SetAlpha and
 * DisposeAlpha drop the alpha rows and DisposeAssets drops everything, and later lookups rebuild
 * whatever was dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Qualara.GUI
{
    public abstract class AbstractAssets<TPen, TBrush>
        where TPen : IDisposable
        where TBrush : IDisposable
    {
        /// <summary>
        /// The palette's length fixes the size of every cache, which is colors.Length + 1 with the
        /// last slot holding defaultColor.
        /// </summary>
        private readonly Color[] colors;
        /// <summary>
        /// The lowest alpha that any alpha variant gets; steps whose computed alpha falls below it
        /// are raised to it.
        /// </summary>
        private int minAlpha;
        /// <summary>
        /// The number of alpha steps per color; it must be at least 1 for the alpha lookups to find
        /// a slot.
        /// </summary>
        private int alphaLevels;
        private readonly Color defaultColor;
        /// <summary>
        /// Decides whether Dispose releases the cached objects or leaves them alone.
        /// </summary>
        private readonly bool disposeAssets;

        /// <summary>
        /// These stay null until the first GetBrush or GetPen call fills every slot at once.
        /// </summary>
        private TBrush[] brushes;
        private TPen[] pens;
        /// <summary>
        /// Each row stays null until GetAlphaBrushes or GetAlphaPens builds it for that slot.
        /// </summary>
        private TBrush[][] alphaBrushes;
        private TPen[][] alphaPens;

        protected abstract TBrush CreateBrush(Color color);
        protected abstract TPen CreatePen(Color color, int width = 1);

        /// <summary>
        /// Throws on a null or empty palette, so GetColorIndex always has colors to wrap over.
        /// </summary>
        public AbstractAssets(Color[] colors, Color defaultColor, int minAlpha, int alphaLevels, bool disposeAssets)
        {
            if(colors == null) {
                throw new ArgumentNullException(nameof(colors));
            }
            if(colors.Length == 0) {
                throw new ArgumentException("Array of colors can't be empty", nameof(colors));
            }

            this.colors = colors;
            this.defaultColor = defaultColor;
            SetAlpha(minAlpha, alphaLevels);
            brushes = null;
            pens = null;
            this.disposeAssets = disposeAssets;
        }

        /// <summary>
        /// Changing the alpha settings disposes the existing alpha rows and allocates empty outer
        /// arrays, while the plain pens and brushes are kept.
        /// </summary>
        [SuppressMessage("ReSharper", "UseArrayEmptyMethod")]
        internal void SetAlpha(int newMinAlpha, int newAlphaLevels)
        {
            DisposeAlpha();
            minAlpha = newMinAlpha;
            alphaLevels = newAlphaLevels;
            alphaBrushes = new TBrush[colors.Length + 1][];
            alphaPens = new TPen[colors.Length + 1][];
        }

        /// <summary>
        /// Disposes every alpha pen and brush built so far and nulls both outer arrays, which
        /// GetAlphaBrushes and GetAlphaPens recreate on demand.
        /// </summary>
        internal void DisposeAlpha()
        {
            if(alphaPens != null) {
                foreach(var c in alphaPens) {
                    if(c!=null)
                    foreach(var f in c) {
                        f?.Dispose();
                    }
                }
                alphaPens = null;
            }

            if(alphaBrushes != null) {
                foreach(var c in alphaBrushes) {
                    if(c != null)
                    foreach(var f in c) {
                        f?.Dispose();
                    }
                }
                alphaBrushes = null;
            }
        }

        public int Count => colors.Length;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TBrush GetBrush(int colorIndex)
        {
            if(brushes == null) {
                brushes = new TBrush[colors.Length + 1];
                for(var i = 0; i < colors.Length; i++) {
                    brushes[i] = CreateBrush(colors[i]);
                }
                // The fallback brush goes in the extra last slot, which is reached by negative
                // indexes.
                brushes[brushes.Length - 1] = CreateBrush(defaultColor);
            }
            return brushes[GetColorIndex(colorIndex)];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TPen GetPen(int colorIndex)
        {
            if(pens == null) {
                pens = new TPen[colors.Length + 1];
                for(var i = 0; i < colors.Length; i++) {
                    pens[i] = CreatePen(colors[i]);
                }
                pens[pens.Length - 1] = CreatePen(defaultColor);
            }
            return pens[GetColorIndex(colorIndex)];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TBrush GetBrush(int colorIndex, double alphaRatio)
        {
            // Maps a ratio from 0 to 1 onto a step. With alphaLevels 8, a ratio of 0.5 gives 4,
            // and 1.0 gives 8, which is clamped to 7; negative ratios clamp to 0.
            return GetAlphaBrushes(colorIndex)[Math.Max(0, Math.Min(alphaLevels - 1, (int)(alphaLevels * alphaRatio)))];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TBrush GetAlphaBrush(int colorIndex, int alpha)
        {
            // Uses the same mapping from an alpha of 0 to 255. With 8 levels, an alpha of 100
            // gives 800 / 255.0 = 3.1, which is truncated to 3.
            return GetAlphaBrushes(colorIndex)[Math.Max(0, Math.Min(alphaLevels - 1, (int)(alphaLevels * alpha / 255.0)))];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IList<TBrush> GetAlphaBrushes(int colorIndex)
        {
            var idx = GetColorIndex(colorIndex);
            if(alphaBrushes == null) {
                alphaBrushes = new TBrush[colors.Length + 1][];
            }
            var brushes = alphaBrushes[idx];
            if(brushes == null) {
                alphaBrushes[idx] = brushes = new TBrush[alphaLevels];
                var color = idx == colors.Length ? defaultColor : colors[idx];
                for(var i = 0; i < alphaLevels; i++) {
                    // Step i gets alpha i * 256 / alphaLevels, raised to minAlpha. With 8 levels
                    // and minAlpha 40 the steps are 40, 40, 64, 96 and so on up to 224. A minAlpha
                    // above 255 makes Color.FromArgb throw.
                    var newColor = Color.FromArgb(Math.Max(minAlpha, i * 256 / alphaLevels), color);
                    brushes[i] = CreateBrush(newColor);
                }
            }
            return brushes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TPen GetPen(int colorIndex, double alphaRatio)
        {
            return GetAlphaPens(colorIndex)[Math.Max(0, Math.Min(alphaLevels - 1, (int)(alphaLevels * alphaRatio)))];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IList<TPen> GetAlphaPens(int colorIndex)
        {
            var idx = GetColorIndex(colorIndex);
            if(alphaPens == null) {
                alphaPens = new TPen[colors.Length + 1][];
            }
            var pens = alphaPens[idx];
            if(pens == null) {
                alphaPens[idx] = pens = new TPen[alphaLevels];
                var color = idx == colors.Length ? defaultColor : colors[idx];
                for(var i = 0; i < alphaLevels; i++) {
                    var newColor = Color.FromArgb(Math.Max(minAlpha, i * 256 / alphaLevels), color);
                    pens[i] = CreatePen(newColor);
                }
            }
            return pens;
        }

        /// <summary>
        /// Negative indexes select the fallback slot, and all others wrap around. With 5 colors,
        /// index 7 gives 2 and -1 gives 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetColorIndex(int colorIndex)
        {
            if(colors.Length == 0 || colorIndex < 0) {
                return colors.Length;
            }
            return colorIndex % colors.Length;
        }

        /// <summary>
        /// After this, every getter rebuilds its cache lazily on the next call.
        /// </summary>
        public void DisposeAssets()
        {
            if(pens != null) {
                foreach(TPen f in pens) {
                    f?.Dispose();
                }
                pens = null;
            }

            if(brushes != null) {
                foreach(TBrush f in brushes) {
                    f?.Dispose();
                }
                brushes = null;
            }

            DisposeAlpha();
        }

        /// <summary>
        /// Releases the caches only when the constructor's disposeAssets flag was true; otherwise
        /// they remain.
        /// </summary>
        public void Dispose()
        {
            if(disposeAssets)
                DisposeAssets();
        }
    }
}
