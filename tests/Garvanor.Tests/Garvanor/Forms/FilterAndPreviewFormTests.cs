/*
 * Exercises two dialogs through their controls as a user would. The CSV options form renders a
 * preview of the given rows using its options. On OK, the QTL filter form passes its checked QTLs
 * to an IShowHideQtl stage. The stage is a recording double, and the second test reads its list
 * and flags after the form has been disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.Export;
using NorveRel.QtlModels;
using Garvanor.Controls.MultiMap;
using Garvanor.Forms;
using Xunit;

namespace Garvanor.Tests.Garvanor.Forms
{
    public class FilterAndPreviewFormTests
    {
        [Fact]
        public void TheCsvPreviewIsWrittenWithTheOptionsAndDropsTheHeaderWhenItIsOff()
        {
            // The first row is the header, so with IncludeHeader off only the second row appears.
            // Its field that contains the separator is quoted, giving L1,"m,1" and a CRLF.
            var rows = new List<IList<string>> { new[] { "Line", "Marker" }, new[] { "L1", "m,1" } };
            using (var form = new CsvOptionsPreviewForm(new CsvExportFileOptions { Separator = ',', IncludeHeader = false }, rows))
            {
                var preview = form.Controls.Find("memoEditPreview", true).Single();

                Assert.Equal("L1,\"m,1\"\r\n", preview.Text);
                // Comparing against a freshly built options object relies on the options type
                // comparing equal by its values.
                Assert.Equal(new CsvExportFileOptions { Separator = ',', IncludeHeader = false }, form.Options);
            }
        }

        [Fact]
        public void OkShowsOnlyTheCheckedQtlsAndMarksTheStageFiltered()
        {
            var shown = new QtlModel { QtlId = new NumId(1), QtlName = "q1", IsVisible = true };
            var hidden = new QtlModel { QtlId = new NumId(2), QtlName = "q2", IsVisible = false };
            var stage = new Stage();
            var qtls = new[] { new QtlMappingModel { Qtl = shown }, new QtlMappingModel { Qtl = hidden } };
            using (var form = new QtlFilterForm(qtls, stage, "chr1", null))
            {
                // The form is shown before the click because PerformClick raises Click only on a
                // button that can be selected, and that needs a visible form.
                form.Show();
                ((Button)form.Controls.Find("buttonOk", true).Single()).PerformClick();
            }

            // The stage answers IsQtlVisible from IsVisible, so only visible q1 is expected among
            // the shown ids.
            Assert.Equal(new[] { new NumId(1) }, stage.Shown);
            Assert.True(stage.IsFiltered);
            Assert.True(stage.Relevelled);
        }

        /// <summary>
        /// Records what the form asks of the stage. ShowHideQtl ignores its calls, so only the bulk
        /// ShowOnlyTheseQtls result and the two flags can be observed.
        /// </summary>
        private class Stage : IShowHideQtl
        {
            public List<NumId> Shown;
            public bool Relevelled;
            public void ShowHideQtl(QtlModel qtl, bool toShow) { }
            public void ShowOnlyTheseQtls(IEnumerable<NumId> qtlIds) { Shown = qtlIds.ToList(); }
            public bool IsQtlVisible(QtlModel qtl) => qtl.IsVisible;
            public bool IsFiltered { get; set; }
            public void Relevel() { Relevelled = true; }
        }
    }
}
