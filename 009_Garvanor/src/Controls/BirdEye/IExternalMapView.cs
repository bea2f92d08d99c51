/*
 * Map view contract that extends IMapViewBase with a settable ExternalMapMatchController.
 */
namespace Garvanor.Controls.BirdEye
{
	public interface IExternalMapView : IMapViewBase
	{
		ExternalMapMatchController Controller { get; set; }
	}
}
