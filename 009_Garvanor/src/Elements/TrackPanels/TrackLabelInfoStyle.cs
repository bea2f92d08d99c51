/*
 * Choices for the extra info in a track label: none, statistics or description.
 */
namespace Garvanor.Elements.TrackPanels
{
    public enum TrackLabelInfoStyle
    {
        None,
        Statistics,
        Description
    }
}
