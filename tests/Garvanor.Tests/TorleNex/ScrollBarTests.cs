/*
 * Wraps a WinForms HScrollBar in a scroll bar with a double-valued range and checks how values
 * carry over. The range is laid over a fixed native range of 0 to 1,000,000. Step sizes scale with
 * the width of the range but ignore the minimum. ValueChanged is dropped while a SuspendEvents
 * scope is open.
 */
using System.Windows.Forms;
using TorleNex.Common;
using Xunit;

namespace Garvanor.Tests.TorleNex
{
    public class ScrollBarTests
    {
        [Fact]
        public void DoubleRangeMapsOntoTheNativeRangeAndBack()
        {
            using (var native = new HScrollBar())
            {
                var bar = new WinFormsScrollBar(native) { Minimum = 100, Maximum = 300 };

                bar.Value = 150;

                Assert.Equal(0, native.Minimum);
                Assert.Equal(1000 * 1000, native.Maximum);
                // 150 is a quarter of the way from 100 to 300, and a quarter of 1,000,000 is
                // 250,000.
                Assert.Equal(250 * 1000, native.Value);
                Assert.Equal(150d, bar.Value, 6);
            }
        }

        [Fact]
        public void StepsAreSizesWhateverTheMinimum()
        {
            using (var native = new HScrollBar())
            {
                var bar = new WinFormsScrollBar(native) { Minimum = 100, Maximum = 300 };

                bar.SmallChange = 2;
                bar.LargeChange = 20;

                // Over a width of 200, a step of 2 is 1%, giving 10,000, and 20 gives 100,000; the
                // minimum of 100 plays no part.
                Assert.Equal(10 * 1000, native.SmallChange);
                Assert.Equal(100 * 1000, native.LargeChange);
            }
        }

        [Fact]
        public void SuspendedEventsAreDroppedUntilDisposed()
        {
            using (var native = new HScrollBar())
            {
                var bar = new WinFormsScrollBar(native) { Maximum = 10 };
                int changes = 0;
                bar.ValueChanged += (s, e) => changes++;

                // The change made inside the scope is not raised, not even when the scope is
                // disposed.
                using (bar.SuspendEvents())
                    bar.Value = 5;
                Assert.Equal(0, changes);

                bar.Value = 7;
                Assert.Equal(1, changes);
            }
        }
    }
}
