/*
 * Loads organisms flagged is_lims_organism=1 from the database on a background worker and binds
 * them to a lookup that shows Name and keys on OrganismId. Choosing an entry sets SelectedOrganism
 * and raises Ready. PopulateAsync must run first. It stores the connection string that the add
 * button later uses, and that button stays disabled until PopulateLookup binds a list. An organism
 * added through the dialog is inserted and committed, then appended to the bound list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.GUI;
using NorveRel.CommonModels;

namespace LandaNor
{
    public partial class OrganismExControl : UserControl
    {
        public OrganismExControl()
        {
            InitializeComponent();
        }

        public OrganismLookupItem SelectedOrganism;
        private string connectString;

        public event EventHandler<BoolEventArgs> Ready;

        public void PopulateAsync(string connectionString)
        {
            // The add handler reuses this stored string, so PopulateAsync has to be called before
            // any organism can be added.
            connectString = connectionString;
            var bgw = new BackgroundWorker();
            bgw.DoWork += (s, ee) =>
            {
                ee.Result = LoadOrganisms(connectionString);
            };
            bgw.RunWorkerCompleted += (s, ee) =>
            {
                // RunWorkerCompleted runs on the thread that called RunWorkerAsync, so the lookup
                // can be bound here when PopulateAsync is called from the UI thread. If
                // LoadOrganisms threw, the lookup is left unbound.
                if (ee.Error == null)
                    PopulateLookup((IList<OrganismLookupItem>)ee.Result);
            };
            bgw.RunWorkerAsync();

        }

        /// <summary>
        /// Static and free of control access, so it can run on the worker thread. Rows come back
        /// ordered by name, and the result is an empty list when no row matches.
        /// </summary>
        public static IList<OrganismLookupItem> LoadOrganisms(string connectionString)
        {
            var model = new List<OrganismLookupItem>();
            using (var db = new QualaraDb(connectionString))
            {
                using (var q = QualaraDbHelper.SelectB(db, "select id,name,common_name from organism where is_lims_organism=1 order by name"))
                {
                    while (q.NextRow())
                    {
                        var n = new OrganismLookupItem
                        {
                            CommonName = q.GetString("common_name"),
                            Name = q.GetString("name"),
                            OrganismId = q.GetNumId("id")
                        };
                        model.Add(n);
                    }
                }
            }
            return  model;
        }

        /// <summary>
        /// Enabling the add button here means adding only becomes possible once a list has been
        /// bound.
        /// </summary>
        public void PopulateLookup(IList<OrganismLookupItem> model)
        {
            lookUpEx1.DataSource = model;
            lookUpEx1.DisplayMember = "Name";
            lookUpEx1.ValueMember = "OrganismId";
            buttonAdd.Enabled = true;

        }

        /// <summary>
        /// Matching is on exact Name. Nothing changes if no list is bound or no entry has that
        /// name, so call this after PopulateLookup.
        /// </summary>
        public void SelectOrganism(string name)
        {
            var list = lookUpEx1.DataSource as IList<OrganismLookupItem>;
            if (list != null)
            {
                var ix = list.IndexOf(o => o.Name == name);
                if (ix >= 0)
                {
                    lookUpEx1.SelectedIndex = ix;
                }
            }
            
        }

        /// <summary>
        /// True only once the selected entry has a value.
        /// </summary>
        public bool IsReady()
        {
            return lookUpEx1.SelectedValue != null;
        }

        private void lookUpEx1_EditValueChanged(object sender, EventArgs e)
        {
            // SelectedOrganism becomes null when the selected item is null or is not an
            // OrganismLookupItem.
            SelectedOrganism = lookUpEx1.SelectedItem as OrganismLookupItem;
            Ready?.Invoke(null, new BoolEventArgs(true));
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            try
            {
                var f = new AddOrganismForm(connectString);
                if (f.ShowDialog() == DialogResult.OK)
                {
                    if (f.Organism != null)
                    {
                        using (var db = new QualaraDb(connectString, false))
                        {
                            QualaraDbHelper.DmlB(db,
                                "insert into organism(id,taxonomy_num,name,common_name,is_lims_organism) values(:id,:tax,:name,:commonName,1)",
                                "id", f.Organism.OrganismId,
                                "tax", f.Organism.TaxNum,
                                "name", f.Organism.Name,
                                "commonName", f.Organism.CommonName);
                            // The insert is kept only after this commit. An exception before it
                            // skips the commit and is shown by the catch below.
                            db.Commit();
                        }

                    }

                }

                // Appending to the bound list lets SelectOrganism find the new organism by name.
                var list = lookUpEx1.DataSource as IList<OrganismLookupItem>;
                if (list != null && f.Organism != null)
                {
                    list.Add(f.Organism);
                }

            }
            catch (Exception ex)
            {
               // Failures in the dialog, the insert or the commit are all shown here rather than
               // propagating out of the click handler.
               MessageBox.Show(ex.FullMessage());
            }
        }
    }
}
