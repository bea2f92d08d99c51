using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// The wheel filter that the map stage (and the map list) installs while the pointer is over it:
    /// a wheel notch sent to the focused control goes to the control under the pointer instead.
    /// </summary>
    public class ScrollMessageFilterTests
    {
        [Fact]
        public void AWheelNotchForTheFocusedControlGoesToTheControlUnderThePointer()
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Size = new Size(400, 300) })
            {
                var stage = new Panel { Bounds = new Rectangle(0, 0, 200, 200) };
                var focused = new TextBox { Bounds = new Rectangle(220, 0, 100, 20) };
                form.Controls.AddRange(new Control[] { stage, focused });
                form.Show();
                // the stage's middle under the pointer
                Point middle = stage.PointToScreen(new Point(100, 100)), pointer = Control.MousePosition;
                form.Location = new Point(form.Left + pointer.X - middle.X, form.Top + pointer.Y - middle.Y);
                int delta = 0;
                stage.MouseWheel += (s, e) => delta = e.Delta;

                var notch = Message.Create(focused.Handle, 522, new IntPtr(120 << 16), IntPtr.Zero);
                Assert.True(new ScrollMessageFilter(stage).PreFilterMessage(ref notch));
                Assert.Equal(120, delta);
            }
        }
    }
}
