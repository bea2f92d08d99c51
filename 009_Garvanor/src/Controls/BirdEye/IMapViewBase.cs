/*
 * Base map view: reports the ExternalFileItems it supports, updates for given flags, and has a
 * write-only Enabled.
 */
namespace Garvanor.Controls.BirdEye
{
	public interface IMapViewBase
	{
		ExternalFileItems SupportedItems { get; }
		void Update(ExternalFileItems updatedItems);
		bool Enabled { set; }
	}
}
