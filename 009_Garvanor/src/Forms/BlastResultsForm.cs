using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Tree;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Grid;
using Garvanor.Controls;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    /// <summary>
    /// The hits of a BLAST report file: a grid of hits above the genome view that marks them.
    /// Picking a hit, in the grid or the view, shows its map on the map stage; "New BLAST" closes
    /// the form and asks the caller for another search.
    /// </summary>
    public class BlastResultsForm : XtraForm
    {
        private readonly BlastResultViewControl view = new BlastResultViewControl { Dock = DockStyle.Bottom, Height = 220 };
        private readonly QuickSearchGridEx grid = new QuickSearchGridEx { Dock = DockStyle.Fill };
        private readonly IMapStage mapStage;

        public IMapDao MapDao { get; set; }

        /// <summary>True when the user asked for a new BLAST search.</summary>
        public bool RunNewBlast { get; private set; }

        public BlastResultsForm(BlastProgram blastProgram, bool useNcbiBlast, string blastReportPath, IMapStage mapStage)
        {
            this.mapStage = mapStage;
            Text = "BLAST Results";
            Size = new System.Drawing.Size(900, 600);
            var buttonNew = new SimpleButton { Text = "New BLAST...", Dock = DockStyle.Top };
            buttonNew.Click += (s, e) => { RunNewBlast = true; Close(); };
            Controls.Add(grid);
            Controls.Add(view);
            Controls.Add(buttonNew);
            Hades.AutoWire(this);

            // Nucleotide subjects: blastn and tblastn search a DNA database.
            bool isVsNucs = blastProgram == BlastProgram.BlastN || blastProgram == BlastProgram.TBlastN;
            var results = BlastUtils.ToBlastResults(BlastUtils.ParseBlastResponseFile(blastReportPath), isVsNucs, useNcbiBlast);
            grid.DataSource.ItemType = typeof(BlastResult);
            grid.Fields = new FieldList
            {
                new FieldInfo(BlastResult.QUERY_NAME, "Query", typeof(string), true),
                new FieldInfo(BlastResult.MAP_NAME, "Map Name", typeof(string), true),
                new FieldInfo(BlastResult.SUBJECT_NAME, "Gene ID", typeof(string), true),
                new FieldInfo(BlastResult.SUBJECT_START_AS_STRING, "Subject Start", typeof(string), true),
                new FieldInfo(BlastResult.SUBJECT_END_AS_STRING, "Subject End", typeof(string), true),
                new FieldInfo(nameof(BlastResult.Identity), "Identity %", typeof(double), true),
                new FieldInfo(BlastResult.SCORE_AS_STRING, "Score", typeof(string), true),
                new FieldInfo(BlastResult.E_VALUE_AS_STRING, "E-Value", typeof(string), true)
            };
            grid.Items = results;
            view.SetResult(results);
            view.BlastResultsForm = this;
            grid.RowDoubleClicked += (s, e) => SelectDisplaySearchHit(e.RowItem as BlastResult);
        }

        public void SetOrganism(NumId organismId, NumId genomeDnaRunId)
        {
            view.SetOrganismId(organismId, genomeDnaRunId);
        }

        /// <summary>Selects the hit in the grid and the view, and shows its map zoomed to the hit.</summary>
        public void SelectDisplaySearchHit(BlastResult hit)
        {
            if (hit == null) return;
            grid.SelectedItems = new[] { hit };
            view.SelectedBlastResult = hit;
            var map = MapDao.GetMapsByGenomeDnaId(new[] { hit.GenomeDnaId }).FirstOrDefault();
            if (map != null && mapStage != null)
            {
                mapStage.ShowMap(new ShowMapInfo(map) { BlastResult = hit, ZoomRegion = new IntervalD(hit.SubjectLeft, hit.SubjectRight) });
            }
        }
    }
}
