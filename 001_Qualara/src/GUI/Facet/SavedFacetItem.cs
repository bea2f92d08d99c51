using System;
using System.Windows.Forms;

namespace Qualara.GUI.Facet
{
    /// <summary>
    /// A picked item of a saved facet layout: its name and, unless it is in the middle, its side, as
    /// "Name" or "Name:Left".
    /// </summary>
    public struct SavedFacetItem
    {
        private const char SEPARATOR = ':';

        public readonly string Name;
        public readonly DockStyle DockStyle;

        public SavedFacetItem(string name, DockStyle dockStyle)
        {
            Name = name;
            DockStyle = dockStyle;
        }

        public override string ToString()
        {
            return DockStyle == DockStyle.None ? Name : Name + SEPARATOR + DockStyle;
        }

        /// <summary>
        /// False for an empty name or an unknown side.
        /// </summary>
        public static bool TryParse(string text, out SavedFacetItem item)
        {
            item = default(SavedFacetItem);
            if (string.IsNullOrWhiteSpace(text))
                return false;
            var name = text.Trim();
            var dockStyle = DockStyle.None;
            int i = name.LastIndexOf(SEPARATOR);
            if (i >= 0)
            {
                if (!Enum.TryParse(name.Substring(i + 1), out dockStyle) || !Enum.IsDefined(typeof(DockStyle), dockStyle))
                    return false;
                name = name.Substring(0, i);
            }
            if (name.Length == 0)
                return false;
            item = new SavedFacetItem(name, dockStyle);
            return true;
        }
    }
}
