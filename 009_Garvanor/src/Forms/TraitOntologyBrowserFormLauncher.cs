using System.Windows.Forms;
using NorveRel.TO;
using Qualara.GUI;

namespace Garvanor.Forms
{
    /// <summary>
    /// One trait ontology browser window, created and reused by the SingletonFormController base;
    /// each call picks the given term in it.
    /// </summary>
    public class TraitOntologyBrowserFormLauncher : SingletonFormController<TraitOntologyBrowserForm>
    {
        public TraitOntologyBrowserFormLauncher() : base(null, null, null) { }

        public void Show(TraitTerm term, Control formParent = null)
        {
            base.Show(SINGLETON_KEY, () => new TraitOntologyBrowserForm(), (form, isNew) => form.SelectedTerm = term, formParent);
        }
    }
}
