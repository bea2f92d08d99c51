/*
 * Linker that declines every link: each readiness and existence check returns false, the count is
 * zero, and any load result is reported as empty.
 */
using System.Collections.Generic;
using Garvanor.Elements.Connector;

namespace Garvanor.Controls.Stage
{
	public class ScaffoldPlateLinker : PlateLinkerImpl<bool>
	{
		public override bool CanLink( PlateLink link )
		{
			return false;
		}

		public override bool ReadyToLoadConnectors( PlateLink link )
		{
			return false;
		}

		public override bool ReadyToLinkPlates( PlateLink link,
												object loadedConnectors )
		{
			return false;
		}

		public override bool AnyConnectors( PlateLink link )
		{
			return false;
		}

		public override int CountConnectors( PlateLink link )
		{
			return 0;
		}

		protected override bool DoLoadConnectors( PlateLink link )
		{
			return false;
		}

		protected override bool IsEmpty( bool result )
		{
			// Any load result counts as empty, so a stray load never yields connectors.
			return true;
		}

		protected override IList<ConnectorElement> LinkPlates( PlateLink link,
															   bool loadedConnectors )
		{
			// A fresh empty list instead of null.
			return new List<ConnectorElement>();
		}
	}
}
