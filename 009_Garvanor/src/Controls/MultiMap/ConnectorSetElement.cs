/*
 * Wraps a connector set with one ribbon element per ribbon, each tagged with the set's key.
 * CreateRibbons builds the list, and DisposeRibbons releases the polygons of every element in the
 * current list.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
	internal class ConnectorSetElement
	{
		public readonly ConnectorSet ConnectorSet;
		public IList<RibbonElement> RibbonElements;

		public ConnectorSetElement(ConnectorSet connectorSet)
		{
			ConnectorSet = connectorSet;
			CreateRibbons();
		}

		public void DisposeRibbons()
		{
			if (RibbonElements != null)
			{
				foreach (var ribbon in RibbonElements)
				{
					ribbon.Body.Dispose();
					ribbon.LeftPiece.Dispose();
					ribbon.RightPiece.Dispose();
				}
			}
		}

		public void CreateRibbons()
		{
			// When the set has no Ribbons, the list stays null, and DisposeRibbons then does
			// nothing.
			RibbonElements = ConnectorSet.Ribbons?.Select(r => new RibbonElement(r, ConnectorSet.GetKey())).ToList();
		}
	}
}
