/*
 * Stores a rectangle as mutable 64-bit X, Y, Width and Height. Left and Top mirror X and Y, while
 * Right and Bottom add the extent, so X = 10 with Width = 5 gives Right = 15. Location and Size
 * bridge to the int-based System.Drawing types, and Location64 keeps the full width.
 */
using System.Drawing;

namespace Qualara.Common
{
    public struct Rectangle64
    {
        /// <summary>
        /// Never assigned, so it holds the default with all four values zero.
        /// </summary>
        public static readonly Rectangle64 Empty;

        public Rectangle64(Point location, Size size)
        {
            X = location.X;
            Y = location.Y;
            Width = size.Width;
            Height = size.Height;
        }

        public Rectangle64(long x, long y, long width, long height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        [System.ComponentModel.Browsable(false)]
        public long Bottom => Y + Height;
        
        public long Height { get; set; }
        
        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty => X == 0 && Y == 0 && Width == 0 && Height == 0;
        
        [System.ComponentModel.Browsable(false)]
        public long Left => X;

        [System.ComponentModel.Browsable(false)]
        public Point Location
        {
            get
            {
                // The int casts keep only the low 32 bits in an unchecked context, so values
                // beyond int range do not round-trip.
                return new Point((int)X, (int)Y);
            }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        public Point64 Location64
        {
            get
            {
                return new Point64(X, Y);
            }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        public long Right => X + Width;
        
        [System.ComponentModel.Browsable(false)]
        public Size Size
        {
            get
            {
                // Narrows Width and Height like Location does; the setter widens back without
                // loss.
                return new Size((int)Width, (int)Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        public long Top => Y;
        
        public long Width { get; set; }
        
        public long X { get; set; }
        
        public long Y { get; set; }
    }

}
