/*
 * Result-set helpers that read a color from three channel columns or from one text column.
 */
using System;
using System.Data;
using System.Drawing;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel
{
    public static class CrsResultSetExtensions
    {

        public static Color GetColor(this QualaraResultSet rs, string rColumn, string gColumn, string bColumn)
        {
            int? red = rs.GetInt32Nullable(rColumn);
            int? green = rs.GetInt32Nullable(gColumn);
            int? blue = rs.GetInt32Nullable(bColumn);

            // A null channel or black (all three zero) gives Color.Empty; other values are clamped
            // to 0..255, e.g. 300, -5, 10 becomes 255, 0, 10.
            if (red != null && blue != null && green != null &&
                (red != 0 || blue != 0 || green != 0))
            {
                return Color.FromArgb(ClipRGB(red.Value), ClipRGB(green.Value), ClipRGB(blue.Value));
            }
            return Color.Empty;
        }

        private static int ClipRGB(int value)
        {
            return Math.Min(255, Math.Max(0, value));
        }

        public static ColorRGB GetColorRGB(this QualaraResultSet rs, string columnName)
        {
            return ColorRGB.FromString(rs.GetString(columnName));
        }
    }
}
