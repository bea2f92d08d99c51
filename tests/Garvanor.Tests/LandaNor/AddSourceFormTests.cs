/*
 * Types into the add-source dialog's text box and checks two things: Source returns the text with
 * its surrounding spaces removed, and OK stays enabled only while that text is not blank.
 */
using System.Windows.Forms;
using LandaNor;
using Xunit;

namespace Garvanor.Tests.LandaNor
{
    public class AddSourceFormTests
    {
        [Fact]
        public void TypedSourceIsTrimmedAndEnablesOk()
        {
            using (var form = new AddSourceForm())
            {
                form.Show();
                Control text = form.Controls.Find("TextBoxSource", true)[0];
                Control ok = form.Controls.Find("buttonOK", true)[0];

                text.Text = "  Pacific  ";
                Assert.Equal("Pacific", form.Source);
                Assert.True(ok.Enabled);

                text.Text = "   ";
                Assert.False(ok.Enabled);
            }
        }
    }
}
