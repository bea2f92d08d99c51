
/*
 * Heat track type reusing GenericBpTrackData storage and serialization unchanged.
 */
namespace NorveRel.Plate
{
    public class HeatTrackData : GenericBpTrackData
    {
    }
}
