/*
 * Takes a list of keywords, typed on one line or edited one per line in a popup. Typed text is
 * parsed each time Keywords is read. A list set from code is kept in a field and either written
 * out or, when too long, shown as a count. The summarized flag decides which source Keywords and
 * SearchText read, and eventsEnabled keeps the box quiet while Display rewrites it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{
    /// <summary>
    /// A one-line box for keywords, separated by commas. Longer lists go through the "..." button,
    /// which opens a box of one keyword a line; a list longer than MaxKeywordsInBox is shown as
    /// its count ("120 markers") in a disabled box, and kept whole. Enter raises EnterKeyPressed.
    /// </summary>
    public class KeywordEntryBox : XtraUserControl
    {
        private readonly TextBox textBox;
        private readonly Button buttonPopup;
        /// <summary>
        /// Keywords and SearchText read this only while summarized; otherwise the box's text is the
        /// source.
        /// </summary>
        private List<string> keywords = new List<string>();
        private bool summarized;
        /// <summary>
        /// Cleared during Display so its write to the box doesn't raise SearchTextChanged a second
        /// time.
        /// </summary>
        private bool eventsEnabled = true;

        [Description("Fires when the keywords change, typed or pasted into the popup form.")]
        public event EventHandler SearchTextChanged;

        [Description("Fires when Enter is pressed in the box.")]
        public event EventHandler EnterKeyPressed;

        public KeywordEntryBox()
        {
            textBox = new TextBox { Dock = DockStyle.Fill, Name = "textBox" };
            // The box is added before the button, so the button takes the right edge and the box
            // fills the rest.
            buttonPopup = new Button { Dock = DockStyle.Right, Width = 24, Text = "...", Name = "buttonPopup" };
            textBox.TextChanged += textBox_TextChanged;
            textBox.KeyDown += textBox_KeyDown;
            buttonPopup.Click += (s, e) => ShowPopupForm();
            Controls.Add(textBox);
            Controls.Add(buttonPopup);
            // Sized to one line of the box.
            Height = textBox.PreferredHeight;
        }

        [Description("The most keywords written out in the box; more are shown as their count.")]
        [DefaultValue(100)]
        public int MaxKeywordsInBox { get; set; } = 100;

        [DefaultValue("Keywords")]
        public string PopupFormTitle { get; set; } = "Keywords";

        [DefaultValue("Enter keywords, one per line or separated by comma:")]
        public string PopupFormPrompt { get; set; } = "Enter keywords, one per line or separated by comma:";

        /// <summary>
        /// What the count of a long list is followed by, as in "120 markers"; setting it also
        /// words the popup's title and prompt after it.
        /// </summary>
        [DefaultValue("items")]
        public string PopupShortItemName
        {
            get => shortItemName;
            set
            {
                // Null or empty resets the name to "items" but leaves the title and prompt
                // unchanged. For "markers", the title becomes "Markers" and the prompt "Enter
                // markers, one per line or separated by comma:".
                shortItemName = string.IsNullOrEmpty(value) ? "items" : value;
                if (!string.IsNullOrEmpty(value))
                {
                    PopupFormTitle = char.ToUpperInvariant(value[0]) + value.Substring(1);
                    PopupFormPrompt = "Enter " + value + ", one per line or separated by comma:";
                }
            }
        }

        private string shortItemName = "items";

        /// <summary>The keywords, in order; setting them replaces what the box shows.</summary>
        [Description("The list of keywords displayed in this control.")]
        public IList<string> Keywords
        {
            // Both branches return a new list, so changing it doesn't touch the control.
            get => summarized ? keywords.ToList() : KeywordUtils.ParseKeywords(textBox.Text).ToList();
            set
            {
                // Copied, so the caller's later changes don't reach the control; null throws from
                // ToList.
                keywords = value.ToList();
                Display();
                OnSearchTextChanged();
            }
        }

        /// <summary>The keywords as one string: what was typed, or the long list joined.</summary>
        [Browsable(false)]
        public string SearchText => summarized ? string.Join(", ", keywords) : textBox.Text;

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get => SearchText;
            set
            {
                // Setting text leaves summary mode, and the box's TextChanged then raises
                // SearchTextChanged; the keywords field goes unread until Keywords is set again.
                summarized = false;
                textBox.Enabled = true;
                textBox.Text = value ?? string.Empty;
            }
        }

        private void Display()
        {
            eventsEnabled = false;
            try
            {
                // A MaxKeywordsInBox of 0 or less never summarizes. With 100 and the item name
                // "markers", 120 keywords show as "120 markers" in a disabled box, while exactly
                // 100 are joined with ", ".
                summarized = MaxKeywordsInBox > 0 && keywords.Count > MaxKeywordsInBox;
                textBox.Enabled = !summarized;
                textBox.Text = summarized ? $"{keywords.Count} {PopupShortItemName}" : string.Join(", ", keywords);
            }
            finally
            {
                eventsEnabled = true;
            }
        }

        private void ShowPopupForm()
        {
            using (var form = new Form
            {
                Text = PopupFormTitle,
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(360, 420),
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false
            })
            {
                var prompt = new Label { Text = PopupFormPrompt, Dock = DockStyle.Top, AutoSize = false, Height = 32 };
                // Filled from Keywords, so a summarized list appears here in full.
                var lines = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = string.Join(Environment.NewLine, Keywords) };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                // The fill box is added before the prompt and buttons, so those claim the top and
                // bottom edges first.
                form.Controls.Add(lines);
                form.Controls.Add(prompt);
                form.Controls.Add(buttons);
                form.CancelButton = cancel;

                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // Only OK applies the edit; the Keywords setter redisplays and raises
                    // SearchTextChanged once.
                    Keywords = KeywordUtils.ParseKeywords(lines.Text).ToList();
                }
            }
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (eventsEnabled)
            {
                OnSearchTextChanged();
            }
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marks Enter as handled and suppresses its key press, so the box gets no
                // character from it.
                e.Handled = e.SuppressKeyPress = true;
                EnterKeyPressed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSearchTextChanged()
        {
            SearchTextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
