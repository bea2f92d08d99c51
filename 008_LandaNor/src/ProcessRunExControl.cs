/*
 * A user control that lets the user either pick an existing process run from a searchable grid or
 * describe a new one. PopulateAsync loads runs on a BackgroundWorker, choosing the query by
 * ProcessTypes. When the worker finishes, it sets the grid source, hides the spinner and fills in
 * the user name. The radio buttons switch which group box is enabled, and each switch or
 * description edit raises Ready with the result of IsReady. GetSelectedProcessRun then returns
 * either a new run built from the description or the first selected grid row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using TorleNex.Grid;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;
using JetBrains.Annotations;

namespace LandaNor
{
    public partial class ProcessRunExControl : DevExpress.XtraEditors.XtraUserControl
    {
        public enum ProcessTypes
        {
            Gdna,
            Markers,
            Qtls,
            Annots
        }

        /// <summary>
        /// PopulateAsync sets this, and GetSelectedProcessRun later reads it to decide whether a
        /// new run is a GdnaProcessRun.
        /// </summary>
        public ProcessTypes ProcessType;

        public ProcessRunExControl()
        {
            InitializeComponent();
        }


        private void ProcessRunExControl_Load(object sender, EventArgs e)
        {
            GuiUtils.IsDesignMode(this);
        }

        public void PopulateAsync(string connectionString, ProcessTypes type)
        {
            ProcessType = type;
            // The spinner stays visible until RunWorkerCompleted runs, whether loading succeeded
            // or failed.
            transparentSpinnerControl1.Visible = true;
            BackgroundWorker bgw = new BackgroundWorker();
            // Runs on a worker thread, so it only opens the database, builds the data source and
            // disposes the connection; it touches no controls.
            bgw.DoWork += (s, ee) =>
            {
                using (QualaraDb db = new QualaraDb(connectionString))
                {
                    switch (type)
                    {
                        case ProcessTypes.Gdna:
                            ee.Result = LoadGdnaRuns(db);
                            break;
                        case ProcessTypes.Markers:
                            // Markers and Qtls each pass one process type, while Annots passes
                            // two, so rows of either type are listed.
                            ee.Result = LoadRuns(db, "LOAD MARKERS");
                            break;
                        case ProcessTypes.Qtls:
                            ee.Result = LoadRuns(db , "LOAD QTL");
                            break;
                        case ProcessTypes.Annots:
                            ee.Result = LoadRuns(db, "LOAD GDNA", "LOAD ANNOT");
                            break;
                        // An unknown type throws on the worker, and the grid then gets no data
                        // source.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(type));
                    }
                }
            };
            // When RunWorkerAsync is called from the UI thread, this handler runs back on that
            // thread, so it can update controls. Reading Result when Error is set would rethrow,
            // so Error is checked first.
            bgw.RunWorkerCompleted += (s, ee) =>
            {
                // The as-cast leaves the grid with a null source rather than throwing if the
                // worker failed or produced no data source.
                quickSearchGridEx1.DataSource = ee.Error == null ? ee.Result as QuickSearchDataSourceEx : null;
                transparentSpinnerControl1.Visible = false;
                textBoxUsername.Text = Environment.UserName;
            };

            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// The types array is bound to the procTypes list parameter. Only run ids above 200000000
        /// are kept, duplicates are removed, and the newest rows come first.
        /// </summary>
        private QuickSearchDataSourceEx LoadRuns(QualaraDb db, params string[] types)
        {
            using (QualaraResultSet res = QualaraDbHelper.SelectB(db, @"select distinct run_id, description, date_created
               from process_run
               where run_id>200000000 and process_type in (:procTypes<list(varchar)>) order by date_created desc",
                   "procTypes", types))
            {
                List<ProcessRun> items = new List<ProcessRun>();
                while (res.NextRow())
                {
                    items.Add(new ProcessRun()
                    {
                        Description = res.GetString("description"),
                        RunId = res.GetNumId("run_id"),
                        DateCreated = res.GetDateTime("date_created")
                    });
                }

                // The field list is built by hand: Description gets weight 30, six times the
                // weight of RunId and of DateCreated.
                QuickSearchGrid.FieldList fields = new QuickSearchGrid.FieldList();
                fields.Add(new QuickSearchGrid.FieldInfo(nameof(ProcessRun.RunId), "RunId", typeof(NumId), true,
                    new QuickSearchGrid.FieldWeight { Weight = 5 }));
                fields.Add(new QuickSearchGrid.FieldInfo(nameof(ProcessRun.Description), "Description", typeof(string),
                    true, new QuickSearchGrid.FieldWeight { Weight = 30 }));
                fields.Add(new QuickSearchGrid.FieldInfo(nameof(ProcessRun.DateCreated), "Date Created", typeof(DateTime),
                    true, new QuickSearchGrid.FieldWeight { Weight = 5 }));
                return new QuickSearchDataSourceEx()
                {
                    Fields = fields,
                    Items = items
                };
            }
        }

        /// <summary>
        /// Joins genome_dna_vw and organism so each gDNA run row also carries its organism id and
        /// name; date_created only orders the rows.
        /// </summary>
        private QuickSearchDataSourceEx LoadGdnaRuns(QualaraDb db)
        {
            using (QualaraResultSet res = QualaraDbHelper.SelectB(db, @"select distinct run_id, pr.description, name, organism_id, date_created, source_id
               from process_run pr 
               join genome_dna_vw gdv using(run_id)
               join organism o on o.id=gdv.organism_id
               where run_id>200000000 and process_type='LOAD GDNA' order by date_created desc"))
            {
                List<GdnaProcessRun> items = new List<GdnaProcessRun>();
                while (res.NextRow())
                {
                    items.Add(new GdnaProcessRun()
                    {
                        Description = res.GetString("description"),
                        OrganismName = res.GetString("name"),
                        RunId = res.GetNumId("run_id"),
                        OrganismId = res.GetNumId("organism_id"),
                        SourceId = res.GetString("source_id")
                    });
                }

                // Here the fields come from GdnaProcessRun's properties through
                // AddOrderedProperties, not from a hand-built list as in LoadRuns.
                return new QuickSearchDataSourceEx()
                {
                    Fields = QuickSearchGrid.FieldList.AddOrderedProperties(typeof(GdnaProcessRun)),
                    Items = items
                };
            }
        }

        /// <summary>
        /// Unchecking a radio button also raises CheckedChanged, so both handlers act only for the
        /// button that became checked, and CheckReady runs once per switch.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioExisting.Checked)
            {
                groupBoxNew.Enabled = false;
                groupBoxExisting.Enabled = true;
                CheckReady();
            }
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioNew.Checked)
            {
                groupBoxNew.Enabled = true;
                groupBoxExisting.Enabled = false;
                CheckReady();
            }
        }

        /// <summary>
        /// In new mode the description must have non-whitespace text, so "  " trims to length 0 and
        /// gives false. In existing mode at least one grid row must be selected.
        /// </summary>
        public bool IsReady()
        {
            if (radioNew.Checked)
            {
                return memoEditEx2.Text.Trim().Length > 0;
            }
            else
            {
                // The null check covers a grid that has nothing to select from, for example before
                // loading ends.
                var ls = quickSearchGridEx1.GetSelectedItems<ProcessRun>();
                return ls != null && ls.Count > 0;
            }
        }

        private void CheckReady()
        {
            Ready?.Invoke(this, new BoolEventArgs(IsReady()));
        }

        /// <summary>
        /// New runs get RunId -1, while loaded runs have ids above 200000000 because of the query
        /// filter.
        /// </summary>
        [CanBeNull]
        public ProcessRun GetSelectedProcessRun()
        {
            if (radioNew.Checked)
            {
                // Only the Gdna type returns a GdnaProcessRun, with an empty SourceId; every other
                // type gets a plain ProcessRun.
                switch (this.ProcessType) {
                    case ProcessTypes.Gdna:
                        return new GdnaProcessRun()
                        {
                            Description = memoEditEx2.Text,
                            RunId = new NumId(-1),
                            SourceId = ""
                        };
                    default:
                        return new ProcessRun()
                        {
                            Description = memoEditEx2.Text,
                            RunId = new NumId(-1)
                        };
                }
            }
            else
            {
                // In existing mode this returns the first selected row, or null when the list is
                // null or empty.
                var ls = quickSearchGridEx1.GetSelectedItems<ProcessRun>();
                return ls?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Every description edit re-checks readiness so listeners can follow the text as it is
        /// typed.
        /// </summary>
        private void memoEditEx2_EditValueChanged(object sender, EventArgs e)
        {
            Ready?.Invoke(this, new BoolEventArgs(IsReady()));
        }

        private void sourceExControl1_Ready(object sender, BoolEventArgs e)
        {
            Ready?.Invoke(this, new BoolEventArgs(IsReady()));
        }

        /// <summary>
        /// The argument carries the result of IsReady at the moment the event is raised.
        /// </summary>
        public event EventHandler<BoolEventArgs> Ready;
    }
}
