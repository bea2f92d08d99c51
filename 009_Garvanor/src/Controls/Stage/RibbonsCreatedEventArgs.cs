/*
 * Event data for ribbons created between two tracks, with shortcuts to the tracks' parent plates.
 */
using System.Collections.Generic;
using NorveRel.Plate;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;

namespace Garvanor.Controls.Stage
{
	public class RibbonsCreatedEventArgs : System.EventArgs
	{
		public Track FromTrack;
		public Track ToTrack;
		public IList<TrackConnectorRibbon> Ribbons;

		/// <summary>
		/// Null when the track's parent is not a Plate; FromTrack and ToTrack must be set before
		/// these are read.
		/// </summary>
		public Plate FromPlate => FromTrack.Parent as Plate;
		public Plate ToPlate => ToTrack.Parent as Plate;
	}
}
