/*
 * Unpacks a CalculateConnectorsTask into the handler's BuildConnectors call, passing the task's
 * ToReference flag as fillInMissingFeatures.
 */
using System.Collections.Generic;
using NorveRel.MultiMap;
using NorveRel.Orth;

namespace Garvanor.Controls.MultiMap
{
	public static class MultiMapTrackHandlerExtensions
	{
		public static IList<ILineFeature> BuildConnectors(this IMultiMapTrackTypeHandler handler,
			CalculateConnectorsTask task, ref ConnectorSet set, ITrackRelationSet loadedConnectors)
		{
			return handler.BuildConnectors(ref set, task.Line, task.NonRefLine,
				task.RefFeatures, task.NonRefFeaturesMap, task.NonRefFeatures, task.ToReference, loadedConnectors);
		}
	}
}
