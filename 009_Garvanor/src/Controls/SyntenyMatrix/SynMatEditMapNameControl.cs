using System.Collections.Generic;
using System.Windows.Forms;

namespace Garvanor.Controls.SyntenyMatrix
{
	/// <summary>
	/// Edits one axis of a synteny matrix: its title, and the label shown for each map (the map's
	/// own name until the user types another; an emptied label falls back to the name).
	/// </summary>
	public class SynMatEditMapNameControl : UserControl
	{
		private readonly DataGridView gridLabels;
		private readonly DataGridViewTextBoxColumn columnName;
		private readonly DataGridViewTextBoxColumn columnLabel;
		private readonly Label labelTitle;
		private List<string> originalNames = new List<string>();

		public TextBox TextBoxTitle { get; }

		public SynMatEditMapNameControl()
		{
			labelTitle = new Label { Text = "Title:", Dock = DockStyle.Top, AutoSize = true };
			TextBoxTitle = new TextBox { Dock = DockStyle.Top, Name = "textBoxTitle" };
			columnName = new DataGridViewTextBoxColumn { HeaderText = "Map", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
			columnLabel = new DataGridViewTextBoxColumn { HeaderText = "Label", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
			gridLabels = new DataGridView
			{
				Dock = DockStyle.Fill,
				Name = "gridLabels",
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				AllowUserToResizeRows = false,
				RowHeadersVisible = false
			};
			gridLabels.Columns.AddRange(columnName, columnLabel);
			Controls.Add(gridLabels);
			Controls.Add(TextBoxTitle);
			Controls.Add(labelTitle);
			Name = "SynMatEditMapNameControl";
		}

		/// <summary>Shows the axis title and one row per map: its name and its current label.</summary>
		public void Init(List<string> mapNames, List<string> labels, string title)
		{
			originalNames = mapNames != null ? new List<string>(mapNames) : new List<string>();
			TextBoxTitle.Text = title ?? string.Empty;
			gridLabels.Rows.Clear();
			for (int i = 0; i < originalNames.Count; i++)
			{
				gridLabels.Rows.Add(originalNames[i], labels[i]);
			}
		}

		/// <summary>The labels in map order.</summary>
		public List<string> ShownLabels
		{
			get
			{
				gridLabels.EndEdit();
				var labels = new List<string>(originalNames.Count);
				for (int i = 0; i < originalNames.Count; i++)
				{
					var label = gridLabels.Rows[i].Cells[columnLabel.Index].Value as string;
					labels.Add(string.IsNullOrWhiteSpace(label) ? originalNames[i] : label);
				}
				return labels;
			}
		}
	}
}
