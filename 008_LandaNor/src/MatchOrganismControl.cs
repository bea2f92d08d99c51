/*
 * Pairs an organism lookup with a read-only text box that shows the organism name read from a
 * file, and passes on the lookup's readiness. Callers run InitDB, which loads organisms from the
 * database, or Init with a list they already hold; either one fills the lookup and stores the file
 * organism. SelectedOrganism and IsReady defer to the inner lookup.
 */
namespace LandaNor
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using NorveRel.CommonModels;
    using Qualara.GUI;
    using TorleNex.DevEx;
    using TorleNex;

    public partial class MatchOrganismControl : DevExpress.XtraEditors.XtraUserControl
    {
        public string OrganismFromFile { get; set; }

        public event EventHandler<BoolEventArgs> OrganismReady;

        public IList<OrganismLookupItem> Model;

        public OrganismLookupItem SelectedOrganism { get { return this.organismExControl1.SelectedOrganism; } }

        public MatchOrganismControl()
        {
            this.InitializeComponent();
        }

        public void InitDB(string connectString, string fileOrganism)
        {
            Model = OrganismExControl.LoadOrganisms(connectString);
            this.Init(Model, fileOrganism);
        }

        public void Init(IList<OrganismLookupItem> model, string fileOrganism)
        {
            this.Model = model;

            this.organismExControl1.PopulateLookup(this.Model);
            this.textBoxOrgFromFile.Text = fileOrganism;
            this.OrganismFromFile = fileOrganism;

        }
        public bool IsReady()
        {
            return this.organismExControl1.IsReady();
            
        }

        /// <summary>
        /// Raises OrganismReady again with this control as sender and the same arguments, and does
        /// nothing when no handler is attached.
        /// </summary>
        private void organismExControl1_Ready(object sender, BoolEventArgs e)
        {
            if (OrganismReady != null)
            {
                OrganismReady.Invoke(this, e);
            }
        }
    }
}
