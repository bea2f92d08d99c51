using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using Qualara;
using Qualara.Common;
using Qualara.Config;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using LandaNor;
using LandaNor.EngineLib;
using TorleNex.Grid;
using Xunit;
using global::Garvanor.Controls;
using global::Garvanor.Controls.Search;
using global::Garvanor.Elements;
using global::Garvanor.Forms;
using global::Garvanor.Forms.Annot;
using global::Garvanor.Forms.Expression;
using global::Garvanor.Forms.Search;
using global::Garvanor.IoC;
using static global::Garvanor.Tests.Garvanor.WindowSteps;

namespace Garvanor.Tests.Garvanor.Forms
{
    /// <summary>
    /// The main window behind Hades.Init's demo check (which refuses the shipped direct connection
    /// and stays in force): Init's registrations after the check as Init has them (RestOfInit), then
    /// Main's connection step and the window, over the seeded database.
    /// </summary>
    public class SearchWindowFixture : IDisposable
    {
        public readonly MainForm Form;

        public SearchWindowFixture()
        {
            MainWindowFixture.BehindTheChecks();
            Form = new MainForm();
            global::Garvanor.Program.InitializeSynchronizationContext(Form);
            Form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            Form.Dispose();
            // the queues' completions run inline again for the tests that follow, as before the window
            global::Qualara.Threading.QualaraTaskQueue.SyncContext = null;
        }
    }

    /// <summary>
    /// The window's stage as a search control sees it; its ShowMap runs MapStage.ShowMap's own
    /// steps after the licence-session check (which stays in force), as ../shared/behind does.
    /// </summary>
    public class StageBehindTheCheck : IMapStage
    {
        private static MapStage Stage => MainForm.MapStage;
        public bool IsMapPinned(NumId mapId) => Stage.IsMapPinned(mapId);
        public void SetMapPinned(NumId mapId, bool isPinned) => Stage.SetMapPinned(mapId, isPinned);
        public void SelectMap(IMapItem map) => Stage.SelectMap(map);
        public bool CanShowMaps(IEnumerable<NumId> mapIds) => Stage.CanShowMaps(mapIds);
        public IEnumerable<Plate> GetDisplayedPlates() => Stage.GetDisplayedPlates();

        public bool ShowMap(ShowMapInfo info)
        {
            Plate shown = Stage.GetDisplayedPlateIfAny(PlateKey.KeyFromMapItem(info.MapItem));
            if (shown != null)
            {
                MainForm.ActivateMapAlignTab();
                Stage.SelectMap(info.MapItem);
                if (shown.IsLoaded)
                {
                    Call(Stage.PlateController, "LandBookmark", Stage, shown, info);
                    Call(Stage, "CreatePlateConnectors", shown);
                }
                return true;
            }
            Call(Stage, "RemoveUnpinnedMaps", true, true);
            MainForm.ActivateMapAlignTab();
            Stage.SelectMap(info.MapItem);
            Stage.SetMapPinned(info.MapItem.MapId, true);
            Call(Stage, "AddPlateThreaded", info);
            return true;
        }
    }

