/*
 * Feature with a floating-point span and a label.
 */
using Qualara.Common;

namespace Garvanor.Tracks
{
    public interface ITrackFeature
    {
        IntervalD Span { get; }
        string Label { get; }
    }
}
