using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using Qualara;
using Qualara.Config;
using TorleNex.Grid;
using Xunit;
using global::Garvanor.Controls;
using global::Garvanor.Controls.Search;
using global::Garvanor.Forms;
using global::Garvanor.Forms.Annot;
using global::Garvanor.Forms.Search;
using global::Garvanor.IoC;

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
            if (Hades.TryGet<MarkerDetailsFormLauncher>() == null)
            {
                QualaraConfig.Instance.RegisterProvider("", new global::TorleNex.Config.AppConfigProvider());
                Assert.Throws<DemoLicenseException>(() => Hades.Instance.Init("1.0"));
                global::Garvanor.IoC.Behind.RestOfInit.Register(Hades.Instance.Container, ServiceStack.Logging.LogManager.GetLogger(typeof(Hades)));
                global::Garvanor.Program.SetConnectionString(false, out _);
            }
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
    /// The search form as the main menu's Search entry opens it (the window's map browser and
    /// stage), each tab's search on a seeded name, and the details form that a hit's link opens.
    /// </summary>
    public class SearchAndDetailsTests : IClassFixture<SearchWindowFixture>
    {
        private readonly MainForm window;

        public SearchAndDetailsTests(SearchWindowFixture fixture) => window = fixture.Form;

        private static void WaitFor(Func<bool> done, int seconds = 30)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < until;)
                Application.DoEvents();
            Assert.True(done());
        }

        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        private SearchForm OpenSearch(int tab)
        {
            var form = new SearchForm(Field<global::LandaNor.MapBrowserControl>(window, "mapBrowserControl"), MainForm.MapStage);
            form.Show(window);
            Field<XtraTabControl>(form, "tabControl").SelectedTabPageIndex = tab;
            return form;
        }

        /// <summary>Types the keyword, clicks Search, and waits for the hits.</summary>
        private static IList Search(Control view, string keyword)
        {
            var field = Field<SearchField>(view, "searchField");
            var button = Field<SimpleButton>(field, "buttonSearch");
            WaitFor(() => view.Enabled && field.Enabled && !field.Busy);
            field.Keywords = new[] { keyword };
            button.PerformClick();
            var grid = Field<QuickSearchGridEx>(view, "grid");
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
        public void MarkerNameSearchListsTheSeededMarkerAndItsDetailsNameItsMap()
        {
            using (var form = OpenSearch(0))
            {
                var view = Field<MarkerSearchControl>(form, "markerQtlSearchControl");
                var hit = Assert.IsType<global::NorveRel.Search.MarkerSearchHit>(Assert.Single(Search(view, "At_snp_101")));
                Assert.Equal("chr1", hit.MapName);

                using (var details = ClickLink<MarkerDetailsForm>(view, "DisplayName"))
                {
                    WaitFor(() => Text(details, "textBoxMapOrganism") != "");
                    Assert.Equal("Arabidopsis thaliana (Col-0)", Text(details, "textBoxMapOrganism"));
                    Assert.Equal("Arabidopsis genome", Text(details, "textBoxMapSet"));
                    Assert.Equal("chr1", Text(details, "textBoxMap"));
                }
            }
        }

        [Fact]
        public void GeneNameSearchListsTheSeededGeneAndItsDetailsShowNameAndExpression()
        {
            using (var form = OpenSearch(1))
            {
                var view = Field<AnnotationSearchControl>(form, "annotationSearchControl");
                var hit = Assert.IsType<global::NorveRel.Search.AnnotSearchHit>(Assert.Single(Search(view, "AtGH1")));
                Assert.Equal("AtGH1", hit.QualifierValue);

                using (var details = ClickLink<AnnotDetailsForm>(view, "QualifierValue"))
                {
                    WaitFor(() => Text(details, "textBoxGeneName") != "");
                    Assert.Equal("AtGH1", Text(details, "textBoxGeneName"));
                    var expression = Field<XtraTabPage>(details, "xtraTabPageExpression");
                    WaitFor(() => expression.PageVisible);
                    var organs = Field<AtGenExpressControl>(details, "atGenExpressControl").ExpressionData;
                    Assert.Equal(new[] { "flower", "leaf" }, organs.Keys.ToArray());
                }
            }
        }

        [Fact]
        public void QtlNameSearchListsTheSeededQtlAndItsDetailsOpen()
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
                }
            }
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
    }
}
