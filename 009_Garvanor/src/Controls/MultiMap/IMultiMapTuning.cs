/*
 * Tuning controls for a multi-map display. They cover positions, connector alpha and slope
 * sensitivity, the red/blue marker ratio, and auto-arrange on line edit. Clustering options are
 * kept per track type and can be replaced from restored MultiMapClusteringOptions.
 */
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using Qualara.Statistics.Clustering;

namespace Garvanor.Controls.MultiMap
{
    public interface IMultiMapTuning
    {
        void ResetPositions();

        void SetConnectorVisibility(double alphaFactor);

        void SetConnectorSlopeSensitivity(double sensitivity);

        void SetRedBlueMarkerRatio(double ratio);

        bool AutoArrangeOnLineEdit { get; set; }

        IDictionary<TrackType, ConnectorClusteringOptions> ManualClusteringOptions { get; }

        void SetManualClusteringOptions(MultiMapClusteringOptions restoredOptions);
    }
}
