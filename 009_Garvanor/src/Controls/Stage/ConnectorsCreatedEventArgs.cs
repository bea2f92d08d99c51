/*
 * Event data listing the connector elements created between two tracks.
 */
using System.Collections.Generic;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;

namespace Garvanor.Controls.Stage
{
	public class ConnectorsCreatedEventArgs : System.EventArgs
	{
		public Track FromTrack;
		public Track ToTrack;
		public IList<ConnectorElement> Connectors;
	}
}
