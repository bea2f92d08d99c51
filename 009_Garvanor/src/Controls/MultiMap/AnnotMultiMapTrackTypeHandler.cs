/*
 * Builds connectors between annotation features on a reference line and a non-reference line from
 * a loaded set of related feature pairs. When fillInMissingFeatures is set, it also returns the
 * non-reference features that no pair matched. BuildConnectors creates a new ConnectorSet when the
 * caller has none, and only a new set gets filled. If no feature map is given, it groups the flat
 * feature list by GlobalId. BuildConnectorSet then orients the pairs to the from line and turns
 * each pair found in both maps into connectors.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using NorveRel.MultiMap;
using NorveRel.Orth;

namespace Garvanor.Controls.MultiMap
{
	internal class AnnotMultiMapTrackTypeHandler : IMultiMapTrackTypeHandler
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
			// A set that already has a Connectors list is kept as it is and nothing is added to
			// it; only a newly created set is marked for building.
			if (set?.Connectors == null)
			{
				set = new ConnectorSet(fromLine, toLine);
				setNeedsBuilding = true;
			}

			if (nonRefFeaturesMap == null)
			{
				if (nonRefFeatures == null)
					throw new System.ArgumentException("Both nonRefFeaturesMap and nonRefFeatures were null");
				// Features that share a GlobalId end up under one key, so one pair can reach
				// several non-reference features.
				var map = new SparseMultiDictionary<Qualara.Db.NumId, ILineFeature>();
				foreach (var featuresForLine in nonRefFeatures)
				{
					map.Add(featuresForLine.GlobalId, featuresForLine);
				}
				nonRefFeaturesMap = map;
			}

			// fillInMissingFeatures becomes the toReference flag, and setNeedsBuilding becomes
			// buildConnectors.
			return BuildConnectorSet(set, fromLine.LineId, loadedConnectors,
				refFeatures, nonRefFeaturesMap, fillInMissingFeatures, setNeedsBuilding);
		}

		private IList<ILineFeature> BuildConnectorSet(ConnectorSet set, Qualara.Db.NumId fromLineId, ITrackRelationSet connectors,
			IDictionary<Qualara.Db.NumId, IEnumerable<ILineFeature>> refFeatures,
			IDictionary<Qualara.Db.NumId, IEnumerable<ILineFeature>> nonRefFeatures,
			bool toReference, bool buildConnectors)
		{
			// With no loaded relations there are no connectors and no leftovers, and
			// DistinctConnectedFeatureCount is left unset.
			if (connectors == null)
				return new List<ILineFeature>();

			var pairs = connectors.GetConnectedPairs();
			// If the relations were loaded from the other line's side, each pair is swapped so
			// FromFeatureId belongs to fromLineId and ToFeatureId to the other line.
			if (connectors.FromTrackId != fromLineId)
				pairs = pairs.Select(p => new RelatedFeaturePair(p.ToFeatureId, p.FromFeatureId));

			var mappedFeatureIds = new HashSet<Qualara.Db.NumId>();
			foreach (var pair in pairs)
			{
				// Features that are not included in the corresponding map may be ignored.
				if (!refFeatures.TryGetValue(pair.FromFeatureId, out var fromFeatures))
					continue;
				if (!nonRefFeatures.TryGetValue(pair.ToFeatureId, out var toFeatures))
					continue;

				if (toReference)
				{
					mappedFeatureIds.Add(pair.ToFeatureId);
				}

				if (buildConnectors)
				{
					// Every pair of from and to features gets a connector: 2 from features and 3
					// to features give 6 connectors. Each connector is indexed under both of its
					// features.
					foreach (var fromFeature in fromFeatures)
						foreach (var toFeature in toFeatures)
						{
							var connector = new FeatureLineConnector(fromFeature, toFeature);
							set.Connectors.Add(connector);
							set.ConnectorsByFeature.Add(fromFeature.ToItemHighlight(), connector);
							set.ConnectorsByFeature.Add(toFeature.ToItemHighlight(), connector);
						}
				}
			}

			if (buildConnectors)
				set.DistinctConnectedFeatureCount = set.Connectors?.Count;

			// The non-reference map is flattened, and any feature whose GlobalId appeared as a
			// matched pair's ToFeatureId is dropped.
			return !toReference
						? new List<ILineFeature>()
						: new List<ILineFeature>(nonRefFeatures.Values.SelectMany(features => features,
							(features, feature) =>
							new { features, feature })
							.Where(a => !mappedFeatureIds.Contains(a.feature.GlobalId))
							.Select(a => a.feature));
		}

		public MultiMapExportModel PrepareForExport()
		{
			return new AnnotMultiMapExportModel();
		}
	}
}
