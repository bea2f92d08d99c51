using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using LandaNor.ExportEngine.UI;
using LandaNor.ExportEngine.UI.Controls;
using Qualara.Db;
using Xunit;
using global::Garvanor.Forms.Export;
using global::Garvanor.IoC;
using global::Garvanor.Tests.Garvanor.Forms;

namespace Garvanor.Tests.Garvanor.Export
{
    /// <summary>
    /// The map-set tree's Export, behind its licence-session check, with the main window behind
    /// Hades.Init's demo check: the export form that the launcher opens for the seeded Arabidopsis
    /// map set writes each tab's seeded rows to the chosen CSV file.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class TreeExportTests : IClassFixture<SearchWindowFixture>
    {
        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        static void Until(Func<bool> done)
        {
            for (var until = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < until;)
                Application.DoEvents();
        }

        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Start Export of the options' rows to the file, and its end.</summary>
        static void ExportTo(ExportOptionsControl options, string file)
        {
            options.ExportFilePath = file;
            ((DevExpress.XtraEditors.SimpleButton)Field(options, "buttonStartOrCancelExport")).PerformClick();
            Until(() => File.Exists(file) && !options.IsExportingToFile);
        }

        /// <summary>The Rows box's choice (Preview Rows, Selected Rows...).</summary>
        static void PickRows(ExportOptionsControl options, string choice)
        {
            var rows = (DevExpress.XtraEditors.MRUEdit)Field(options, "mruEditRowsToExport");
            rows.EditValue = rows.Properties.Items.Cast<object>().Single(r => r.ToString() == choice);
        }

        /// <summary>The seeded Arabidopsis map set's export form (or the one show opens), open on the named tab.</summary>
        static ExportForm OpenOnTab(string tab, out XtraTabPage page, Action show = null)
        {
            (show ?? (() => Hades.Get<ExportFormLauncher>().Show(new NumId(1L), "Arabidopsis genome")))();
            var form = Application.OpenForms.OfType<ExportForm>().Single();
            var tabs = (XtraTabControl)Field(form, "tabControlTrackModels");
            Until(() => tabs.TabPages.Count > 0 && !((Control)Field(form, "spinner")).Visible);
            page = tabs.TabPages.Single(p => p.Text == tab);
            tabs.SelectedTabPage = page;
            return form;
        }

        [Fact]
        public void WritesEachTabsSeededRowsToTheChosenFile()
        {
            var files = new List<string>();
            try
            {
                Hades.Get<ExportFormLauncher>().Show(new NumId(1L), "Arabidopsis genome");
                using (var form = Application.OpenForms.OfType<ExportForm>().Single())
                {
                    var tabs = (XtraTabControl)Field(form, "tabControlTrackModels");
                    Until(() => tabs.TabPages.Count > 0 && !((Control)Field(form, "spinner")).Visible);
                    foreach (var page in new[] { "Markers", "Genes", "QTLs", "Scaffolds" }.Select(n => tabs.TabPages.Single(p => p.Text == n)).ToList())
                    {
                        tabs.SelectedTabPage = page;
                        var options = All(page).OfType<ExportOptionsControl>().Single();
                        Until(() => options.TotalRows > 0);
                        files.Add(Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv"));
                        ExportTo(options, files.Last());
                    }
                }
                Assert.Contains("\"At_snp_101\"", File.ReadAllText(files[0]));
                Assert.Contains("\"500\",\"1400\",\"+\"", File.ReadAllText(files[1]));
                Assert.Contains("\"qFT2.1\"", File.ReadAllText(files[2]));
                Assert.Contains("\"1201\",\"1800\",\"scf_1\"", File.ReadAllText(files[3]));
            }
            finally
            {
                files.ForEach(File.Delete);
            }
        }

        /// <summary>
        /// A map's export opened while the map is not on the stage (as an Export Tasks link reopens
        /// a track's export) has its tracks' tabs, read from the database: the Scaffolds tab of
        /// the region From 1,001 To 3,000 writes the scaffold placed there.
        /// </summary>
        [Fact]
        public void AMapsExportOpenedOffTheStageWritesTheScaffoldInItsRegion()
        {
            var file = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
            try
            {
                using (OpenOnTab("Scaffolds", out var page, () => Hades.Get<ExportFormLauncher>().Show(new NumId(1L), "chr1", "Arabidopsis genome", "Scaffolds",
                           new global::Qualara.Common.IntervalD(0, 5999), new global::Qualara.Common.IntervalD(1000, 2999))))
                {
                    var options = All(page).OfType<ExportOptionsControl>().Single();
                    Until(() => options.TotalRows > 0);
                    ExportTo(options, file);
                }
                Assert.Equal("\"1201\",\"1800\",\"scf_1\"", File.ReadAllLines(file).Skip(1).Single());
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The column list shows the columns that are exported ticked, and a column the user
        /// unticks is left out of the written file.
        /// </summary>
        [Fact]
        public void TheColumnListTicksTheExportedColumnsAndAnUntickedOneIsLeftOut()
        {
            var file = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
            List<string> ticked;
            try
            {
                using (OpenOnTab("Markers", out var page))
                {
                    var options = All(page).OfType<ExportOptionsControl>().Single();
                    Until(() => options.TotalRows > 0);
                    var tree = All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single();
                    var columns = new List<DevExpress.XtraTreeList.Nodes.TreeListNode>();
                    tree.NodesIterator.DoOperation(n => { if (n.Visible && ((ExportDataColumnNode)n.Record).Column != null) columns.Add(n); });
                    ticked = columns.Where(n => ((TreeNode)n).Checked).Select(n => n.Text.Replace(" ", "")).ToList();
                    ((TreeNode)columns.Single(n => n.Text == "Primary Name")).Checked = false;
                    ExportTo(options, file);
                }
                Assert.Contains("PrimaryName", ticked);
                Assert.Equal(string.Join(",", ticked.Where(c => c != "PrimaryName").Select(c => "\"" + c + "\"")), File.ReadAllLines(file)[0]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The options dialog's example rows hold each column's own values, also when the preview
        /// holds its columns in another order than the column list (Upstream, ticked first, is
        /// unticked and ticked again after Unspliced): each gene's example shows its unspliced
        /// sequence (the preview's first 1,000 bases) under Unspliced Sequence, not its upstream.
        /// </summary>
        [Fact]
        public void TheOptionsExampleRowsKeepEachColumnsValues()
        {
            using (OpenOnTab("Genes", out var page))
            {
                var options = All(page).OfType<ExportOptionsControl>().Single();
                var controller = (ExportController)Field(All(page).OfType<ExportTabControl>().Single(), "controller");
                Until(() => options.TotalRows > 0);
                var tree = All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single();
                foreach (var step in new[] { "Upstream Sequence 1,000", "Unspliced Sequence", "-Upstream Sequence 1,000", "Upstream Sequence 1,000" })
                {
                    DevExpress.XtraTreeList.Nodes.TreeListNode node = null;
                    tree.NodesIterator.DoOperation(n => { if (n.Text == step.TrimStart('-')) node = n; });
                    ((TreeNode)node).Checked = step[0] != '-';
                    var name = ((ExportDataColumnNode)node.Record).Column.Name;
                    Until(() => controller.ExportContext.Keys.Any(k => k.Name == name) == (step[0] != '-') && controller.GetPreviewRows().Count > 0);
                }
                Application.DoEvents();
                var model = (ExportFileOptionsModel)Field(options, "exportFileOptionsModel");
                var columns = model.AvailableColumns.Select(c => c.Name).ToList();
                Assert.Equal(4, model.DemoRows.Count);
                Assert.All(model.DemoRows, r => Assert.Equal(Math.Min(1000, Math.Abs((int)r.ColumnValues[columns.IndexOf("End")] - (int)r.ColumnValues[columns.IndexOf("Start")]) + 1),
                    ((string)r.ColumnValues[columns.IndexOf("UnsplicedSeq")]).Length));
            }
        }

        /// <summary>
        /// Fewer preview rows asked for (2 of the 4 markers, already loaded) show only those rows
        /// in the preview, as the Preview Rows export writes them.
        /// </summary>
        [Fact]
        public void FewerPreviewRowsShowOnlyThoseRows()
        {
            using (OpenOnTab("Markers", out var page))
            {
                var options = All(page).OfType<ExportOptionsControl>().Single();
                var grid = All(page).OfType<DataGridView>().Single();
                Until(() => options.TotalRows == 4 && grid.RowCount == 4);
                ((DevExpress.XtraEditors.SpinEdit)Field(options, "spinEditNumRowsToShow")).Value = 2;
                ((DevExpress.XtraEditors.SimpleButton)Field(options, "buttonUpdateRowsToDisplay")).PerformClick();
                Until(() => grid.RowCount == 2);
                Assert.Equal(new[] { "At_snp_101", "At_snp_102" }, Enumerable.Range(0, grid.RowCount).Select(r => grid.Rows[r].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).Single(v => v.StartsWith("At_"))));
            }
        }

        /// <summary>
        /// "Selected Rows" with no preview row clicked writes the preview's first row, which the
        /// grid focuses, and so selects, when it fills.
        /// </summary>
        [Fact]
        public void SelectedRowsWithNoRowClickedWritesTheFocusedFirstRow()
        {
            var file = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
            try
            {
                using (OpenOnTab("Genes", out var page))
                {
                    var options = All(page).OfType<ExportOptionsControl>().Single();
                    var grid = All(page).OfType<DataGridView>().Single();
                    Until(() => options.TotalRows > 0 && grid.RowCount > 0);
                    PickRows(options, "Selected Rows");
                    ExportTo(options, file);
                }
                var lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                Assert.Contains("\"500\",\"1400\",\"+\"", lines[1]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A column ticked after the preview filled (the markers' FLANKING), "Selected Rows" with
        /// no row clicked writes the focused row with the new column's value.
        /// </summary>
        [Fact]
        public void SelectedRowsWritesAColumnTickedAfterThePreviewFilled()
        {
            var file = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
            try
            {
                using (OpenOnTab("Markers", out var page))
                {
                    var options = All(page).OfType<ExportOptionsControl>().Single();
                    var controller = (ExportController)Field(All(page).OfType<ExportTabControl>().Single(), "controller");
                    var tree = All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single();
                    DevExpress.XtraTreeList.Nodes.TreeListNode node = null;
                    Until(() => { tree.NodesIterator.DoOperation(n => { if (n.Text == "FLANKING") node = n; }); return options.TotalRows > 0 && All(page).OfType<DataGridView>().Single().RowCount > 0 && node != null; });
                    ((TreeNode)node).Checked = true;
                    var name = ((ExportDataColumnNode)node.Record).Column.Name;
                    Until(() => controller.ExportContext.Keys.Any(k => k.Name == name) && controller.GetPreviewRows().Count > 0);
                    Application.DoEvents();
                    PickRows(options, "Selected Rows");
                    ExportTo(options, file);
                }
                Assert.Contains("\"GCCGAATTAATCTCTGGAATAAGTATCACCGCTTAGGGGCACCCTATATTCCTATTGTTGACTCATTATCACACTATGTAG\"", File.ReadAllLines(file)[1]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The qualifier columns found once the form is open (the genes' product) are offered
        /// under the column list's Qualifier node, and a ticked one is written.
        /// </summary>
        [Fact]
        public void ATickedQualifierColumnIsWritten()
        {
            var file = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
            try
            {
                using (OpenOnTab("Genes", out var page))
                {
                    var options = All(page).OfType<ExportOptionsControl>().Single();
                    var tree = All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single();
                    DevExpress.XtraTreeList.Nodes.TreeListNode node = null;
                    Until(() => { tree.NodesIterator.DoOperation(n => { if (n.Text == "product") node = n; }); return options.TotalRows > 0 && node != null; });
                    Assert.Equal("Qualifier", node.ParentNode.Text);
                    ((TreeNode)node).Checked = true;
                    ExportTo(options, file);
                }
                Assert.Contains("\"auxin response factor\"", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// With every column unticked (the hidden primary key stays selected) the export is not
        /// offered and says why.
        /// </summary>
        [Fact]
        public void WithNoColumnTickedTheExportSaysNoColumnsSelected()
        {
            using (OpenOnTab("Markers", out var page))
            {
                var options = All(page).OfType<ExportOptionsControl>().Single();
                Until(() => options.TotalRows > 0);
                options.ExportFilePath = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
                All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single().NodesIterator.DoOperation(n => { if (n.Visible) ((TreeNode)n).Checked = false; });
                Assert.False(((Control)Field(options, "buttonStartOrCancelExport")).Enabled);
                Assert.Contains(((global::TorleNex.ErrorMessageController.ErrorMessageController)Field(options, "errorMessageController")).ErrorMessages, m => m.Message == "No columns selected");
            }
        }

        /// <summary>
        /// The column groups ticked and unticked again (which unticks each of their columns), one
        /// column ticked afterwards is offered for export: the hidden primary key stays selected.
        /// </summary>
        [Fact]
        public void OneColumnTickedAfterTheGroupsWereUntickedCanBeExported()
        {
            using (OpenOnTab("Genes", out var page))
            {
                var options = All(page).OfType<ExportOptionsControl>().Single();
                Until(() => options.TotalRows > 0);
                options.ExportFilePath = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
                var tree = All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single();
                tree.NodesIterator.DoOperation(n => { if (((ExportDataColumnNode)n.Record).Column == null) { ((TreeNode)n).Checked = true; ((TreeNode)n).Checked = false; } });
                tree.NodesIterator.DoOperation(n => { if (n.Text == "Start") ((TreeNode)n).Checked = true; });
                Assert.True(((Control)Field(options, "buttonStartOrCancelExport")).Enabled);
            }
        }

        /// <summary>
        /// A search typed in the column list and cleared again leaves the hidden key columns (Id,
        /// Annot ID) out of the list, as they were before the search.
        /// </summary>
        [Fact]
        public void TheColumnListKeepsItsHiddenColumnsOutAfterASearchIsCleared()
        {
            using (OpenOnTab("Genes", out var page))
            {
                Until(() => All(page).OfType<ExportOptionsControl>().Single().TotalRows > 0);
                var search = All(page).OfType<global::TorleNex.Tree.QuickSearchTreeEx>().Single();
                search.SearchText = "Spliced";
                search.SearchText = "";
                var shown = new List<string>();
                All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single().NodesIterator.DoOperation(n => { if (n.Visible) shown.Add(n.Text); });
                Assert.DoesNotContain("Id", shown);
                Assert.DoesNotContain("Annot ID", shown);
            }
        }

        /// <summary>
        /// The column list's search box shows its Clear button and not Choose columns (the list
        /// hides the ellipsis), and a click on its Clear empties the search.
        /// </summary>
        [Fact]
        public void TheColumnListsSearchBoxShowsClearAndNotChooseColumns()
        {
            using (OpenOnTab("Markers", out var page))
            {
                var search = All(page).OfType<global::TorleNex.Tree.QuickSearchTreeEx>().Single();
                var box = All(search).OfType<DevExpress.XtraEditors.MRUEdit>().Single();
                search.SearchText = "Primary";
                var shown = box.Controls.OfType<Button>().ToList();
                Assert.Equal(new[] { ButtonPredefines.Delete }, shown.Select(b => ((EditorButton)b.Tag).Kind).ToArray());
                shown[0].PerformClick();
                Assert.Equal("", search.SearchText);
            }
        }

        /// <summary>
        /// The markers' FLANKING sequence column, found once the form is open, makes FASTA one of
        /// the offered formats.
        /// </summary>
        [Fact]
        public void TheMarkersFlankingSequenceOffersFasta()
        {
            using (OpenOnTab("Markers", out var page))
            {
                var tree = All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single();
                var flanking = false;
                Until(() => { tree.NodesIterator.DoOperation(n => flanking |= n.Text == "FLANKING"); return flanking; });
                var formats = ((DevExpress.XtraEditors.MRUEdit)Field(All(page).OfType<ExportOptionsControl>().Single(), "mruEditFileFormat")).Properties.Items;
                Assert.Contains(formats.Cast<object>(), f => f.ToString() == "FASTA (fasta)");
            }
        }

        /// <summary>
        /// FASTA options set in the Options dialog (a header column picked, OK) stay the chosen
        /// format when the rows to export are changed afterwards (the formats list is refilled).
        /// </summary>
        [Fact]
        public void TheFastaOptionsSetStayChosenWhenTheRowsToExportChange()
        {
            using (OpenOnTab("Genes", out var page))
            {
                var options = OnFastaOptions(page, (dialog, fasta) =>
                {
                    fasta.SelectedHeaderColumns = fasta.AvailableHeaderColumns.Take(1).ToList();
                    ((DevExpress.XtraEditors.SimpleButton)Field(dialog, "buttonOk")).PerformClick();
                });
                PickRows(options, "Preview Rows");
                Assert.Single(Assert.IsType<global::NorveRel.Export.FastaExportFileOptions>(options.SelectedExportFileOptions).HeaderColumns);
            }
        }

        /// <summary>
        /// The FASTA options dialog keeps its state when it closes: a prefix set there comes back
        /// when the dialog is opened from a new export form.
        /// </summary>
        [Fact]
        public void TheFastaPrefixSetComesBackInANewExportFormsOptions()
        {
            string prefix = null, seen = null;
            foreach (var set in new[] { "pre-" + Guid.NewGuid(), null })
                using (OpenOnTab("Genes", out var page))
                    OnFastaOptions(page, (dialog, fasta) =>
                    {
                        if (set != null) fasta.Prefix = prefix = set; else seen = fasta.Prefix;
                        dialog.Close();
                    });
            Assert.Equal(prefix, seen);
        }

        /// <summary>
        /// The FASTA line length set in the Options dialog comes back when the dialog is opened
        /// from a new export form, as its text boxes do.
        /// </summary>
        [Fact]
        public void TheFastaLineLengthSetComesBackInANewExportFormsOptions()
        {
            var seen = 0;
            foreach (var set in new[] { 50, 0 })
                using (OpenOnTab("Genes", out var page))
                    OnFastaOptions(page, (dialog, fasta) =>
                    {
                        if (set != 0) fasta.LineLength = set; else seen = fasta.LineLength;
                        dialog.Close();
                    });
            Assert.Equal(50, seen);
        }

        /// <summary>
        /// The Genes tab's Unspliced Sequence ticked and FASTA picked, then its Options dialog
        /// opened: act gets the dialog and its FASTA options, and must close the dialog.
        /// </summary>
        static ExportOptionsControl OnFastaOptions(XtraTabPage page, Action<Form, FastaExportFileOptionsControl> act)
        {
            var options = All(page).OfType<ExportOptionsControl>().Single();
            Until(() => options.TotalRows > 0);
            All(page).OfType<DevExpress.XtraTreeList.TreeList>().Single().NodesIterator.DoOperation(n => { if (n.Text == "Unspliced Sequence") ((TreeNode)n).Checked = true; });
            var formats = (DevExpress.XtraEditors.MRUEdit)Field(options, "mruEditFileFormat");
            formats.EditValue = formats.Properties.Items.Cast<object>().Single(f => f.ToString() == "FASTA (fasta)");
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<global::LandaNor.ExportEngine.UI.Forms.ExportFileOptionsForm>().FirstOrDefault();
                if (dialog == null || !dialog.Visible) return;
                timer.Stop();
                act(dialog, All(dialog).OfType<FastaExportFileOptionsControl>().Single());
            };
            timer.Start();
            ((DevExpress.XtraEditors.SimpleButton)Field(options, "buttonOptions")).PerformClick();
            timer.Dispose();
            return options;
        }

        /// <summary>
        /// A list of marker names (as the export form's identifier list takes them): the found
        /// markers' rows are read by their ids and written to the file.
        /// </summary>
        [Fact]
        public void AnIdentifierListExportWritesTheFoundMarkersRows()
        {
            var file = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv");
            try
            {
                Hades.Get<ExportFormLauncher>().Show(global::NorveRel.Common.SubjectTypes.MARKER, new List<string> { "At_snp_101", "Br_snp_501" });
                using (var form = Application.OpenForms.OfType<ExportForm>().Single())
                {
                    var tabs = (XtraTabControl)Field(form, "tabControlTrackModels");
                    Until(() => tabs.TabPages.Count > 0 && !((Control)Field(form, "spinner")).Visible);
                    var options = All(tabs.TabPages.Single(p => p.Text == "Found Markers")).OfType<ExportOptionsControl>().Single();
                    Until(() => options.TotalRows > 0);
                    ExportTo(options, file);
                }
                var lines = File.ReadAllLines(file);
                Assert.Equal(3, lines.Length);
                Assert.Contains("\"chr1\",\"420\",\"420\",\"At_snp_101\"", lines[1]);
                Assert.Contains("\"A01\",\"700\",\"700\",\"Br_snp_501\"", lines[2]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
