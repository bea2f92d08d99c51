using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Expression;
using Qualara.Db;
using global::Garvanor.Controls.Expression;
using Xunit;

namespace Garvanor.Tests.Garvanor.NGS
{
    /// <summary>
    /// The expression chart fits its samples' values into half its width: with negative values
    /// the axis moves right to leave room for the longest negative bar; each category of the
    /// sorted column gets its own colours.
    /// </summary>
    public class ExpressionChartLayoutTests
    {
        private static SampleItem Sample(long id, string tissue, float value) =>
            new SampleItem(new NumId(id), "s" + id, tissue, "adult", value);

        [Fact]
        public void TheAxisLeavesRoomForNegativeValues()
        {
            using (var chart = new ExpressionChart { Width = 410 })
            {
                chart.SetItems(null, new List<SampleItem> { Sample(1, "root", 0), Sample(2, "leaf", 4) });
                Assert.Equal(50f, chart.ScaleX);
                Assert.Equal(ExpressionChart.LEFT_PADDING, chart.AxisX);

                chart.SetItems(null, new List<SampleItem> { Sample(1, "root", -1), Sample(2, "leaf", 4) });
                Assert.Equal(40f, chart.ScaleX);
                Assert.Equal(50, chart.AxisX);
            }
        }

        [Fact]
        public void SamplesOfACategoryShareTheirColours()
        {
            using (var chart = new ExpressionChart { Width = 410 })
            {
                var root1 = Sample(1, "root", 1);
                var root2 = Sample(2, "root", 2);
                var leaf = Sample(3, "leaf", 3);
                chart.SetItems("Tissue", new List<SampleItem> { root1, leaf, root2 });

                Assert.Same(chart.GetPaintInfo(root1), chart.GetPaintInfo(root2));
                Assert.NotSame(chart.GetPaintInfo(root1), chart.GetPaintInfo(leaf));
            }
        }

        /// <summary>Samples loaded after an empty list of the same category get its colours.</summary>
        [Fact]
        public void SamplesAfterAnEmptyListGetTheirCategorysColours()
        {
            using (var chart = new ExpressionChart { Width = 410 })
            {
                chart.SetItems("Tissue", new List<SampleItem>());
                var root = Sample(1, "root", 1);
                var leaf = Sample(2, "leaf", 2);
                chart.SetItems("Tissue", new List<SampleItem> { root, leaf });

                Assert.NotSame(chart.GetPaintInfo(root), chart.GetPaintInfo(leaf));
            }
        }

        /// <summary>The Differential Expression form's dropdown beside "Control:" holds the control cluster.</summary>
        [Fact]
        public void TheControlDropdownStandsBesideItsLabel()
        {
            using (var control = new ClusterSelectionControl { ClusterSelectionModel = new ClusterSelectionModel() })
            {
                var table = control.Controls.OfType<TableLayoutPanel>().Single();
                table.PerformLayout();
                var cells = table.Controls.Cast<Control>().OrderBy(c => c.Left).ToList();
                Assert.Equal("Control:", cells[0].Text);
                Assert.Equal(control.ClusterSelectionModel.ControlCluster, ((ComboBox)cells[1]).SelectedItem);
            }
        }
    }
}
