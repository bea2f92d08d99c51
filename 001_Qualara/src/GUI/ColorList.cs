/*
 * Caches GDI+ pens and brushes for a palette of colors, and builds sets of translucent brushes
 * that map a number to a brush. AbstractColorList holds the colors, the default color and the
 * alpha settings. On the thread that constructed it, it lazily builds one assets object and reuses
 * it; every other thread gets a new assets object, created with its dispose flag set, on each
 * call. Changing Colors or DefaultColor disposes the cached assets, so the next GetAssets call
 * rebuilds them. Disposing an attached parent control also disposes the list. BrushRangeSet stands
 * apart: it spreads alpha values evenly over a fixed number of brushes and picks one by scaling a
 * magnitude into the index range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Maps an integer magnitude in [MinMagnitude, MaxMagnitude] linearly onto a fixed array of
    /// brushes, and owns every brush it holds until Dispose.
    /// </summary>
    public class BrushRangeSet : IDisposable
    {
        public readonly int MinMagnitude;
        public readonly int MaxMagnitude;
        private readonly int magnitudeRange;
        private readonly Brush[] brushes;
        
        public int Count => brushes.Length;
        
        /// <summary>
        /// Only validates and sizes the array, leaving every slot null until SetBrush fills it.
        /// When minMagnitude equals maxMagnitude, magnitudeRange is 0 and GetBrush switches to
        /// direct indexing.
        /// </summary>
        public BrushRangeSet(int minMagnitude, int maxMagnitude, int count)
        {
            if (minMagnitude > maxMagnitude)
                throw new ArgumentException("minMagnitude must be lower than or equal to maxMagnitude");
            if (count <= 0)
                throw new ArgumentException("count must be positive", nameof(count));
            MinMagnitude = minMagnitude;
            MaxMagnitude = maxMagnitude;
            magnitudeRange = maxMagnitude - minMagnitude;
            brushes = new Brush[count];
        }

        /// <summary>
        /// The alpha bounds also serve as the magnitude bounds, so GetBrush(alpha) returns the
        /// brush whose alpha is closest at or below that value.
        /// </summary>
        public BrushRangeSet(Color color, int minAlpha, int maxAlpha, int count)
            :this(minAlpha, maxAlpha, count)
        {
            CreateBrushes(color, minAlpha, maxAlpha, count);
        }

        public BrushRangeSet(Color color, int minAlpha, int maxAlpha, int minMagnitude, int maxMagnitude, int count)
            : this(minMagnitude, maxMagnitude, count)
        {
            CreateBrushes(color, minAlpha, maxAlpha, count);
        }

        /// <summary>
        /// Alphas step evenly with integer division. For example, minAlpha 5, maxAlpha 255 and
        /// count 5 give a diff of 250 over 4 steps, so the alphas are 5, 67, 130, 192 and 255.
        /// </summary>
        private void CreateBrushes(Color color, int minAlpha, int maxAlpha, int count)
        {
            if (minAlpha < 0 || minAlpha > 255)
                throw new ArgumentException("minAlpha must be between 0 and 255", nameof(minAlpha));
            if (maxAlpha < 0 || maxAlpha > 255)
                throw new ArgumentException("maxAlpha must be between 0 and 255", nameof(maxAlpha));

            var diff = maxAlpha - minAlpha;
            // When count is 1 the divisor is held at 1 instead of 0, so the single brush gets
            // minAlpha.
            var countMin1 = Math.Max(count - 1, 1);

            for (var i = 0; i < count; i++)
            {
                this.brushes[i] = new SolidBrush(Color.FromArgb(minAlpha + i * diff / countMin1, color));
            }
        }
        
        /// <summary>
        /// Returns the brush that was in the slot, which is no longer disposed by this set. The new
        /// brush is disposed together with the others in Dispose.
        /// </summary>
        public Brush SetBrush(int index, Brush brush)
        {
            var ret = brushes[index];
            brushes[index] = brush;
            return ret;
        }

        /// <summary>
        /// Scales the offset from MinMagnitude onto the last index. With a range of 0 to 100 and 5
        /// brushes, magnitude 50 gives 50*4/100 = 2. A magnitude outside the range produces an
        /// index outside the array. With a zero range, only MinMagnitude yields a valid index.
        /// </summary>
        public Brush GetBrush(int magnitude)
        {
            if (magnitudeRange == 0) return brushes[magnitude - MinMagnitude];
            return brushes[(magnitude - MinMagnitude) * (brushes.Length - 1) / magnitudeRange];
        }

        /// <summary>
        /// Each slot is nulled after disposal, so a second Dispose call finds nothing left to
        /// release.
        /// </summary>
        public void Dispose()
        {
            for (var i = 0; i < brushes.Length; i++)
            {
                brushes[i]?.Dispose();
                brushes[i] = null;
            }
        }
    }

    public class ColorList : AbstractColorList<ColorList.Assets>
    {
        /// <summary>
        /// Stores the alpha settings for assets built later and pushes them into the assets already
        /// cached, if any. Unlike the Colors and DefaultColor setters, this does not discard the
        /// cached assets.
        /// </summary>
        public void PrepareAlpha(int minAlpha, int alphaLevels)
        {
            this.MinAlpha = minAlpha;
            this.AlphaLevels = alphaLevels;
            this.LocalAssets?.SetAlpha(minAlpha, alphaLevels);
        }

        public ColorList(IList<Color> colors = null, Color? defaultColor = null, Control parentControl = null)
            : base(colors, defaultColor, parentControl)
        {
        }

        protected override void DisposeLocalAssets(Assets assets)
        {
            assets.DisposeAssets();
        }

        protected override Assets CreateAssets(Color[] colors, Color defaultColor, int minAlpha, int alphaLevels, bool alwaysDispose)
        {
            return new Assets(colors, defaultColor, minAlpha, alphaLevels, alwaysDispose);
        }

        public class Assets : AbstractAssets<Pen, Brush>, IColorAssets
        {
            public Assets(Color[] colors, Color defaultColor, int minAlpha, int alphaLevels, bool disposeAssets) : base(colors, defaultColor, minAlpha, alphaLevels, disposeAssets)
            {
            }

            protected override Brush CreateBrush(Color color)
            {
                return new SolidBrush(color);
            }

            /// <summary>
            /// A width of 1 uses the plain color constructor. Any other width builds the pen from a
            /// new SolidBrush of that color.
            /// </summary>
            protected override Pen CreatePen(Color color, int width = 1)
            {
                return width == 1 ? new Pen(color) : new Pen(new SolidBrush(color), width);
            }
        }
    }

    /// <summary>
    /// Builds assets directly from a color array, with Color.Empty as the default color and fixed
    /// alpha settings of 5 minimum and 32 levels.
    /// </summary>
    public class ColorAssets : ColorList.Assets
    {
        public ColorAssets([JetBrains.Annotations.NotNull] Color[] colors, bool disposeAssets)
            : base(colors, Color.Empty, 5, 32, disposeAssets)
        {}
    }

    public abstract class AbstractColorList<T>: IDisposable where T: class, IDisposable
    {
        /// <summary>
        /// Holds the assets reused on the owner thread. It is null until the first GetAssets call
        /// there, and again after any setter or Dispose clears it.
        /// </summary>
        protected T LocalAssets;
        private readonly int ownerThreadId;
        private Control parentControl;

        private Color[] _colors;
        private Color _defaultColor;
        private int _alphaLevels;
        private int _minAlpha;

        public IList<Color> Colors
        {
            get { return _colors; }
            set
            {
                // Copies the input, so later changes to the caller's list have no effect. A null
                // value becomes an empty array rather than the constructor's default of a single
                // blue color.
                this._colors = value?.ToArray() ?? new Color[0];
                if (this.LocalAssets != null)
                {
                    this.DisposeLocalAssets(this.LocalAssets);
                    this.LocalAssets = null;
                }
            }
        }

        public int Count => _colors?.Length ?? 0;

        public Color DefaultColor
        {
            get { return _defaultColor; }
            set
            {
                this._defaultColor = value;
                if (this.LocalAssets != null)
                {
                    this.DisposeLocalAssets(this.LocalAssets);
                    this.LocalAssets = null;
                }
            }
        }

        protected abstract void DisposeLocalAssets(T assets);

        protected abstract T CreateAssets(Color[] colors, Color defaultColor, int minAlpha, int alphaLevels, bool alwaysDispose);

        public int AlphaLevels
        {
            get { return this._alphaLevels; }
            protected set { this._alphaLevels = value; }
        }

        public int MinAlpha
        {
            get { return this._minAlpha; }
            protected set { this._minAlpha = value; }
        }
        
        /// <summary>
        /// On the constructing thread, the cached assets are created once with a dispose flag of
        /// false and then returned on each call. From any other thread, new assets are built every
        /// time with the flag set to true, and nothing is cached or shared across threads.
        /// </summary>
        public virtual T GetAssets()
        {
            if (Thread.CurrentThread.ManagedThreadId == this.ownerThreadId)
            {
                return this.LocalAssets ?? (this.LocalAssets = CreateAssets(this._colors, this._defaultColor, this._minAlpha, this._alphaLevels, false));
            }

            return CreateAssets(this._colors, this._defaultColor, this._minAlpha, this._alphaLevels, true);
        }

        public virtual void Dispose()
        {
            if (this.LocalAssets != null)
            {
                this.DisposeLocalAssets(this.LocalAssets);
                this.LocalAssets = null;
            }
        }

        /// <summary>
        /// Without arguments, the palette is a single blue color with gray as the default, 32 alpha
        /// levels and a minimum alpha of 5. The constructing thread's id decides which callers
        /// share LocalAssets.
        /// </summary>
        protected AbstractColorList(IList<Color> colors = null, Color? defaultColor = null, Control parentControl = null, int alphaLevels = 32, int minAlpha = 5)
        {
            this.ownerThreadId = Thread.CurrentThread.ManagedThreadId;
            this.LocalAssets = null;

            this._colors = colors?.ToArray() ?? new []{Color.Blue};
            this._defaultColor = defaultColor ?? Color.Gray;
            this._alphaLevels = alphaLevels;
            this._minAlpha = minAlpha;

            this.parentControl = parentControl;
            if (parentControl != null)
            {
                parentControl.Disposed += this.parentControl_Disposed;
            }
        }

        /// <summary>
        /// Unsubscribes first, so the control holds no reference back to this list. It then
        /// releases the cached assets and drops the control reference.
        /// </summary>
        private void parentControl_Disposed(object sender, EventArgs e)
        {
            if (this.parentControl != null)
            {
                this.parentControl.Disposed -= this.parentControl_Disposed;
            }

            this.Dispose();
            this.parentControl = null;
        }
    }
}
