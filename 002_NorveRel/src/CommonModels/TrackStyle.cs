/*
 * Drawing style of a track: background, element and alternate element colours, label visibility
 * and width. The Argb properties expose each colour as an int for storage or serialisation and
 * convert back on set.
 */
using System.Drawing;
using Qualara.Common;
using Qualara.GUI;
using JetBrains.Annotations;

namespace NorveRel.CommonModels
{
    public class TrackStyle
    {
        public Color BackColor { get; set; }
        public Color ElementColor { get; set; }
        public Color AltElementColor { get; set; }
        public bool ShowLabels { get; set; }
        public int Width { get; set; }

        /// <summary>
        /// Empty colours and zero width mean nothing is chosen yet. Labels start visible.
        /// </summary>
        public TrackStyle()
        {
            BackColor = Color.Empty;
            ElementColor = Color.Empty;
            AltElementColor = Color.Empty;
            ShowLabels = true;
        }

        [UsedImplicitly]
        public int BackColorArgb
        {
            // Color.Empty.ToArgb() returns 0, so an unset colour is stored as 0.
            get { return BackColor.ToArgb(); }
            set { BackColor = value.FromArgbSafe(); }
        }

        [UsedImplicitly]
        public int ElementColorArgb
        {
            get { return ElementColor.ToArgb(); }
            set { ElementColor = value.FromArgbSafe(); }
        }

        [UsedImplicitly]
        public int AltElementColorArgb
        {
            get { return AltElementColor.ToArgb(); }
            set { AltElementColor = value.FromArgbSafe(); }
        }
    }
}