    /// <summary>
    /// The search form as the main menu's Search entry opens it (the window's map browser and
    /// stage), each tab's search on a seeded name, and the details form that a hit's link opens.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class SearchAndDetailsTests : IClassFixture<SearchWindowFixture>, IDisposable
    {
        private readonly MainForm window;

        public SearchAndDetailsTests(SearchWindowFixture fixture) => window = fixture.Form;

        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != window).ToList())
                f.Close();
            foreach (Plate plate in MainForm.MapStage.GetDisplayedPlates().ToList())
                MainForm.MapStage.SetMapPinned(plate.MapId, false);
            Call(MainForm.MapStage, "RemoveUnpinnedMaps", true, true);
        }

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Runs the check on the (modal) form when it shows, then closes it.</summary>
        private static void WhenShown(Func<Form, bool> which, Action<Form> check)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && which(f));
                if (form == null) return;
                timer.Stop();
                check(form);
                form.Close();
            };
            timer.Start();
        }

        /// <summary>The map shown as ShowMap does after its licence-session check; waits for its tracks.</summary>
        private static Plate Show(long mapId)
        {
            IMapItem item = Hades.Get<PropertyStore>().GetMapItem(new NumId(mapId));
            new StageBehindTheCheck().ShowMap(new ShowMapInfo(item));
            Plate plate = null;
            WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().FirstOrDefault(p => p.MapId == item.MapId)) != null
                          && plate.IsLoaded && plate.GetTracks().All(t => t.Model == null || t.Model.IsLoaded));
            return plate;
        }

        /// <summary>A press and release of the left button on the stage at the element's middle.</summary>
        private static void ClickOn(AbstractBaseElement element)
        {
            Rectangle r = element.ScreenRect;
            var at = new MouseEventArgs(MouseButtons.Left, 1, r.Left + r.Width / 2, r.Top + r.Height / 2, 0);
            foreach (string handler in new[] { "StageControl_MouseDown", "StageControl_MouseUp" })
                typeof(StageControl).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MainForm.MapStage, new object[] { MainForm.MapStage, at });
        }

        private SearchForm OpenSearch(int tab)
        {
            var form = new SearchForm(Field<global::LandaNor.MapBrowserControl>(window, "mapBrowserControl"), MainForm.MapStage);
            form.Show(window);
            Field<XtraTabControl>(form, "tabControl").SelectedTabPageIndex = tab;
            return form;
        }

        /// <summary>Types the keyword, clicks Search, and waits for the hits.</summary>
        /// <summary>Searches the view for the keyword and presses Display on its first hit.</summary>
        private static void DisplayFirstHit(Control view, string keyword)
        {
            Search(view, keyword);
            var rows = All(Field<QuickSearchGridEx>(view, "grid")).OfType<DataGridView>().First();
            rows.CurrentCell = rows.Rows[0].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            Field<SimpleButton>(view, "buttonDisplay").PerformClick();
        }

        private static IList Search(Control view, string keyword, string gridName = "grid")
        {
            var field = Field<SearchField>(view, "searchField");
            var button = Field<SimpleButton>(field, "buttonSearch");
            WaitFor(() => view.Enabled && field.Enabled && !field.Busy);
            field.Keywords = new[] { keyword };
            button.PerformClick();
            var grid = Field<QuickSearchGridEx>(view, gridName);
            WaitFor(() => (grid.Items as IList)?.Count > 0);
            return (IList)grid.Items;
        }

        /// <summary>Clicks the link in the given column of the first hit; returns the form it opens.</summary>
        private static TForm ClickLink<TForm>(Control view, string column) where TForm : Form
        {
            var grid = Field<QuickSearchGridEx>(view, "grid");
            var field = grid.Fields.Cast<global::Qualara.GUI.QuickSearchGrid.FieldInfo>().Single(f => f.PropertyName == column);
            Assert.True(field.IsLink);
            typeof(QuickSearchGridEx).GetMethod("OnCellLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new global::TorleNex.Common.CellLinkClickedEventArgs(field, ((IList)grid.Items)[0], 0) });
            TForm opened = null;
            WaitFor(() => (opened = Application.OpenForms.OfType<TForm>().FirstOrDefault()) != null);
            return opened;
        }

        private static string Text(Control form, string name) => form.Controls.Find(name, true).Single().Text;

        [Fact]
        public void MarkerNameSearchListsTheSeededMarkerAndItsDetailsNameItsMapAndItsRelatedGene()
        {
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                var hit = Assert.IsType<global::NorveRel.Search.MarkerSearchHit>(Search(view, "At_ssr_201")[0]);
                Assert.Equal("chr1", hit.MapName);

                using (var details = ClickLink<MarkerDetailsForm>(view, "DisplayName"))
                {
                    WaitFor(() => Text(details, "textBoxMapOrganism") != "");
                    Assert.Equal("Arabidopsis thaliana (Col-0)", Text(details, "textBoxMapOrganism"));
                    Assert.Equal("Arabidopsis genome", Text(details, "textBoxMapSet"));
                    Assert.Equal("chr1", Text(details, "textBoxMap"));
                    // the Related Annotations tab lists BrGH1 without the row's hidden Data column
                    var related = Field<DataGridView>(details, "dataGridViewRelAnnots");
                    WaitFor(() => related.RowCount == 1);
                    Field<XtraTabControl>(details, "tabControlGeneral").SelectedTabPage = Field<XtraTabPage>(details, "tabPageRelatedAnnots");
                    Application.DoEvents();
                    Assert.Equal(new[] { "Annotation ID", "Organism", "Chromosome", "P-Value" },
                        related.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText));
                }
            }
        }

        /// <summary>A marker hit's details name all the marker's names (db/seed.sql: At_snp_101 and its alias AT-SNP-101).</summary>
        [Fact]
        public void AMarkerHitsDetailsNameItsAliasToo()
        {
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                Search(view, "At_snp_101");
                using (var details = ClickLink<MarkerDetailsForm>(view, "DisplayName"))
                    WaitFor(() => Text(details, "textBoxNames").Contains("AT-SNP-101"), () => Text(details, "textBoxNames"));
            }
        }

        /// <summary>
        /// A map set's Properties give the share of its sequence assembled into chromosomes: a
        /// map set of a 3,000 bp chromosome and a 1,000 bp scaffold (kept inactive) has 75% of it.
        /// </summary>
        [Fact]
        public void AMapSetsPropertiesGiveTheShareOfItsSequenceInChromosomes()
        {
            using (var conn = Hades.Get<global::Qualara.Db.Factory.IQualaraDbFactory>().OpenConnection(false))
            {
                var ids = new object[] { "ms", 9900L, "chrom", 9901L, "scaffold", 9902L };
                conn.Db.BeginTransaction();
                conn.Db.DmlB("insert into map_set (map_set_id, map_type, display_name, organism_id, distance_unit, run_id, is_active) values (:ms, 'Physical', 'share', 1, 'bp', 1, 0)", ids);
                conn.Db.DmlB("insert into genome_dna (genome_dna_id, organism_id, seq_len, chromosome_id) values (:chrom, 1, 3000, 1), (:scaffold, 1, 1000, null)", ids);
                conn.Db.DmlB("insert into mk_map (map_id, map_set_id, map_name, start_pos, end_pos, genome_dna_id) values (:chrom, :ms, 'c', 1, 3000, :chrom), (:scaffold, :ms, 's', 1, 1000, :scaffold)", ids);
                conn.Db.Commit();
                try
                {
                    using (var form = new MapSetPropertiesForm(new NumId(9900L), "share"))
                    {
                        form.Show(window);
                        WaitFor(() => Text(form, "textBoxChromPerc") != "");
                        Assert.Equal($"{75.0:N3}%", Text(form, "textBoxChromPerc"));
                    }
                }
                finally
                {
                    conn.Db.BeginTransaction();
                    conn.Db.DmlB("delete from mk_map where map_set_id = :ms", ids);
                    conn.Db.DmlB("delete from genome_dna where genome_dna_id in (:chrom, :scaffold)", ids);
                    conn.Db.DmlB("delete from map_set where map_set_id = :ms", ids);
                    conn.Db.Commit();
                }
            }
        }

        /// <summary>The Map Set tab's Search lists the map set of the name typed, with its organism.</summary>
        [Fact]
        public void TheMapSetTabsSearchListsTheMapSetWithItsOrganism()
        {
            using (var form = new SearchForm(Field<global::LandaNor.MapBrowserControl>(window, "mapBrowserControl"), MainForm.MapStage))
            {
                // its (hidden) page shows when a map-set search is routed to it, as a start-up search does
                form.ActivateTab(global::NorveRel.Search.SearchSubject.MAPSET);
                form.Show(window);
                var hit = Assert.Single(Search(Field<MapSetSearchControl>(form, "mapSetSearchControl"), "Brassica genome", "gridResults"));
                Assert.Equal(new NumId(2L), ((global::NorveRel.Search.SearchHit)hit).MapSetId);
                Assert.Equal("Brassica rapa (Chiifu)", ((global::NorveRel.Search.SearchHit)hit).OrganismName);
            }
        }

        /// <summary>The Map Set tab's Search by name lists the map set of each name typed, as its search by accession does.</summary>
        [Fact]
        public void TheMapSetTabsSearchOfTwoNamesListsBothMapSets()
        {
            using (var form = new SearchForm(Field<global::LandaNor.MapBrowserControl>(window, "mapBrowserControl"), MainForm.MapStage))
            {
                form.ActivateTab(global::NorveRel.Search.SearchSubject.MAPSET);
                form.Show(window);
                var view = Field<MapSetSearchControl>(form, "mapSetSearchControl");
                Search(view, "Arabidopsis genome", "gridResults");
                var field = Field<SearchField>(view, "searchField");
                field.Keywords = new[] { "Arabidopsis genome", "Brassica genome" };
                Field<SimpleButton>(field, "buttonSearch").PerformClick();
                var grid = Field<QuickSearchGridEx>(view, "gridResults");
                WaitFor(() => (grid.Items as IList)?.Count == 2, () => Text(view, "labelResult"));
            }
        }

        [Fact]
        public void GeneNameSearchListsTheSeededGeneAndItsDetailsShowNameExpressionAndTheSamplesAnalysis()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                var hit = Assert.IsType<global::NorveRel.Search.AnnotSearchHit>(Assert.Single(Search(view, "AtGH1")));
                Assert.Equal("AtGH1", hit.QualifierValue);
                // no column of the hit list stays blank
                Assert.All(Field<QuickSearchGridEx>(view, "grid").Fields.Cast<global::Qualara.GUI.QuickSearchGrid.FieldInfo>(),
                    f => Assert.NotEmpty(hit.GetType().GetProperty(f.PropertyName).GetValue(hit)?.ToString() ?? ""));

                using (var details = ClickLink<AnnotDetailsForm>(view, "QualifierValue"))
                {
                    WaitFor(() => Text(details, "textBoxGeneName") != "");
                    Assert.Equal("AtGH1", Text(details, "textBoxGeneName"));
                    var expression = Field<XtraTabPage>(details, "xtraTabPageExpression");
                    WaitFor(() => expression.PageVisible);
                    var organs = Field<AtGenExpressControl>(details, "atGenExpressControl").ExpressionData;
                    Assert.Equal(new[] { "flower", "leaf" }, organs.Keys.ToArray());

                    // the RNA-seq tab's Analysis opens the analysis of its samples
                    var rnaSeq = Field<XtraTabPage>(details, "xtraTabPageRnaSeq");
                    ((XtraTabControl)rnaSeq.Parent).SelectedTabPage = rnaSeq;
                    WaitFor(() => Field<DataGridView>(details, "dataGridViewExpression").Rows.Count == 2);
                    int? samples = null;
                    WhenShown(f => f is ExpressionAnalysisForm, f => samples = ((ExpressionAnalysisForm)f).expressionAnalysisControl.Items?.Count);
                    Field<SimpleButton>(details, "buttonAnalysis").PerformClick();
                    Assert.Equal(2, samples);
                }
            }
        }

        [Fact]
        public void QtlNameSearchListsTheSeededQtlAndItsDetailsOpenTheTraitBrowser()
        {
            using (var form = OpenSearch(2))
            {
                var view = Field<QtlSearchTabControl>(form, "qtlSearchTabControl");
                Assert.Single(Search(view, "qPH1.1"));

                using (var details = ClickLink<QtlDetailsForm>(view, "DisplayName"))
                {
                    WaitFor(() => Text(details, "textBoxQtlName") != "");
                    Assert.Equal("qPH1.1", Text(details, "textBoxQtlName"));
                    Assert.Equal("Arabidopsis genome", Text(details, "textBoxMapSet"));
                    // the QTL's qualifiers reach their table's page
                    var table = All(details).OfType<global::LandaNor.QualifierDispTable>().Single(t => t.Name == "tableQualifier");
                    WaitFor(() => Field<string>(table, "tempHtmlFile") != null);
                    Assert.Contains("0.18", System.IO.File.ReadAllText(Field<string>(table, "tempHtmlFile")));

                    // the trait's link opens the trait ontology browser with the QTL's trait and its details,
                    // whose Show In QTL Browser opens the QTL tab's search with the seed's study
                    var trait = All(details).OfType<global::Garvanor.Controls.QTL.TraitBrowser>().Single();
                    var tree = Field<global::TorleNex.Tree.QuickSearchTreeEx>(trait, "tree");
                    WaitFor(() => (tree.Items as IList)?.Count == 2);
                    string picked = null;
                    WhenShown(f => f is TraitOntologyBrowserForm, f =>
                    {
                        picked = ((TraitOntologyBrowserForm)f).SelectedTerm?.Name;
                        var term = All(f).OfType<TraitTermDetailControl>().Single();
                        WaitFor(() => Text(term, "textName") == "plant height");
                        Field<SimpleButton>(term, "buttonShowInQtlBrowser").PerformClick();
                        WaitFor(() => Field<QtlGraphControl>(window, "qtlGraphControl").QtlSearchForm?.Visible == true);
                        Assert.True(term.Visible && All(f).OfType<global::Garvanor.Controls.QTL.TraitBrowser>().Single().Visible);
                    });
                    typeof(global::TorleNex.Tree.QuickSearchTreeEx).GetMethod("OnCellLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree,
                        new object[] { new global::TorleNex.Common.CellLinkClickedEventArgs(tree.Fields[0], ((IList)tree.Items)[1], 0) });
                    Assert.Equal("plant height", picked);
                    Assert.True(trait.Visible);
                    var search = Field<QtlGraphControl>(window, "qtlGraphControl").QtlSearchForm;
                    Assert.True(MainForm.IsQtlTabActive());
                    Assert.Equal("Seed QTL study", Assert.Single(search.Model.Studies).StudyName);
                    // the studies grid counts the study's QTLs of each of its traits
                    var rows = All(search).OfType<DataGridView>().Single(g => g.Columns[0].HeaderText == "Study");
                    Assert.Equal(new[] { "flowering time\nQTLs 1", "plant height\nQTLs 1" }, rows.Columns.Cast<DataGridViewColumn>()
                        .Where(c => c.HeaderText.EndsWith("QTLs")).Select(c => c.HeaderText + " " + rows.Rows[0].Cells[c.Index].FormattedValue));
                    search.Hide();
                }
            }
        }

        /// <summary>
        /// A QTL's Left Marker link opens the marker's details with its place on the QTL's map, as
        /// a marker hit's details have it (db/seed.sql: At_snp_101 at 420 on chr1, score 95).
        /// </summary>
        [Fact]
        public void AQtlsMarkerLinkOpensTheMarkersDetailsWithItsLocationAndScore()
        {
            using (var form = OpenSearch(2))
            {
                var view = Field<QtlSearchTabControl>(form, "qtlSearchTabControl");
                Search(view, "qPH1.1");
                using (var qtl = ClickLink<QtlDetailsForm>(view, "DisplayName"))
                {
                    var link = Field<HyperLinkEdit>(All(qtl).OfType<global::Garvanor.Controls.QtlBasicPropertiesControl>().Single(), "hyperLinkLeftMarker");
                    WaitFor(() => link.Enabled && link.Text == "At_snp_101");
                    link.ShowBrowser(link.Text);
                    MarkerDetailsForm details = null;
                    WaitFor(() => (details = Application.OpenForms.OfType<MarkerDetailsForm>().FirstOrDefault()) != null && Text(details, "textBoxLocation") != "", () => "no location");
                    Assert.Equal("420 bp", Text(details, "textBoxLocation"));
                    Assert.Equal(95.0.ToString(System.Globalization.CultureInfo.CurrentCulture), Text(details, "textBoxScore"));
                }
            }
        }

        /// <summary>
        /// A gene's Related Markers link opens the marker's details with the map, map set and
        /// organism of the row (db/seed.sql: BrGH1's At_ssr_201 on chr1 of Arabidopsis genome).
        /// </summary>
        [Fact]
        public void ARelatedMarkersLinkOpensTheMarkersDetailsWithItsMapAndMapSet()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                Search(view, "BrGH1");
                using (var gene = ClickLink<AnnotDetailsForm>(view, "QualifierValue"))
                {
                    var related = Field<QuickSearchGridEx>(gene, "quickSearchRelMarkers");
                    WaitFor(() => (related.Items as IList)?.Count == 2);
                    typeof(QuickSearchGridEx).GetMethod("OnCellLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(related, new object[]
                        { new global::TorleNex.Common.CellLinkClickedEventArgs(related.Fields.Cast<global::Qualara.GUI.QuickSearchGrid.FieldInfo>().First(f => f.IsLink), ((IList)related.Items)[0], 0) });
                    MarkerDetailsForm details = null;
                    WaitFor(() => (details = Application.OpenForms.OfType<MarkerDetailsForm>().FirstOrDefault()) != null && Text(details, "textBoxMapOrganism") != "", () => "no organism");
                    Assert.Equal(new[] { "Arabidopsis thaliana (Col-0)", "Arabidopsis genome", "chr1" }, new[] { "textBoxMapOrganism", "textBoxMapSet", "textBoxMap" }.Select(n => Text(details, n)));
                }
            }
        }

        /// <summary>
        /// A cytoband hit's link opens the band's details at the place its row shows, as a click on
        /// the band on the stage does (db/seed.sql: 2p11 at 1-1500 on chr2).
        /// </summary>
        [Fact]
        public void ACytobandHitsLinkOpensItsDetailsAtTheHitsPlace()
        {
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                var hit = (global::NorveRel.Search.SearchHit)Search(view, "2p11")[0];
                Assert.Equal((1.0, 1500.0), (hit.DisplayStart, hit.DisplayEnd));
                using (var details = ClickLink<CytobandDetailsForm>(view, "DisplayName"))
                    Assert.Equal("1 - 1,500 bp", Text(details, "textEditLocation"));
            }
        }

        /// <summary>
        /// The trait browser lays out a term's relations that have data inside its table, each grid with
        /// all its rows in view: plant trait's two children, then plant height's parent and synonym.
        /// </summary>
        [Fact]
        public void TheTraitBrowserShowsTheRelationsThatHaveData()
        {
            var terms = Hades.Get<global::NorveRel.Qtl.IQtlDao>().GetTraitOntologyModel().GetTerms().Values;
            using (var form = new TraitOntologyBrowserForm { SelectedTerm = terms.Single(t => t.Name == "plant trait") })
            {
                form.Show(window);
                var details = All(form).OfType<TraitTermDetailControl>().Single();
                var table = Field<TableLayoutPanel>(details, "tableLayoutMain");
                Func<Rectangle, Control, bool> inView = (r, c) => r.Height > 0 && r.Top >= c.RectangleToScreen(c.ClientRectangle).Top && r.Bottom <= c.RectangleToScreen(c.ClientRectangle).Bottom;
                foreach (var (name, grids) in new[] { ("plant trait", new[] { "gridTraitChildren" }), ("plant height", new[] { "gridTraitParents", "gridSynonyms" }) })
                {
                    form.SelectedTerm = terms.Single(t => t.Name == name);
                    WaitFor(() => Text(details, "textName") == name);
                    foreach (string grid in grids)
                    {
                        var rows = All(Field<Control>(details, grid)).OfType<DataGridView>().Single();
                        WaitFor(() => Enumerable.Range(0, rows.RowCount).Select(i => rows.RectangleToScreen(rows.GetRowDisplayRectangle(i, false)))
                            .Count(r => inView(r, rows) && inView(r, table)) == (name == "plant trait" ? 2 : 1));
                        // the Trait column is drawn as a link, the Color column shows the related term's colour box (the grid's custom painting)
                        if (grid == "gridSynonyms") continue;
                        var cell = rows.GetCellDisplayRectangle(1, 0, false);
                        using (var bitmap = new Bitmap(rows.Width, rows.Height))
                        {
                            rows.DrawToBitmap(bitmap, new Rectangle(Point.Empty, rows.Size));
                            Assert.Equal(terms.Single(t => t.Name == (string)rows.Rows[0].Cells[0].FormattedValue).Color.ToArgb(), bitmap.GetPixel(cell.Left + 15, cell.Top + cell.Height / 2).ToArgb());
                            var trait = rows.GetCellDisplayRectangle(0, 0, false);
                            Assert.Contains(Enumerable.Range(trait.Left, trait.Width).Select(x => bitmap.GetPixel(x, trait.Top + trait.Height / 2)), p => p.B > p.R + 100);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A gene hit's details fill the Unspliced, CDS and Protein tabs, and the CDS tab's Run BLAST
        /// (after its licence-session check, which stays in force) takes the CDS.
        /// </summary>
        [Fact]
        public void AGeneHitsDetailsShowItsUnsplicedSequenceCdsAndProtein()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                Search(view, "AtGH1");
                using (var details = ClickLink<AnnotDetailsForm>(view, "QualifierValue"))
                {
                    Field<XtraTabControl>(details, "tabControlTop").SelectedTabPage = Field<XtraTabPage>(details, "xtraTabPageCds");
                    Func<string, string> text = box => Field<global::Qualara.GUI.HugeTextBox.HugeTextBox>(details, box).Core.GetText() ?? "";
                    WaitFor(() => text("hugeTextProtein").StartsWith(">") && text("hugeTextUnsplicedSequence").StartsWith(">"));
                    // the validator's three errors, counted once though the validation and the sequence load both validate
                    var errors = Field<global::TorleNex.ErrorMessageController.ErrorMessageController>(details, "errorMessageController");
                    WaitFor(() => errors.NoErrorText != "Validating...");
                    Assert.Equal("3 errors", Text(details, "hyperlinkLabelControlErrors"));
                    // its link lists them with their level
                    Call(errors, "Label_MouseClick", null, null);
                    var grid = Field<QuickSearchGridEx>(Field<Control>(Application.OpenForms.OfType<global::TorleNex.ErrorMessageController.ErrorMessageForm>().Single(), "errorInfoGridControl"), "gridErrorMessages");
                    WaitFor(() => grid.SelectedItemCount == 1);
                    Assert.Equal(((global::Qualara.Common.IErrorMessage)grid.SelectedItems[0]).Severity.ToString(), grid.GetSelectedRowColumnValues().Single().Single(c => c.Key.Caption == "Error Level").Value);
                    var blast = Field<global::Garvanor.Controls.Blast.RunBlastButton>(details, "runBlastButton").AnyTextBox;
                    Assert.Equal("", blast.SelectedText);
                    Assert.Equal(text("hugeTextCdsSequence"), blast.Text);
                    Assert.StartsWith(">AtGH1", blast.Text);
                    // the protein's header names the gene as the other tabs' headers do
                    Assert.StartsWith(">AtGH1", text("hugeTextProtein"));
                    // the Unspliced tab's track choice names the gene's track
                    WaitFor(() => Text(details, "checkedComboBoxTrackSelection") != "");
                    Assert.Equal("Genes", Text(details, "checkedComboBoxTrackSelection"));
                }
            }
        }

        /// <summary>
        /// The Expression tab's map set opens the sample form with the map set's samples; Get
        /// Expression draws the values of the samples added from it; Scatter Plot, with the two in
        /// two clusters, and MDS Plot open their plots, the two apart; a chromosome of the graph
        /// shows its map with their expression track.
        /// </summary>
        [Fact]
        public void TheExpressionTabsSampleFormListsTheSamplesGetExpressionDrawsTheirValuesAndMdsPlotOpens()
        {
            Field<XtraTabControl>(window, "tabControlMain").SelectedTabPage = Field<XtraTabPage>(window, "tabPageExpression");
            var control = global::Garvanor.Controls.Expression.ExpressionControl.MainInstance;
            var mapSets = Field<ComboBox>(control, "dropdownMapSets");
            WaitFor(() => mapSets.Items.Count > 1);
            mapSets.SelectedIndex = 1;
            SampleSearchForm form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<SampleSearchForm>().FirstOrDefault()) != null);
            var grid = Field<global::Qualara.GUI.QuickSearchGrid.QuickSearchPanel>(form, "quickSearchPanel").QuickSearchGrid;
            WaitFor(() => grid.SortedItems.Count == 2 && Field<ListBox>(control, "listBoxChroms").Items.Count == 2);
            foreach (object sample in grid.SortedItems)
            {
                grid.SelectedItems = new[] { sample };
                Field<SimpleButton>(Field<AddRemoveItemsControl>(form, "addRemoveItemsControl"), "buttonAdd").PerformClick();
            }

            Field<SimpleButton>(control, "buttonExpression").PerformClick();
            var graph = Field<global::Garvanor.Controls.Expression.ExprChromsGraphControl>(control, "exprChromsGraphControl");
            WaitFor(() => graph.Model != null);
            var lanes = graph.Model.Chroms.Values.Single().LaneModels.Cast<global::Garvanor.Tracks.Quant.ExprChromLaneModel>();
            Assert.Equal(new[] { "leaf_1", "flower_1" }, lanes.Select(l => l.SampleItem.SampleName));
            Assert.Equal(new[] { 4.7f, 6.2f, 7.7f }, lanes.First().GeneExpression.Select(g => g.ExpressionValue));

            // with leaf_1 marked cluster 0 and flower_1 cluster 1, Scatter Plot shows in the toolbar and opens their plot
            var samples = Field<global::Garvanor.Controls.Expression.ExperimentsPickerControl>(control, "experimentsControl").QuickSearchGridSamples;
            foreach (int cluster in new[] { 1, 0 })
            {
                samples.SelectedItems = new[] { samples.SortedItems[cluster] };
                Field<ToolStrip>(control, "toolStripMark").Items.OfType<ToolStripButton>().First(b => b.Text == cluster.ToString()).PerformClick();
            }
            var scatter = Field<SimpleButton>(control, "buttonShowScatter");
            for (Control c = scatter; c != control; c = c.Parent)
                Assert.True(c.Parent.ClientRectangle.Contains(c.Bounds), c.Name + " " + c.Bounds + " lies out of " + c.Parent.Name);
            scatter.PerformClick();
            var scatterPlot = Field<global::Garvanor.Controls.Expression.ScatterPlotControl>(Application.OpenForms.OfType<global::Garvanor.Forms.NGS.MdsForm>().Single(), "scatterPlotControl");
            WaitFor(() => scatterPlot.Model?.Points.Count > 0);
            // a lasso round the whole plot lists its genes, each row's ID drawn as a link
            var chart = Field<Control>(scatterPlot, "xyChart");
            var lasso = Field<global::Qualara.GUI.Lasso>(scatterPlot, "lasso");
            lasso.Open(new Point(-20, -20));
            lasso.AddPoint(new Point(chart.Width + 20, -20));
            lasso.AddPoint(new Point(chart.Width + 20, chart.Height + 20));
            lasso.Close(new Point(-20, chart.Height + 20));
            var annots = Field<global::Qualara.GUI.QuickSearchGrid.QuickSearchGridView>(scatterPlot, "gridAnnots").DataGridMain;
            WaitFor(() => annots.Enabled && annots.RowCount == 7);
            var id = annots.GetCellDisplayRectangle(annots.Columns["AnnotId"].Index, 1, false);
            using (var image = new Bitmap(annots.Width, annots.Height))
            {
                annots.DrawToBitmap(image, new Rectangle(Point.Empty, annots.Size));
                Assert.Contains(Enumerable.Range(0, id.Width * id.Height), i => image.GetPixel(id.X + i % id.Width, id.Y + i / id.Width).ToArgb()
                    == ((DataGridViewLinkColumn)annots.Columns["AnnotId"]).LinkColor.ToArgb());
            }

            Field<SimpleButton>(control, "buttonShowMds").PerformClick();
            using (var mds = Application.OpenForms.OfType<global::Garvanor.Forms.NGS.MdsForm>().Single())
            {
                WaitFor(() => mds.MdsPlot.MdsPoints?.Count == 2);
                Assert.Equal(new[] { "leaf_1", "flower_1" }, mds.MdsPlot.MdsPoints.Select(p => p.Label));
                // the two samples lie apart on the plot
                Assert.InRange(Math.Abs(mds.MdsPlot.MdsPoints[0].X2 - mds.MdsPlot.MdsPoints[1].X2), 1, mds.MdsPlot.Width);
                // and its caption reads down the plot's left edge, inside it
                var plot = mds.MdsPlot.Points3DControl;
                using (var image = new Bitmap(plot.Width, plot.Height))
                {
                    plot.DrawToBitmap(image, new Rectangle(Point.Empty, plot.Size));
                    Assert.Contains(Enumerable.Range(0, 15 * 40), i => image.GetPixel(4 + i % 15, 5 + i / 15).GetBrightness() < 0.8);
                }
            }

            // a chromosome's click shows its map with the expression track (ShowMap's steps after its check)
            var chrom = graph.Model.Chroms.Values.Single();
            var track = new global::Garvanor.Tracks.ExprChromModelAdapter(chrom);
            new StageBehindTheCheck().ShowMap(new ShowMapInfo(new MapItem(chrom.MapId, null)) { ExtraTracks = { track } });
            Plate plate = null;
            WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().FirstOrDefault(p => p.MapId == chrom.MapId)) != null && plate.IsLoaded);
            var expression = (global::Garvanor.Elements.Tracks.QuantTrack)plate.GetTracks().Single(t => t.Model == track);
            Assert.Equal(2, expression.Lanes.Count());
            // the track is as wide as its lanes
            Assert.True(expression.Width >= expression.Lanes.Max(l => l.X + l.Width), expression.Width.ToString());
        }

        /// <summary>
        /// The scatter plot's Display Mode MA, clicked, turns the plot to its MA form: the gene
        /// list's X becomes the sum of the control's and treatment's values, its Y their difference.
        /// </summary>
        [Fact]
        public void TheScatterPlotsDisplayModeMaTurnsThePlotAndItsGenesCoordinates()
        {
            using (var form = new global::Garvanor.Forms.NGS.MdsForm())
            {
                var scatterPlot = Field<global::Garvanor.Controls.Expression.ScatterPlotControl>(form, "scatterPlotControl");
                var annots = LassoRoundTwoGenes(form).DataGridMain;

                Field<global::TorleNex.DevEx.RadioGroupEx>(scatterPlot, "radioGroupDisplayMode").Controls.OfType<RadioButton>().Single(b => b.Text == "MA").PerformClick();
                Assert.Equal(XYChartModel.Modes.MA, scatterPlot.Model.Mode);
                Assert.Equal(new[] { 12.6f, 3.2f }, new[] { "X", "Y" }.Select(h => (float)Math.Round(Convert.ToSingle(annots.Rows[0].Cells[annots.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == h).Index].Value), 1)));
            }
        }

        /// <summary>A name typed in the scatter plot's gene list search box finds its gene (the ID column is a NumId).</summary>
        [Fact]
        public void TheScatterPlotsGeneListSearchFindsAGeneByName()
        {
            using (var form = new global::Garvanor.Forms.NGS.MdsForm())
            {
                var grid = LassoRoundTwoGenes(form);
                Field<TextBox>(grid, "textBoxSearch").Text = "AtGH1";
                WaitFor(() => grid.DataGridMain.RowCount == 1);
                Assert.Equal("AtGH1", grid.DataGridMain.Rows[0].Cells["Name"].Value);
            }
        }

        /// <summary>Genes 1 and 2 (AtGH1 at 4.7, 7.9; AtFT1 at 6.2, 9.4) on the form's scatter plot, a lasso round them; their list.</summary>
        private static global::Qualara.GUI.QuickSearchGrid.QuickSearchGridView LassoRoundTwoGenes(global::Garvanor.Forms.NGS.MdsForm form)
        {
            var scatterPlot = Field<global::Garvanor.Controls.Expression.ScatterPlotControl>(form, "scatterPlotControl");
            form.Show();
            scatterPlot.Model = new XYChartModel(new List<global::Qualara.GUI.NamedPoint>
                { new global::Qualara.GUI.NamedPoint { X = 4.7f, Y = 7.9f, Id = new NumId(1L) }, new global::Qualara.GUI.NamedPoint { X = 6.2f, Y = 9.4f, Id = new NumId(2L) } });
            var lasso = Field<global::Qualara.GUI.Lasso>(scatterPlot, "lasso");
            var chart = Field<Control>(scatterPlot, "xyChart");
            lasso.Open(new Point(-20, -20));
            lasso.AddPoint(new Point(chart.Width + 20, -20));
            lasso.AddPoint(new Point(chart.Width + 20, chart.Height + 20));
            lasso.Close(new Point(-20, chart.Height + 20));
            var grid = Field<global::Qualara.GUI.QuickSearchGrid.QuickSearchGridView>(scatterPlot, "gridAnnots");
            WaitFor(() => grid.DataGridMain.Enabled && grid.DataGridMain.RowCount == 2);
            return grid;
        }

        /// <summary>A gene hit's Display shows its map on the stage, zoomed to the gene.</summary>
        [Fact]
        public void AGeneHitsDisplayShowsItsMapZoomedToTheGene()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                view.GetType().GetField("mapStage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, new StageBehindTheCheck());
                DisplayFirstHit(view, "AtGH1");

                Plate plate = null;
                WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().SingleOrDefault()) != null && plate.IsLoaded);
                Assert.Equal("chr1", plate.MapItem.MapName);
                var shown = plate.GetCurrentZoomInterval();
                Assert.True(shown.Start <= 500 && shown.End >= 1400 && shown.Length < plate.Model.MaxCoord - plate.Model.MinCoord);
            }
        }

        /// <summary>A marker hit's Display shows its map with the marker selected on its track (db/seed.sql: At_ssr_201 on chr1).</summary>
        [Fact]
        public void AMarkerHitsDisplaySelectsTheMarkerOnItsMap()
        {
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                typeof(MarkerSearchControl).GetProperty("MapStage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, new StageBehindTheCheck());
                DisplayFirstHit(view, "At_ssr_201");

                Plate plate = null;
                WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().SingleOrDefault()) != null && plate.IsLoaded);
                WaitFor(() => plate.GetTracks().Single(t => t.Model?.Name == "Markers").HasSelectedElements());
            }
        }

        /// <summary>A QTL hit's Display shows its map under its map set's name, not the QTL's, from the start.</summary>
        [Fact]
        public void AQtlHitsDisplayNamesItsMapByItsMapSet()
        {
            using (var form = OpenSearch(2))
            {
                var view = Field<QtlSearchTabControl>(form, "qtlSearchTabControl");
                typeof(QtlSearchTabControl).GetProperty("MapStage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, new StageBehindTheCheck());
                DisplayFirstHit(view, "qPH1.1");
                // the plate as ShowMap adds it, before its load comes back on this thread
                Assert.Equal("Arabidopsis genome / chr1", MainForm.MapStage.GetDisplayedPlates().Single().FullName);
            }
        }

        /// <summary>
        /// The gene details' Orthologs tab: Display Annotation shows the ortholog's map zoomed to
        /// it, as a gene hit's Display does (db/seed.sql: AtGH1's ortholog on A01 at 600-1500).
        /// </summary>
        [Fact]
        public void AnOrthologsDisplayAnnotationShowsItsMapZoomedToIt()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                Search(view, "AtGH1");
                using (var details = ClickLink<AnnotDetailsForm>(view, "QualifierValue"))
                {
                    typeof(AnnotDetailsForm).GetField("mapStage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(details, new StageBehindTheCheck());
                    Field<XtraTabControl>(details, "tabControlTop").SelectedTabPage = Field<XtraTabPage>(details, "xtraTabPageOrth");
                    var orthologs = Field<QuickSearchGridEx>(details, "quickSearchOrthologs");
                    WaitFor(() => (orthologs.Items as IList)?.Count > 0);
                    orthologs.SelectedItems = new[] { ((IList)orthologs.Items)[0] };
                    Field<SimpleButton>(details, "buttonDisplayAnnot").PerformClick();

                    Plate plate = null;
                    WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().SingleOrDefault()) != null && plate.IsLoaded);
                    Assert.Equal("A01", plate.MapItem.MapName);
                    var shown = plate.GetCurrentZoomInterval();
                    Assert.True(shown.Start <= 600 && shown.End >= 1500 && shown.Length < plate.Model.MaxCoord - plate.Model.MinCoord, shown.ToString());
                }
            }
        }

        /// <summary>
        /// The marker details' Related Annotations tab: Display Map zooms the gene's shown map to the
        /// gene, as the track gives it (db/seed.sql: At_ssr_201's related gene BrGH1 on A01 at
        /// 600-1500; the gene track's margin of 10,000 makes that the whole of A01).
        /// </summary>
        [Fact]
        public void ARelatedAnnotationsDisplayMapZoomsItsMapToTheGene()
        {
            Plate a01 = Show(3);
            a01.ZoomTo(new IntervalD(3000, 4000));
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                Search(view, "At_ssr_201");
                using (var details = ClickLink<MarkerDetailsForm>(view, "DisplayName"))
                {
                    typeof(MarkerDetailsForm).GetProperty("MapStage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(details, new StageBehindTheCheck());
                    var related = Field<DataGridView>(details, "dataGridViewRelAnnots");
                    WaitFor(() => related.RowCount == 1);
                    var tabs = Field<XtraTabControl>(details, "tabControlGeneral");
                    var opened = tabs.SelectedTabPage;
                    tabs.SelectedTabPage = Field<XtraTabPage>(details, "tabPageRelatedAnnots");
                    related.Rows[0].Selected = true;
                    Field<SimpleButton>(details, "RelatedAnnotDisplayMapButton").PerformClick();
                    // the next details open on the tab this one is left on
                    tabs.SelectedTabPage = opened;

                    var shown = a01.GetCurrentZoomInterval();
                    Assert.True(shown.Start <= 600 && shown.End >= 1500, shown.ToString());
                }
            }
        }

        /// <summary>A click on a marker, a QTL or a cytoband on the stage opens its details.</summary>
        [Theory]
        [InlineData(1L, "Markers", "At_ssr_201 - Marker Details")]
        [InlineData(1L, "QTLs", "QTL Details")]
        [InlineData(2L, "Cytobands", "Cytoband 2p11")]
        public void AnElementOnTheStageOpensItsDetails(long mapId, string trackName, string title)
        {
            var track = Show(mapId).GetTracks().Single(t => t.Model?.Name == trackName);
            var elements = track.GetType().GetProperty("Elements", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(track) as IEnumerable;
            ClickOn((elements ?? track.GetElementListCopy()).Cast<AbstractBaseElement>().Last());
            WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == title));
        }

        /// <summary>The mouse over chr2's one cytoband (2p11) on the stage gets the band's balloon.</summary>
        [Fact]
        public void TheMouseOverALoneCytobandGetsItsBalloon()
        {
            var track = (global::Garvanor.Elements.Tracks.CytobandTrack)Show(2).GetTracks().Single(t => t.Model?.Name == "Cytobands");
            MainForm.MapStage.Refresh();
            Rectangle r = track.Elements.Single().ScreenRect;
            var at = new MouseEventArgs(MouseButtons.None, 0, r.Left + r.Width / 2, r.Top + r.Height / 2, 0);
            typeof(StageControl).GetMethod("StageControl_MouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MainForm.MapStage, new object[] { MainForm.MapStage, at });
            Assert.NotNull(track.CreateBalloon(at.Location));
        }

        /// <summary>Opens the details of AtGH1, chr1's first gene, by a click on it on the stage.</summary>
        private static AnnotDetailsForm AtGH1sDetailsFromTheStage()
        {
            var genes = Show(1).GetTracks().Single(t => t.Model?.Name == "Genes");
            // the track builds its genes once their data has come
            WaitFor(() => Field<AnnotElement[]>(genes, "annotElements")?.Length > 0);
            ClickOn(Field<AnnotElement[]>(genes, "annotElements").First());
            AnnotDetailsForm details = null;
            WaitFor(() => (details = Application.OpenForms.OfType<AnnotDetailsForm>().FirstOrDefault()) != null && Text(details, "textBoxGeneName") == "AtGH1");
            return details;
        }

        /// <summary>A click on a gene on the stage opens its details, whose spliced sequence loads.</summary>
        [Fact]
        public void AGeneOnTheStageOpensItsDetailsWithItsSequence()
        {
            var details = AtGH1sDetailsFromTheStage();
            Field<XtraTabControl>(details, "tabControlTop").SelectedTabPage = Field<XtraTabPage>(details, "xtraTabPageSpliced");
            var spliced = Field<global::Qualara.GUI.HugeTextBox.HugeTextBox>(details, "hugeTextSplicedSequence");
            WaitFor(() => spliced.Core.GetText()?.StartsWith(">AtGH1") == true);
        }

        /// <summary>
        /// A gene's alignment to a transcript kept in the older form, with no SAM record, that marks
        /// the transcript as its complement reads Opposite, as a reverse SAM record does.
        /// </summary>
        [Fact]
        public void AnOlderAlignmentToAComplementTranscriptReadsOpposite()
        {
            var details = AtGH1sDetailsFromTheStage();
            WaitFor(() => Field<global::NorveRel.Annot.AnnotProperties>(details, "annotProperties").AnnotDetails != null);
            details.OcdnaInfo = new OcdnaInfo { Identity = 0.98, TranscriptId = new NumId(7L), TranscriptType = "mRNA", IsTranscriptComplement = true };
            Call(details, "ShowOcdnaAlignment");
            Assert.Equal("Opposite", Field<Control>(details, "textBoxComplement").Text);
        }

        /// <summary>
        /// The gene view's balloon names the base under the mouse 1-based, as its exon: on the first
        /// base of AtGH1's first exon (500..890) it reads position 500.
        /// </summary>
        [Fact]
        public void TheGeneViewsBalloonNamesTheBaseUnderTheMouseOneBased()
        {
            var details = AtGH1sDetailsFromTheStage();
            Field<XtraTabControl>(details, "tabControlTop").SelectedTabPage = Field<XtraTabPage>(details, "xtraTabPageTranscriptView");
            var view = Field<TranscriptView>(details, "transcriptView");
            WaitFor(() => Field<bool>(view, "allCoordsComputed") && Field<IList>(view, "pseudoPxIntervals").Count > 0);
            dynamic exon = Field<IList>(view, "pseudoPxIntervals")[0];
            Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, (int)exon.PixelInterval.Start, Field<int>(view, "TopPadding") + 6, 0));
            var lines = Field<List<string>>(view, "balloonMessageList");
            Assert.Contains("Exon:               500..890 bp", lines.Select(l => l.Trim()));
            Assert.Contains("Position:             500 bp", lines);
        }

        /// <summary>
        /// With no keyword the keyword tabs offer no search; the Map tab's search on an empty ID
        /// gets the form's own message.
        /// </summary>
        [Fact]
        public void AnEmptyKeywordOffersNoSearchAndAnEmptyMapIdGetsTheFormsMessage()
        {
            using (var form = OpenSearch(0))
            {
                var field = Field<SearchField>(Field<MarkerSearchControl>(form, "markerQtlSearchControl"), "searchField");
                Assert.False(Field<SimpleButton>(field, "buttonSearch").Enabled);

                Field<XtraTabControl>(form, "tabControl").SelectedTabPageIndex = 3;
                var map = Field<MapSearchControl>(form, "mapSearchControl1");
                object[] texts = null;
                WhenShown(f => f.GetType().Name == "MessageBoxForm",
                    f => texts = f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(x => x.GetValue(f)).ToArray());
                Field<SimpleButton>(map, "buttonSearch").PerformClick();
                Assert.Contains("Cannot parse ID", texts);
            }
        }

        /// <summary>
        /// The Marker tab's "Also search in Qualifiers" needs the database's text search, which
        /// MariaDB lacks: the search's error says why.
        /// </summary>
        [Fact]
        public void AQualifierMarkerSearchWithoutTheDatabasesTextSearchSaysWhy()
        {
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                var field = Field<SearchField>(view, "searchField");
                WaitFor(() => view.Enabled && field.Enabled && !field.Busy);
                Field<CheckEdit>(view, "checkBoxSearchQual").Checked = true;
                field.Keywords = new[] { "A/G" };
                Field<SimpleButton>(field, "buttonSearch").PerformClick();
                var errors = Field<global::TorleNex.ErrorMessageController.ErrorMessageController>(view, "errorMessageController");
                WaitFor(() => errors.ErrorMessages.Count > 0);
                Assert.Equal("Database does not support Oracle Text for Marker Search", errors.ErrorMessages.Single().Message);
            }
        }

        /// <summary>
        /// A wildcard gene name needs the database's text search, which MariaDB lacks: the
        /// Annotation tab's failed search says why, not only that it failed.
        /// </summary>
        [Fact]
        public void AFailedGeneSearchSaysWhy()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                var field = Field<SearchField>(view, "searchField");
                WaitFor(() => view.Enabled && field.Enabled && !field.Busy);
                field.Keywords = new[] { "AtGH*" };
                Field<SimpleButton>(field, "buttonSearch").PerformClick();
                var label = Field<Control>(view, "labelResult");
                WaitFor(() => label.Text.Contains("Database") || label.Text.Contains("failed"), () => label.Text);
                Assert.Equal("Database does not support Oracle Text for Annotation Search", label.Text);
            }
        }

        /// <summary>
        /// The search form opened again restores the Marker tab's type choices as they were left
        /// ("Any"); their boxes show it once the types have loaded, not blank.
        /// </summary>
        [Fact]
        public void TheSearchFormOpenedAgainShowsItsMarkerTypeChoice()
        {
            for (int opened = 0; opened < 2; opened++)
                using (var form = OpenSearch(0))
                {
                    var types = Field<ListSelectionControl>(Field<MarkerSearchControl>(form, "markerQtlSearchControl"), "listSelectionMarkerType");
                    WaitFor(() => Field<Control>(types, "TextBox").Text == "Any", () => "opened " + (opened + 1) + ": '" + Field<Control>(types, "TextBox").Text + "'");
                    // its Close keeps the choices for the next time
                    form.Close();
                }
        }

        /// <summary>The map list's search opens the search form's Map tab with its maps and their map set's accession.</summary>
        [Fact]
        public void TheMapListsSearchListsItsMapsWithTheirMapSetsAccession()
        {
            string[] accessions = null;
            WhenShown(f => f is SearchForm, f => accessions = Field<QuickSearchGridEx>(Field<MapSearchControl>(f, "mapSearchControl1"), "grid")
                .GetDisplayedItems<global::NorveRel.Tree.MapGridViewItem>().Select(m => m.MapName + " " + m.MapSetAccession).ToArray());
            window.MapListModel.SearchMaps(new NumId(1L), "*chr*");
            WaitFor(() => accessions != null);
            Assert.Equal(new[] { "chr1 AT-SEED-1", "chr2 AT-SEED-1" }, accessions.OrderBy(a => a));
        }

        /// <summary>
        /// The Map tab opens on one of its searches: an ID typed and searched lists its map
        /// (db/seed.sql: genome DNA 3 is A01), which its Display shows over the map's own
        /// coordinates, as the map-set tree's map has them.
        /// </summary>
        [Fact]
        public void TheMapTabsSearchOfATypedIdListsItsMap()
        {
            using (var form = OpenSearch(3))
            {
                var map = Field<MapSearchControl>(form, "mapSearchControl1");
                Field<TextEdit>(map, "textBoxValue").Text = "3";
                Field<SimpleButton>(map, "buttonSearch").PerformClick();
                var grid = Field<QuickSearchGridEx>(map, "grid");
                WaitFor(() => (grid.Items as IList)?.Count > 0);
                var hit = Assert.IsType<global::NorveRel.Tree.MapGridViewItem>(Assert.Single((IList)grid.Items));
                Assert.Equal("A01", hit.MapName);

                // Display shows the map as MapSearchControl.DisplayMap hands it to ShowMap
                new StageBehindTheCheck().ShowMap(new ShowMapInfo(hit));
                Plate plate = null;
                WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().SingleOrDefault()) != null && plate.IsLoaded);
                IMapItem tree = Hades.Get<PropertyStore>().GetMapItem(new NumId(3L));
                Assert.Equal((tree.Start, tree.End), ((double?)plate.Model.MinCoord, (double?)plate.Model.MaxCoord));
            }
        }

        /// <summary>
        /// The Map tab's Chromosome Coordinates zoom the map it displays to them: its Display hands
        /// them to ShowMap as the map's sequence range (MapSearchControl.DisplayMap).
        /// </summary>
        [Fact]
        public void TheMapTabsCoordinatesZoomTheMapItDisplays()
        {
            var hit = Hades.Get<PropertyStore>().GetMapItem(new NumId(1L));
            new StageBehindTheCheck().ShowMap(new ShowMapInfo(hit) { SeqRange = new IntervalD(1000, 2000) });
            Plate plate = null;
            WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().SingleOrDefault()) != null && plate.IsLoaded);
            WaitFor(() => plate.GetCurrentZoomInterval().Length < 2000, () => $"shown {plate.GetCurrentZoomInterval().Start} - {plate.GetCurrentZoomInterval().End}");
            Assert.InRange(plate.GetCurrentZoomInterval().Start, 800, 1000);
        }

        /// <summary>
        /// The Map tab's coordinates are read as the ruler reads them, as a start-up's from/to are:
        /// chr1 Start 420 End 2000 zooms as the hit of map_name=chr1&amp;from=420&amp;to=2000 (419..1999) does.
        /// </summary>
        [Fact]
        public void TheMapTabsCoordinatesZoomAsTheStartUpsFromAndToDo()
        {
            var item = Hades.Get<PropertyStore>().GetMapItem(new NumId(1L));
            var startUp = new ShowMapInfo(item);
            startUp.SetZoomRegion(new global::NorveRel.Search.MapSearchHit { Start = 419, End = 1999 });
            Assert.Equal(ZoomedStart(startUp), ZoomedStart(new ShowMapInfo(item) { SeqRange = new IntervalD(420, 2000) }), 3);
        }

        private static double ZoomedStart(ShowMapInfo info)
        {
            new StageBehindTheCheck().ShowMap(info);
            Plate plate = null;
            WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().SingleOrDefault()) != null && plate.IsLoaded && plate.GetCurrentZoomInterval().Length < 2000);
            double start = plate.GetCurrentZoomInterval().Start;
            MainForm.MapStage.SetMapPinned(plate.MapId, false);
            Call(MainForm.MapStage, "RemoveUnpinnedMaps", true, true);
            return start;
        }

        /// <summary>
        /// The QTL tab's search form lists the seeded study with the map set of its QTLs; Show Maps
        /// draws that map set's chromosomes in the tab.
        /// </summary>
        [Fact]
        public void QtlTabSearchListsTheStudyMapSetAndShowMapsDrawsItsChromosomes()
        {
            MainForm.ActivateQtlTab(true);
            var graph = Field<QtlGraphControl>(window, "qtlGraphControl");
            var search = graph.QtlSearchForm;
            Assert.True(MainForm.IsQtlTabActive() && search.Visible);
            var study = Assert.Single(search.Model.Studies);
            Assert.Equal(new[] { "Arabidopsis genome" }, study.MapSets.Select(m => m.MapSetName));

            search.Controls.OfType<SimpleButton>().Single(b => b.Text == "Show Maps").PerformClick();
            var chroms = Field<Panel>(graph, "panelGraphs");
            WaitFor(() => chroms.Controls.Count == 2);
            search.Hide();
        }

        /// <summary>
        /// The QTL tab's Display Selected Maps shows its maps with the QTLs the tab shows: qPH1.1
        /// hidden there (Hide QTLs' OK with qFT2.1 alone checked) is hidden on chr1's QTL track too.
        /// </summary>
        [Fact]
        public void TheQtlTabsDisplaySelectedMapsShowsOnlyTheQtlsTheTabShows()
        {
            var graph = QtlTabShowingMaps();
            graph.ShowOnlyTheseQtls(new[] { new NumId(2) });
            try
            {
                Assert.Equal(new[] { "qFT2.1" }, DisplaySelectedMaps(graph));
            }
            finally
            {
                graph.ShowOnlyTheseQtls(new[] { new NumId(1), new NumId(2) });
            }
        }

        /// <summary>A QTL hidden by its Hide this QTL on the QTL tab stays hidden on the maps its Display Selected Maps shows.</summary>
        [Fact]
        public void AQtlHiddenByHideThisQtlStaysHiddenOnTheDisplayedMaps()
        {
            var graph = QtlTabShowingMaps();
            var chr1 = Field<Panel>(graph, "panelGraphs").Controls.OfType<ChromStage>().Single(c => c.Map.MapName == "chr1");
            // the menu's QTL, as DefineSelectedQtl takes the one under the mouse
            var qtl = Field<global::LandaNor.EngineLib.BaseElement>(chr1, "rootElement").GetElementListCopy().OfType<QtlElement>().Single();
            typeof(ChromStage).GetField("selectedQtlElement", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chr1, qtl);
            Call(chr1, "hideThisQTLToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "qFT2.1" }, DisplaySelectedMaps(graph));
        }

        /// <summary>The QTL tab with the seeded study's map set's chromosomes, as Show Maps of its search form draws them.</summary>
        private QtlGraphControl QtlTabShowingMaps()
        {
            MainForm.ActivateQtlTab(true);
            var graph = Field<QtlGraphControl>(window, "qtlGraphControl");
            graph.QtlSearchForm.Controls.OfType<SimpleButton>().Single(b => b.Text == "Show Maps").PerformClick();
            WaitFor(() => Field<Panel>(graph, "panelGraphs").Controls.Count == 2);
            graph.QtlSearchForm.Hide();
            return graph;
        }

        /// <summary>The QTL tab's Display Selected Maps (ShowMap's steps after its check); the QTLs shown on the maps' QTL tracks once built.</summary>
        private static IEnumerable<string> DisplaySelectedMaps(QtlGraphControl graph)
        {
            var stage = graph.MapStage;
            graph.MapStage = new StageBehindTheCheck();
            try
            {
                Call(graph, "btnDisplayMaps_Click", null, EventArgs.Empty);
            }
            finally
            {
                graph.MapStage = stage;
            }
            var ready = typeof(global::Garvanor.Elements.Tracks.Track).GetProperty("IsReady", BindingFlags.Instance | BindingFlags.NonPublic);
            List<global::Garvanor.Elements.Tracks.QtlTrack> tracks = null;
            WaitFor(() => (tracks = MainForm.MapStage.GetDisplayedPlates().SelectMany(p => p.GetTracks().OfType<global::Garvanor.Elements.Tracks.QtlTrack>()).ToList()).Count == 2
                          && tracks.All(t => t.Model.IsLoaded && (bool)ready.GetValue(t)));
            return tracks.SelectMany(t => ((global::Garvanor.Tracks.QtlTrackModel)t.Model).QtlMapModel.Qtls, (t, m) => new { t, m.Qtl })
                .Where(a => a.t.IsQtlVisible(a.Qtl)).Select(a => a.Qtl.QtlName).ToList();
        }
    }
}
