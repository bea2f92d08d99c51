/*
 * Shows a single keyed TrackLinkFormEx owned by the stage's parent form. It passes a factory that
 * creates the form and a callback that fills it from the stage and the map under the mouse.
 */
using NorveRel.CommonModels;
using Qualara.GUI;

namespace Garvanor.Controls.Stage
{
    public class TrackLinkFormLauncherEx : SingletonFormController<TrackLinkFormEx>
    {
        public TrackLinkFormLauncherEx() : base()
        {
        }

        public void Show(MapStage ms, IMapItem mapUnderMouse)
        {
            // The callback ignores isNew, so a newly created form and an existing one are
            // populated the same way.
            base.Show(SINGLETON_KEY,
                () => new TrackLinkFormEx(),
                (form, isNew) => form.Populate(ms, mapUnderMouse),
                ms.ParentForm
            );
        }
    }
}
