/*
 * Shows the messages of a FileParseStatus in a grid, filtered by a minimum severity that the user
 * picks from a dropdown. Setting FileParseStatus and changing the dropdown selection both rebuild
 * the grid through DisplayStatus. DisplayStatus reads the current severity from the combo box,
 * keeps the messages at or above it, and sorts them by line number. The constructor fills the
 * dropdown, defines the grid columns and only then hooks the change event; the cell style handler
 * colors warnings and errors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using Qualara.Common;
using Qualara.IO;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{
	[Description("Displays the status of parsing a file, as described by the FileParseStatus property")]
	public partial class FileParseStatusControl : XtraUserControl
	{
		private const string LINE_NO = "LineNo";

		public class DropdownFilterItem
		{
			public ErrorSeverity Severity { get; set; }
			public string Label { get; set; }

			public DropdownFilterItem()
			{
			}

			public DropdownFilterItem(ErrorSeverity severity, string label)
			{
				Severity = severity;
				Label = label;
			}

			public override string ToString()
			{
				return Label;
			}
		}

		/// <summary>
		/// Each key equals its item's Severity, so the SeverityLevel setter looks items up by
		/// value; setting a severity that has no entry here throws KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<ErrorSeverity, DropdownFilterItem> DROP_DOWN_FILTER_ITEM_DICTIONARY = new Dictionary<ErrorSeverity, DropdownFilterItem>
		{
			{ErrorSeverity.Message, new DropdownFilterItem(ErrorSeverity.Message, "All messages") },
			{ErrorSeverity.Warning, new DropdownFilterItem(ErrorSeverity.Warning, "Warnings and errors") },
			{ErrorSeverity.Error, new DropdownFilterItem(ErrorSeverity.Error, "Errors only")},
		};

		private FileParseStatus _status;
		/// <summary>
		/// Gets or sets the FileParseStatus object to management and display
		/// </summary>
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public FileParseStatus FileParseStatus
		{
			get => _status;
			set
			{
				_status = value;
				DisplayStatus();
			}
		}

		[Description("Gets and sets the severity level to use as a filter.")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public ErrorSeverity SeverityLevel
		{
			// Falls back to Message when the combo's edit value is not a DropdownFilterItem.
			get => (comboBoxFilter.EditValue as DropdownFilterItem)?.Severity ?? ErrorSeverity.Message;
			set => comboBoxFilter.SelectedItem = DROP_DOWN_FILTER_ITEM_DICTIONARY[value];
		}

		private void DisplayStatus()
		{
			// With no status or no message list, the grid is reset to an empty list so rows from
			// an earlier status do not stay on screen.
			if (_status == null || _status.Messages == null)
			{
				grid.Items = new List<Qualara.Common.FileParseMessage>();
				return;
			}
			// The item swap, column autofit and sort all happen inside one PerformUpdate scope,
			// which ends when the using block disposes it.
			using (grid.PerformUpdate())
			{
				var level = SeverityLevel;
				// Uses the enum's ordering: for example, with Warning chosen, only messages whose
				// severity is Warning or a higher value are kept.
				grid.Items = _status.Messages.Where(m => m.Severity >= level).ToList();
				grid.AutoFitColumns();
				grid.SortBy(LINE_NO, ListSortDirection.Ascending);
			}
		}

		private void SetupComboBoxFilter()
		{
			comboBoxFilter.Properties.Items.BeginUpdate();
			comboBoxFilter.Properties.Items.Clear();
			comboBoxFilter.Properties.Items.AddRange(DROP_DOWN_FILTER_ITEM_DICTIONARY.Values);
			comboBoxFilter.Properties.Items.EndUpdate();
			// Starts on "All messages", so SeverityLevel reads Message until the user picks something
			// else.
			comboBoxFilter.SelectedItem = DROP_DOWN_FILTER_ITEM_DICTIONARY[ErrorSeverity.Message];
		}

		public FileParseStatusControl()
		{
			InitializeComponent();
			SetupComboBoxFilter();
			grid.DataSource = new QuickSearchDataSourceEx
				{
					ItemType = typeof(Qualara.Common.FileParseMessage),
					Fields =
					{
						new Qualara.GUI.QuickSearchGrid.FieldInfo(LINE_NO, "Line", typeof(int), true) {ValueFormat = "N0"},
						new Qualara.GUI.QuickSearchGrid.FieldInfo("Severity", "Severity", typeof(ErrorSeverity), true),
						new Qualara.GUI.QuickSearchGrid.FieldInfo("Message", "Message", typeof(string), true)
					}
				};
			grid.CellStyleHandler = grid_CellStyle;
			// The handler is attached after SetupComboBoxFilter, so the initial selection made
			// there does not trigger a redisplay.
			comboBoxFilter.EditValueChanged += (sender, e) => DisplayStatus();
		}

		private void grid_CellStyle(ICellStyleEventArgs cellStyle)
		{
			var message = cellStyle.Item as FileParseMessage;
			if (message == null)
			{
				return;
			}
			// Messages with any other severity, including Message, keep the grid's default text
			// color.
			switch (message.Severity)
			{
				case ErrorSeverity.Warning:
					cellStyle.ForeColor = Color.DarkOrange;
					break;
				case ErrorSeverity.Error:
					cellStyle.ForeColor = Color.Red;
					break;
			}
		}
	}
}
