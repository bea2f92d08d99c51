/*
 * Manages a single log window and appends text to it from any thread. The title and prompt are
 * kept here and copied onto the form in InitForm. AppendText can replace them first, then shows
 * the form on the UI thread and appends the text.
 */
using System.Windows.Forms;
using Qualara;
using Qualara.GUI;
using Qualara.Threading;
using SharpDX.Win32;

namespace TorleNex.Common
{
    public class ScrollingLogFormController
        : SingletonFormController<ScrollingLogForm>
    {
        private string title, prompt;

        public ScrollingLogFormController(string title, string prompt, Control parent = null)
            :base(CreateForm, parent)
        {
            this.title = title;
            this.prompt = prompt;
        }

        private static ScrollingLogForm CreateForm()
        {
            return new ScrollingLogForm();
        }

        /// <summary>
        /// Applies the stored title and prompt whether or not the form is new.
        /// </summary>
        protected override void InitForm(ScrollingLogForm form, bool isNew)
        {
            form.Text = this.title;
            form.PromptText = this.prompt;
        }

        public void AppendText(string text, string newTitle = null, string newPrompt = null)
        {
            // A null argument keeps the previous title or prompt.
            this.title = newTitle ?? this.title;
            this.prompt = newPrompt ?? this.prompt;
            // Runs on the UI thread so that callers on other threads can log; the form is shown
            // first and then receives the text.
            this.parent.OnUiThread(() => this.Show().AppendText(text));
        }
    }
}
