using System;
using System.Drawing;

namespace Qualara.GUI
{
    public enum TransparentSpinnerStyle
    {
        Default,
        Wheel,
        Flower,
        Custom
    }

    /// <summary>
    /// Colours running from a left colour (position 0) to a right colour (position 1), each
    /// channel, alpha included, changing in proportion.
    /// </summary>
    public sealed class TwoToneGradient : IEquatable<TwoToneGradient>
    {
        public TwoToneGradient(Color leftColor, Color rightColor)
        {
            LeftColor = leftColor;
            RightColor = rightColor;
        }

        /// <summary>
        /// The plain heat gradient, from white to black.
        /// </summary>
        public TwoToneGradient() : this(Color.White, Color.Black)
        {
        }

        /// <summary>
        /// A one-colour gradient, from the colour fully transparent to the colour itself.
        /// </summary>
        public TwoToneGradient(Color color) : this(Color.FromArgb(0, color), color)
        {
        }

        public Color LeftColor { get; }
        public Color RightColor { get; }

        /// <summary>
        /// The colour at the position, which is kept within 0 to 1.
        /// </summary>
        public Color GetColorAt(float position)
        {
            return GetColorAtLinear(position);
        }

        public Color GetColorAtLinear(float position)
        {
            if (float.IsNaN(position))
                position = 0;
            var t = Math.Max(0f, Math.Min(1f, position));
            return Color.FromArgb(
                Mix(LeftColor.A, RightColor.A, t),
                Mix(LeftColor.R, RightColor.R, t),
                Mix(LeftColor.G, RightColor.G, t),
                Mix(LeftColor.B, RightColor.B, t));
        }

        private static int Mix(int left, int right, float t)
        {
            return (int) Math.Round(left + (right - left) * t);
        }

        public bool Equals(TwoToneGradient other)
        {
            return other != null && LeftColor.ToArgb() == other.LeftColor.ToArgb() && RightColor.ToArgb() == other.RightColor.ToArgb();
        }

        public override bool Equals(object obj) => Equals(obj as TwoToneGradient);

        public override int GetHashCode() => LeftColor.ToArgb() * 397 ^ RightColor.ToArgb();
    }
}
