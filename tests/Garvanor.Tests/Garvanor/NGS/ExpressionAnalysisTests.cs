/*
 * Drives ExpressionAnalysisControl with a few samples, each with its own id, tissue and value. The
 * tests then pick an attribute in the embedded ExprWithGraphControl's list and read the groups it
 * builds. Items is always set first, and SelectedItems, when used, is set before the attribute is
 * picked. The graph is checked by rendering it into a bitmap and searching the pixels.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Expression;
using Qualara.Db;
using global::Garvanor.Controls.Expression;
using Xunit;

namespace Garvanor.Tests.Garvanor.NGS
{
    /// <summary>
    /// The expression analysis groups its samples by the attribute picked in its list, one
    /// coloured row a value; samples picked beforehand narrow the analysis to themselves.
    /// </summary>
    public class ExpressionAnalysisTests
    {
        /// <summary>
        /// Builds a sample named "s" plus its id, with "adult" as its fixed fourth argument; only
        /// the id, tissue and value vary between tests.
        /// </summary>
        private static SampleItem Sample(long id, string tissue, float value) =>
            new SampleItem(new NumId(id), "s" + id, tissue, "adult", value);

        /// <summary>
        /// Assumes exactly one ExprWithGraphControl directly under the control. Selecting the
        /// attribute in its list box is what the tests rely on to rebuild ExprGroups, which is read
        /// straight afterwards.
        /// </summary>
        private static Dictionary<string, ExprGroup> PickAttribute(ExpressionAnalysisControl control, string attribute)
        {
            var graph = control.Controls.OfType<ExprWithGraphControl>().Single();
            graph.ListBoxAttributes.SelectedItem = attribute;
            return graph.ExprGroups;
        }

        [Fact]
        public void SamplesAreGroupedByThePickedAttribute()
        {
            var samples = new List<SampleItem> { Sample(1, "root", 2), Sample(2, "leaf", 5), Sample(3, "root", 7) };
            using (var control = new ExpressionAnalysisControl())
            {
                control.Items = samples;

                var groups = PickAttribute(control, "Tissue");

                // The keys are sorted before comparing, so the test does not depend on dictionary
                // order. Three samples with two tissues give two groups.
                Assert.Equal(new[] { "leaf", "root" }, groups.Keys.OrderBy(k => k));
                // Samples 1 and 3 share "root" and keep their input order inside the group.
                Assert.Equal(new[] { 1L, 3L }, groups["root"].Items.Select(s => s.SampleId.Value));
                Assert.NotEqual(groups["leaf"].Color, groups["root"].Color);
            }
        }

        [Fact]
        public void TheGraphDrawsTheLargestValueToo()
        {
            var samples = new List<SampleItem> { Sample(1, "root", 2), Sample(2, "leaf", 7) };
            using (var control = new ExpressionAnalysisControl())
            {
                control.Items = samples;
                var leaf = PickAttribute(control, "Tissue")["leaf"].Color;
                var graph = control.Controls.OfType<ExprWithGraphControl>().Single().Controls.Find("exprGraphControl1", true).Single();
                using (var image = new System.Drawing.Bitmap(graph.Width, graph.Height))
                {
                    graph.DrawToBitmap(image, new System.Drawing.Rectangle(System.Drawing.Point.Empty, graph.Size));
                    // Scans every pixel, with index i mapping to column i % Width and row i /
                    // Width. Of values 2 and 7, the leaf sample holds the largest, so finding its
                    // group colour shows that the top of the range is drawn rather than clipped.
                    Assert.Contains(Enumerable.Range(0, graph.Width * graph.Height), i => image.GetPixel(i % graph.Width, i / graph.Width).ToArgb() == leaf.ToArgb());
                }
            }
        }

        [Fact]
        public void PickedSamplesNarrowTheAnalysis()
        {
            var samples = new List<SampleItem> { Sample(1, "root", 2), Sample(2, "leaf", 5), Sample(3, "root", 7) };
            using (var control = new ExpressionAnalysisControl())
            {
                control.Items = samples;
                // This sample shares only its id and name with sample 2, yet narrowing to it must
                // still leave just the leaf group.
                control.SelectedItems = new List<SampleItem> { Sample(2, null, 0) };

                var groups = PickAttribute(control, "Tissue");

                Assert.Equal(new[] { "leaf" }, groups.Keys);
            }
        }
    }
}
