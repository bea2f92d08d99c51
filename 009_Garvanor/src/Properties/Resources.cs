/*
 * Supplies every image and icon the screens ask for without loading any file. Each property is
 * expression-bodied, so every read calls Blank or BlankIcon again and returns a new object that
 * the caller owns and should dispose. The bitmaps are 16 by 16, except spinner_large at 32 by 32.
 * The two icons are built by writing a single-image .ico file into memory and loading it.
 */
using System.Drawing;

namespace Garvanor.Properties
{
    /// <summary>
    /// The program's images. They are blank placeholders (transparent bitmaps of the size the
    /// screens expect), made here in code; each call hands out a new image, as a resource
    /// manager does.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The ARGB format gives the bitmap an alpha channel; an RGB format would have nothing to
        /// make its pixels transparent.
        /// </summary>
        private static Bitmap Blank(int width, int height)
        {
            return new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        }

        /// <summary>A fully transparent 32-bit icon, written as an .ico stream.</summary>
        private static Icon BlankIcon(int size)
        {
            // Byte counts for the icon's parts: colour pixels at 4 bytes each, an AND mask of one
            // bit per pixel with each row padded to 4 bytes, and a 40-byte header in front. For
            // size 16: pixels = 1024, mask = 16 rows of 4 bytes = 64, image = 40 + 1024 + 64 =
            // 1128.
            int pixels = size * size * 4, mask = size * ((size + 31) / 32 * 4), image = 40 + pixels + mask;
            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(stream);
            // Icon directory: reserved 0, type 1 for an icon, and one image. Its 16-byte entry
            // follows with width, height, no palette, reserved, one plane, 32 bits, the image's
            // byte size and offset 22, which lies just past the 6-byte directory and this entry.
            writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
            writer.Write((byte)size); writer.Write((byte)size); writer.Write((byte)0); writer.Write((byte)0);
            writer.Write((short)1); writer.Write((short)32); writer.Write(image); writer.Write(6 + 16);
            // Bitmap header: the height is written doubled because an icon's bitmap holds the
            // colour rows and then the mask rows. Compression is 0, then come the pixel-plus-mask
            // byte count and four zero fields.
            writer.Write(40); writer.Write(size); writer.Write(size * 2); writer.Write((short)1); writer.Write((short)32);
            writer.Write(0); writer.Write(pixels + mask); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
            // All-zero pixels have alpha 0, and the all-ones mask below also marks every pixel as
            // showing the background, so the icon draws nothing either way.
            writer.Write(new byte[pixels]);
            for (int i = 0; i < mask; i++) writer.Write((byte)0xFF);
            writer.Flush();
            // Rewound so the Icon constructor reads from the directory at byte 0.
            stream.Position = 0;
            return new Icon(stream);
        }

        /// <summary>
        /// A new bitmap on each read: two reads of the same property give two separate objects, and
        /// each must be disposed on its own.
        /// </summary>
        internal static Bitmap AddIn => Blank(16, 16);
        internal static Bitmap ArrowDown => Blank(16, 16);
        internal static Bitmap ArrowUp => Blank(16, 16);
        internal static Bitmap DotMatrix => Blank(16, 16);
        internal static Bitmap Help => Blank(16, 16);
        internal static Bitmap Remove => Blank(16, 16);
        internal static Bitmap TraitOntologyBrowserIcon => Blank(16, 16);
        internal static Bitmap aperture_16 => Blank(16, 16);
        internal static Bitmap arrowDownSmall => Blank(16, 16);
        internal static Bitmap arrowUpSmall => Blank(16, 16);
        internal static Bitmap bars0 => Blank(16, 16);
        internal static Bitmap bars1 => Blank(16, 16);
        internal static Bitmap bars2 => Blank(16, 16);
        internal static Bitmap bars3 => Blank(16, 16);
        internal static Bitmap bars4 => Blank(16, 16);
        internal static Bitmap bidir => Blank(16, 16);
        internal static Bitmap blast => Blank(16, 16);
        internal static Bitmap bookmark_add => Blank(16, 16);
        internal static Bitmap drag_handler => Blank(16, 16);
        internal static Bitmap drag_hanlder_highlighted => Blank(16, 16);
        internal static Bitmap export_icon => Blank(16, 16);
        internal static Bitmap eye3 => Blank(16, 16);
        internal static Bitmap geneIcon => Blank(16, 16);
        internal static Bitmap go_previous => Blank(16, 16);
        internal static Bitmap labelsOff => Blank(16, 16);
        internal static Bitmap labelsOn => Blank(16, 16);
        internal static Bitmap markerIcon => Blank(16, 16);
        internal static Bitmap mds => Blank(16, 16);
        internal static Bitmap noColor => Blank(16, 16);
        internal static Bitmap off3d => Blank(16, 16);
        internal static Bitmap on3d => Blank(16, 16);
        internal static Bitmap removeSmall1 => Blank(16, 16);
        internal static Bitmap reset => Blank(16, 16);
        internal static Bitmap rotate_90_ccw => Blank(16, 16);
        internal static Bitmap rotate_90_cw => Blank(16, 16);
        internal static Bitmap rulerCursor => Blank(16, 16);
        internal static Bitmap scatter => Blank(16, 16);
        internal static Bitmap share => Blank(16, 16);
        internal static Bitmap spinner_small => Blank(16, 16);
        internal static Bitmap unidir => Blank(16, 16);
        internal static Bitmap up2 => Blank(16, 16);
        internal static Bitmap spinner_large => Blank(32, 32);

        /// <summary>
        /// Same rule as the bitmaps: each read writes and loads a new stream and a new icon.
        /// </summary>
        internal static Icon bookmark_add_ico => BlankIcon(16);
        internal static Icon bookmark_list_ico => BlankIcon(16);
    }
}
