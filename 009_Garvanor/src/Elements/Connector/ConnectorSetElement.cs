/*
 * Base element that holds a connector set and a list of connector elements for subclasses to fill.
 * Visibility is read from the set when one exists. Setting visibility updates the base flag and
 * sends the same value to all connectors in the set.
 */
using System.Collections.Generic;
using LandaNor.EngineLib;

namespace Garvanor.Elements.Connector
{
	public abstract class ConnectorSetElement<T, TE> : BaseElement where T : ConnectorSet where TE : AbstractBaseElement
	{
		public readonly T ConnectorSet;
		protected readonly IList<TE> Connectors;

		public override bool IsVisible
		{
			get
			{
				if (ConnectorSet == null) {
					return base.IsVisible;
				}
				return ConnectorSet.IsVisible;
			}
			set
			{
				base.IsVisible = value;
				if (ConnectorSet != null) {
					ConnectorSet.SetVisibilityForAll(value);
				}
			}
		}

		protected ConnectorSetElement(T connectorSet)
		{
			ConnectorSet = connectorSet;
			Connectors = new List<TE>();
		}
	}
}
