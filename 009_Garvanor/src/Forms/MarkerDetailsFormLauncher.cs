using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using NorveRel.CommonModels;
using Qualara.GUI;
using Garvanor.Controls;

namespace Garvanor.Forms
{
    /// <summary>
    /// One details window per marker on a map (the marker details' own identity), created and
    /// reused by the SingletonFormController base; the first map stage given stays the parent.
    /// </summary>
    public class MarkerDetailsFormLauncher : SingletonFormController<MarkerDetailsForm>
    {
        public MarkerDetailsFormLauncher() : base(null, null, null) { }

        public void Show(MarkerDetails markerDetails, IMapItem mapItem, [CanBeNull] IMapStage mapStage,
            Control formParent = null, FormInitHandler customInitForm = null, Point? customLocation = null)
        {
            parent = parent ?? mapStage as Control;
            base.Show(markerDetails, () => new MarkerDetailsForm(markerDetails, mapItem, mapStage),
                customInitForm, formParent, customLocation);
        }
    }
}
