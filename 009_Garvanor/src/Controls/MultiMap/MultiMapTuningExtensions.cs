/*
 * Turns saved gene and marker density settings into MultiMapClusteringOptions keyed by categorized
 * track type and hands them to the tuning header. A null config changes nothing.
 */
using System.Collections.Generic;
using NorveRel.Config;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
	public static class MultiMapTuningExtensions
	{
		public static void SetManualClusteringOptions(this IMultiMapTuning header, TrackClusteringOptionsConfig restoredOptions)
		{
			if (restoredOptions == null)
				return;

			var restored = new MultiMapClusteringOptions {
				RibbonDensity = new Dictionary<NorveRel.CommonModels.Maps.TrackType, double>()
			};
			// When Genes or Markers is missing, that category is left out of RibbonDensity.
			if (restoredOptions.Genes != null)
				restored.RibbonDensity[MultiMapUtils.CategorizeTrackType(NorveRel.CommonModels.Maps.TrackType.ANNOT_TRACK)] = restoredOptions.Genes.Density;
			if (restoredOptions.Markers != null)
				restored.RibbonDensity[MultiMapUtils.CategorizeTrackType(NorveRel.CommonModels.Maps.TrackType.MARKER_TRACK)] = restoredOptions.Markers.Density;

			header.SetManualClusteringOptions(restored);
		}
	}
}
