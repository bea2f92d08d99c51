using NorveRel.CommonModels;
using NorveRel.Plate;
using Qualara.GUI;

namespace Garvanor.Forms
{
    /// <summary>
    /// One details window per track connector, created and reused by the SingletonFormController
    /// base, over the map stage that shows the connector.
    /// </summary>
    public class TrackConnectorDetailsFormLauncher : SingletonFormController<TrackConnectorDetailsForm>
    {
        public TrackConnectorDetailsFormLauncher() : base(null, null, null) { }

        public void Show(Garvanor.Controls.MapStage mapStage, TrackConnectorRibbon connector, IMapItem fromMap, IMapItem toMap)
        {
            base.Show(connector.TrackConnectorId, () => new TrackConnectorDetailsForm(mapStage, connector, fromMap, toMap), null, mapStage);
        }
    }
}
