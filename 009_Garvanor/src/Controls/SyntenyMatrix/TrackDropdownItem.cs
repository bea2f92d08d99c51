using static NorveRel.CommonModels.Maps;

namespace Garvanor.Controls.SyntenyMatrix
{
    /// <summary>
    /// One track offered in the track dropdown: its name, its type, and the icon that the type
    /// shows (the grid binds TrackName and IconIndex).
    /// </summary>
    internal class TrackDropdownItem
    {
        public string TrackName { get; }

        public TrackType TrackType { get; }

        public int IconIndex => SyntenyTrackSelector.GetIconIndex(TrackType);

        public TrackDropdownItem(string trackName, TrackType trackType)
        {
            TrackName = trackName;
            TrackType = trackType;
        }

        public override string ToString() => TrackName;
    }
}
