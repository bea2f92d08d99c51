/*
 * Links marker tracks of two physical-map plates by pairing markers that share a name. In auto
 * mode missing tracks are picked from each plate, while manual mode requires marker track types;
 * no separate loading step runs, since the marker elements already on the tracks are joined
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using static NorveRel.CommonModels.Maps;
using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;

namespace Garvanor.Controls.Stage
{
	/// <summary>
	/// Marker plate linking
	/// </summary>
	public class UnknownPlateLinker : MarkerPlateLinkerImpl<bool>
	{
		public override bool CanLink( PlateLink link )
		{
			// Both plates must be physical maps before any track checks are made.
			bool result = base.CanLink( link,
									    MapType.Physical,
										MapType.Physical );
			if (!result) return false;
			if (link.AutoMode)
			{
				// Only tracks not already chosen are filled in; the link is usable only when both
				// resulting tracks are visible.
				link.FromTrack = link.FromTrack ?? GetRelevantTrack( link.FromPlate );
				link.ToTrack = link.ToTrack ?? GetRelevantTrack( link.ToPlate );
				return link.BothTracksVisible;
			}
			
			if (!MARKER_TRACK_TYPES.Contains(link.FromTrackModel.TrackType) || 
				!MARKER_TRACK_TYPES.Contains(link.ToTrackModel.TrackType))
				return false;

			return true;
		}

		private Track GetRelevantTrack( Plate plate )
		{
			// Physical and scaffold plates use their first track; other plates use the first
			// visible heat-map track, or null when there is none.
			if (plate.Model.MapType == MapType.Physical ||
				plate.Model.MapType == MapType.Scaffold)
				return plate.GetFirstTrackOfType<Track>();
			return plate.GetVisibleHeatMapTracks().FirstOrDefault();
		}

		public override bool ReadyToLoadConnectors( PlateLink link )
		{
			if (link.AutoMode)
			{
				link.FromTrack = link.FromTrack ?? GetRelevantTrack( link.FromPlate );
				link.ToTrack = link.ToTrack ?? GetRelevantTrack( link.ToPlate );
			}
			else
			{
				// In manual mode the tracks must have marker track types and both be ready; auto
				// mode fills tracks without these checks.
				if (!FillInTracks( link,
								   MARKER_TRACK_TYPES,
								   MARKER_TRACK_TYPES ))
					return false;
				if (!link.BothTracksReady) return false;
			}

			// Ready only when both tracks expose marker elements.
			return link.FromTrack.GetMarkerElements() !=
				   null && link.ToTrack.GetMarkerElements() !=
				   null;
		}

		public override bool AnyConnectors( PlateLink link )
		{
			var markers = GetCommonMarkersByName( link.FromTrackModel,
												  link.ToTrackModel );
			return markers != null && markers.Any();
		}

		protected override bool DoLoadConnectors( PlateLink link )
		{
			// Nothing is loaded here; the result true makes IsEmpty report the load as non-empty.
			return true;
		}

		protected override bool IsEmpty( bool result )
		{
			return !result;
		}

		public override int CountConnectors( PlateLink link )
		{
			var markers = GetCommonMarkersByName( link.FromTrackModel,
												  link.ToTrackModel );
			if (markers == null) return 0;
			return markers.Count();
		}

		public override bool ReadyToLinkPlates( PlateLink link,
												object loadedConnectors )
		{
			// The loaded value must be a boxed bool; the tracks are rechecked because readiness
			// can change after loading.
			return (bool)loadedConnectors && ReadyToLoadConnectors( link );
		}

		protected override IList<ConnectorElement> LinkPlates( PlateLink link,
															   bool loadedConnectors )
		{
			// Inner join on marker name in the from-track's order: markers without a namesake are
			// dropped, and duplicates multiply, so from-markers A, B, B against to-markers B, C
			// give two connectors, both ending at the to-track's B.
			var connectors = link.FromTrack.GetMarkerElements()
							  .Join( link.ToTrack.GetMarkerElements(),
									 m1 => m1.Name,
									 m2 => m2.Name,
									 ( m1, m2 ) => new ConnectorElement( m1, m2 ) )
							  .ToList();
			return connectors;
		}
	}
}
