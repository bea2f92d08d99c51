using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TorleNex.Common;

namespace TorleNex.DevEx
{
    /// <summary>
    /// A read-only text with a find box above it: typing in the box, or calling
    /// <see cref="Search"/>, selects the first place the text occurs and scrolls to it.
    /// </summary>
    public class QuickSearchTextBoxEx : XtraUserControl
    {
        private readonly FindPanelEx findPanel;
        private readonly TextBox textBox;

        public QuickSearchTextBoxEx()
        {
            textBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                HideSelection = false,
                BackColor = SystemColors.Window
            };
            findPanel = new FindPanelEx { Dock = DockStyle.Top };
            findPanel.SearchTextChanged += FindPanel_SearchTextChanged;
            Controls.Add(textBox);
            Controls.Add(findPanel);
        }

        /// <summary>
        /// The text shown; null shows as empty.
        /// </summary>
        [DefaultValue("")]
        public string EditText
        {
            get => textBox.Text;
            set => textBox.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Same as <see cref="EditText"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get => EditText;
            set => EditText = value;
        }

        public Font EditFont
        {
            get => textBox.Font;
            set => textBox.Font = value;
        }

        /// <summary>
        /// The text in the find box; setting it searches at once, and null or empty clears the
        /// selection.
        /// </summary>
        [DefaultValue("")]
        public string SearchText
        {
            get => findPanel.SearchText;
            set => findPanel.SearchText = value ?? string.Empty;
        }

        /// <summary>
        /// Whether the find box is shown.
        /// </summary>
        [DefaultValue(true)]
        public bool SearchEnabled
        {
            get => findPanel.Visible;
            set => findPanel.Visible = value;
        }

        /// <summary>
        /// Selects the first occurrence of <paramref name="text"/> and scrolls to it; gives its
        /// index, or -1 (and no selection) when the text does not occur or is empty.
        /// </summary>
        public int Search(string text, bool matchCase = false)
        {
            var index = string.IsNullOrEmpty(text)
                ? -1
                : EditText.IndexOf(text, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                textBox.Select(0, 0);
                return -1;
            }

            textBox.Select(index, text.Length);
            textBox.ScrollToCaret();
            return index;
        }

        private void FindPanel_SearchTextChanged(object sender, EventArgs e)
        {
            Search(findPanel.SearchText);
        }
    }
}
