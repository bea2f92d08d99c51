/*
 * Holds a user's display state for a track: visibility, collapse, display mode, order and size,
 * plus separate visibility and display mode for the horizontal window.
 */
using NorveRel.CommonModels;

namespace NorveRel.Tracks
{
    public class TrackUserSettings
    {
        // For visibility state.
        public bool Visibility { get; set; }
        public bool Collapsed { get; set; }

        // For display mode state.
        public DisplayMode DisplayMode { get; set; }
        public int OrderNo { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        // These are for horizontal window
        public bool HorizontalVisited { get; set; }
        public bool HorizontalVisibility { get; set; }
        public DisplayMode HorizontalDisplayMode { get; set; }

        /// <summary>
        /// Only Visibility starts true; other flags start false, numbers at zero and display modes
        /// at their enum default.
        /// </summary>
        public TrackUserSettings()
        {
            Visibility = true;
        }
    }
}
