using System.Windows.Forms;
using global::Garvanor.Controls.BirdEye;
using Qualara.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The status of a parsed file follows its worst message: an error shows the error text and
    /// the button to the list, warnings the warning text, and messages alone the loading text
    /// until parsing is complete, then the success text, with the button hidden.
    /// </summary>
    public class FileParseMessagesTests
    {
        private static FileParseMessage Message(ErrorSeverity severity) => new FileParseMessage(1, severity, "m");

        [Fact]
        public void TheWorstMessageDecidesTheTextAndTheButton()
        {
            using (var label = new Label())
            using (var button = new Button())
            {
                var controller = new FileParseMessagesController(label, button);

                controller.Messages = new[] { Message(ErrorSeverity.Message) };
                Assert.Equal("Loading...", label.Text);
                controller.ParsingComplete = true;
                Assert.Equal("File loaded successfully", label.Text);
                Assert.False(button.Visible);

                controller.Messages = new[] { Message(ErrorSeverity.Message), Message(ErrorSeverity.Warning) };
                Assert.Equal("File loaded with warnings", label.Text);
                Assert.True(button.Visible);

                controller.Messages = new[] { Message(ErrorSeverity.Warning), Message(ErrorSeverity.Error), Message(ErrorSeverity.Message) };
                Assert.Equal("File loaded with errors", label.Text);
                Assert.Equal(controller.ErrorColor, label.ForeColor);
            }
        }
    }
}
