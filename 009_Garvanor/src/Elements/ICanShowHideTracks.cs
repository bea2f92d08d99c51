/*
 * Shows or hides a track, named either by its name and id or by its TrackModel.
 */
using Qualara.Db;
using NorveRel.Config;
using Garvanor.Config;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
    public interface ICanShowHideTracks
    {
        void ShowHideTrack(string trackName, NumId trackId, bool showTrack);
        void ShowHideTrack(TrackModel trackModel, bool showTrack);
    }
}
