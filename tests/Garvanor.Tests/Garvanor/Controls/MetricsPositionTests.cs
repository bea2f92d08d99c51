using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using global::Garvanor.Controls;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The arrow keys of the annotation details move the gene view's selection one nucleotide
    /// along the gene: on a reverse-strand gene Right goes to the lower position, and Shift keeps
    /// where the selection started.
    /// </summary>
    public class MetricsPositionTests
    {
        [Fact]
        public void ArrowKeysStepAlongTheGenesDirection()
        {
            var reverseGene = new GeneCoords(new[] { new Interval(200, 150), new Interval(120, 100) }, new NumId(1L), new NumId(2L), "test");
            using (var view = new global::Garvanor.Controls.GeneCompactView { GeneCoords = reverseGene })
            {
                var keys = new MetricsKeyListener(new MetricsPositionController(view));
                view.Selection = new Interval(180, 180);

                keys.ProcessKeyDown(new KeyEventArgs(Keys.Right));
                Assert.Equal(179, view.Selection.Start);
                Assert.Equal(179, view.Selection.End);

                keys.ProcessKeyDown(new KeyEventArgs(Keys.Left | Keys.Shift));
                keys.ProcessKeyDown(new KeyEventArgs(Keys.Left | Keys.Shift));
                Assert.Equal(179, view.Selection.Start);
                Assert.Equal(181, view.Selection.End);
            }
        }
    }
}
