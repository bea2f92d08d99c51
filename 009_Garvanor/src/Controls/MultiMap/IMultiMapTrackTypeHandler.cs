/*
 * Handles one track type under a multi-map controller. BuildConnectors takes its ConnectorSet by
 * ref, so it can replace the caller's set. It links features of two lines, and both the
 * non-reference feature map and the non-reference feature list may be null. PrepareForExport
 * yields an export model.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.MultiMap;
using NorveRel.Orth;
using JetBrains.Annotations;

namespace Garvanor.Controls.MultiMap
{
    public interface IMultiMapTrackTypeHandler 
    {
        IGarvanorMultiMapControllerBase Parent { get; set; }

        IList<ILineFeature> BuildConnectors(ref ConnectorSet @set, IVarietyLine fromLine, IVarietyLine toLine,
            IDictionary<NumId, IEnumerable<ILineFeature>> refFeatures,
            [CanBeNull] IDictionary<NumId, IEnumerable<ILineFeature>> nonRefFeaturesMap,
            [CanBeNull] IEnumerable<ILineFeature> nonRefFeatures, bool fillInMissingFeatures,
            ITrackRelationSet loadedConnectors);

        MultiMapExportModel PrepareForExport();
    }
}
