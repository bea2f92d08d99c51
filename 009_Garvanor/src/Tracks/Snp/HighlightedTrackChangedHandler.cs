/*
 * Declares the handler signature for a change of the highlighted track.
 */
namespace Garvanor.Tracks.Snp
{
    public delegate void HighlightedTrackChangedHandler(object sender, TrackChangedEventArgs e); 
}
