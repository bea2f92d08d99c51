/*
 * Abstract track base adding an overridable HighResLoaded flag for histogram tracks.
 */
namespace NorveRel.Plate
{
	public abstract class HistogramTrackData : TrackData
	{
		public virtual bool HighResLoaded { get; set; }
	}
}
