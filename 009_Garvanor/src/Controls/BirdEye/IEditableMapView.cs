/*
 * Map view contract that extends IMapViewBase with a settable MapMatchingController.
 */
namespace Garvanor.Controls.BirdEye
{
	public interface IEditableMapView : IMapViewBase
    {
		MapMatchingController MatchingController { get; set; }
	}
}
