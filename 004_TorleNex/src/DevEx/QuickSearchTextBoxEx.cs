using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
	/// <summary>
	/// Read-only text with a search box above it. Searching selects the first occurrence of the
	/// search text and scrolls to it; an empty search clears the selection. The search box shows
	/// only while SearchEnabled is on.
	/// </summary>
	[Description("Read-only text with a search box")]
	public class QuickSearchTextBoxEx : XtraUserControl
	{
		private readonly TextEdit textSearch;
		private readonly TextBox textEdit;
		private bool settingSearchText;

		public QuickSearchTextBoxEx()
		{
			textEdit = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, HideSelection = false, BackColor = SystemColors.Window };
			textSearch = new TextEdit { Dock = DockStyle.Top };
			textSearch.TextChanged += (s, e) =>
			{
				if (!settingSearchText)
					Search(textSearch.Text, false);
			};
			Controls.Add(textEdit);
			Controls.Add(textSearch);
		}

		[Description("The text shown and searched.")]
		public string EditText
		{
			get => textEdit.Text;
			set => textEdit.Text = value ?? "";
		}

		public override string Text
		{
			get => EditText;
			set => EditText = value;
		}

		[Description("The font of the text shown.")]
		public Font EditFont
		{
			get => textEdit.Font;
			set => textEdit.Font = value;
		}

		[DefaultValue(true)]
		[Description("Whether the text wraps at the box's edge.")]
		public bool WordWrap
		{
			get => textEdit.WordWrap;
			set => textEdit.WordWrap = value;
		}

		[DefaultValue(true)]
		[Description("Whether the search box shows.")]
		public bool SearchEnabled
		{
			get => textSearch.Visible;
			set => textSearch.Visible = value;
		}

		/// <summary>
		/// The text searched for; setting it selects its first occurrence, ignoring case.
		/// </summary>
		[Description("The text searched for.")]
		public string SearchText
		{
			get => textSearch.Text;
			set => Search(value, false);
		}

		/// <summary>
		/// Selects the first occurrence of the keyword and returns its index, or -1 when the text
		/// doesn't hold it (or the keyword is empty, which clears the selection).
		/// </summary>
		public int Search(string keyword, bool matchCase)
		{
			settingSearchText = true;
			textSearch.Text = keyword ?? "";
			settingSearchText = false;
			var index = string.IsNullOrEmpty(keyword) ? -1 :
				EditText.IndexOf(keyword, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
			if (index < 0)
			{
				textEdit.Select(0, 0);
				return -1;
			}
			textEdit.Select(index, keyword.Length);
			textEdit.ScrollToCaret();
			return index;
		}
	}
}
