/*
 * Lane with a key object, a call that inverts its elements, and a gray flag.
 */
namespace Garvanor.Elements.Tracks
{
    public interface ITrackLane
    {
        object LaneKey { get; }
        void InvertElements();

        bool IsGray { get; set; }
    }
}
