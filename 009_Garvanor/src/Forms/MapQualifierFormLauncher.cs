using System.Windows.Forms;
using NorveRel.CommonModels;
using Qualara.GUI;

namespace Garvanor.Forms
{
    /// <summary>
    /// One window per scaffold mapping, created and reused by the SingletonFormController base.
    /// </summary>
    public class MapQualifierFormLauncher : SingletonFormController<MapQualifierForm>
    {
        public MapQualifierFormLauncher() : base(null, null, null) { }

        public void Show(IScaffoldMapping mapping, Control formParent = null)
        {
            base.Show(mapping.MappingId, () => new MapQualifierForm(mapping), null, formParent);
        }
    }
}
