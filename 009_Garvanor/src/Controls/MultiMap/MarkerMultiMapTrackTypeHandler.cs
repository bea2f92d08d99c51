/*
 * Connects marker features of a non-reference line to the reference-line features that share their
 * GlobalId. When fillInMissingFeatures is set, it returns the unmatched non-reference features for
 * drawing. Unlike the annotation handler, it ignores loadedConnectors and matches by id alone.
 * Connectors are only added to a newly created ConnectorSet.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using NorveRel.MultiMap;
using NorveRel.Orth;

namespace Garvanor.Controls.MultiMap
{
	internal class MarkerMultiMapTrackTypeHandler : IMultiMapTrackTypeHandler
	{
		public IGarvanorMultiMapControllerBase Parent { get; set; }

		public IList<ILineFeature> BuildConnectors(ref ConnectorSet set,
			IVarietyLine fromLine, IVarietyLine toLine,
			IDictionary<Qualara.Db.NumId, IEnumerable<ILineFeature>> refFeatures,
			IDictionary<Qualara.Db.NumId, IEnumerable<ILineFeature>> nonRefFeaturesMap,
			IEnumerable<ILineFeature> nonRefFeatures,
			bool fillInMissingFeatures, ITrackRelationSet loadedConnectors)
		{
			var setNeedsBuilding = false;
			if (set?.Connectors == null)
			{
				set = new ConnectorSet(fromLine, toLine);
				setNeedsBuilding = true;
			}

			var featuresToRender = new List<ILineFeature>();
			var connectedFeatureIds = new HashSet<Qualara.Db.NumId>();
			if (nonRefFeatures == null)
			{
				if (nonRefFeaturesMap == null)
					throw new System.ArgumentException("Both nonRefFeaturesMap and nonRefFeatures were null");
				// The map is flattened, skipping null groups and null features inside them.
				nonRefFeatures = nonRefFeaturesMap.Values.Where(v => v != null)
					.SelectMany(v => v, (v, f) => new { v, f })
					.Where(a => a.f != null).Select(a => a.f);
			}
			foreach (var nonRefFeature in nonRefFeatures)
			{
				if (!refFeatures.TryGetValue(nonRefFeature.GlobalId, out var featuresToConnect))
				{
					if (fillInMissingFeatures)
						featuresToRender.Add(nonRefFeature);
				}
				else if (setNeedsBuilding)
				{
					foreach (var refFeature in featuresToConnect)
					{
						var connector = new FeatureLineConnector(refFeature, nonRefFeature);
						set.Connectors.Add(connector);
						// Only the reference-side feature is indexed in ConnectorsByFeature.
						set.ConnectorsByFeature.Add(refFeature.ToItemHighlight(), connector);
					}
					connectedFeatureIds.Add(nonRefFeature.GlobalId);
				}
			}
			if (setNeedsBuilding)
				set.DistinctConnectedFeatureCount = connectedFeatureIds.Count;
			return featuresToRender;
		}

		public MultiMapExportModel PrepareForExport()
		{
			return new MultiMapExportModel();
		}
	}
}
