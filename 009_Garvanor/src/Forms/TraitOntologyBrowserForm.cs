using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.Qtl;
using NorveRel.TO;
using Garvanor.Controls;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    /// <summary>
    /// Shows the trait ontology tree, loaded through the QTL DAO, with a term picked; OK hands back
    /// the term picked in the tree (as a dialog), OK and Cancel close it.
    /// </summary>
    public class TraitOntologyBrowserForm : XtraForm
    {
        private readonly GenericTraitBrowser browser = new GenericTraitBrowser { Dock = DockStyle.Fill };

        public IQtlDao QtlDao { get; set; }

        public TraitOntologyBrowserForm()
        {
            Text = "Trait Ontology";
            Size = new System.Drawing.Size(960, 560);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var buttonCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttonOk = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOk);
            // shown without ShowDialog (the menu's launcher) a button's DialogResult does not close the form
            foreach (var button in new[] { buttonOk, buttonCancel })
                button.Click += (s, e) => { if (!Modal) Close(); };
            Controls.Add(browser);
            Controls.Add(buttons);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Hades.AutoWire(this);
            browser.Model = QtlDao.GetTraitOntologyModel();
        }

        /// <summary>The term picked in the tree, or null.</summary>
        public TraitTerm SelectedTerm
        {
            get { return browser.SelectedTraitTerms?.FirstOrDefault(); }
            set { browser.SelectedTraitTerms = value == null ? new List<TraitTerm>() : new List<TraitTerm> { value }; }
        }

        /// <summary>
        /// Shows the tree with the given term picked and returns the term picked when the user
        /// presses OK, or null when the browser is cancelled.
        /// </summary>
        public static TraitTerm ShowForm(IWin32Window owner, TraitTerm term)
        {
            using (var form = new TraitOntologyBrowserForm { SelectedTerm = term })
            {
                return form.ShowDialog(owner) == DialogResult.OK ? form.SelectedTerm : null;
            }
        }
    }
}
