/*
 * Backs a small CSV options panel in which a header check box, a tab-or-comma radio group and an
 * always-quote check box make up one CsvExportFileOptions value. Reading ExportFileOptions builds
 * a fresh options object from the controls, and writing it pushes values back into them. While
 * values are pushed in, handleChangeEvents is false, so only edits made by the user raise
 * ExportOptionsChanged. The radio items get their char values in the constructor, after
 * InitializeComponent has created them.
 */
using System;
using System.ComponentModel;

namespace LandaNor.ExportEngine.UI.Controls
{
	[Description("Displays controls to set options for exporting in CSV format.")]
	public partial class CsvExportFileOptionsControl : DevExpress.XtraEditors.XtraUserControl
	{
		/// <summary>
		/// A public delegate field rather than an event; while it is null,
		/// OnExportFileOptionsChanged does nothing.
		/// </summary>
		public EventHandler<EventArgs> ExportOptionsChanged;

		[Description("The export file options to use.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public NorveRel.Export.ExportFileOptions ExportFileOptions
		{
			get
			{
				// Each read returns a new object, so callers can keep or change it without
				// affecting the controls.
				return new NorveRel.Export.CsvExportFileOptions
				{
					AlwaysQuoteValues = AlwaysQuoteValues,
					IncludeHeader = IncludeHeader,
					Separator = Separator
				};
			}
			set
			{
				handleChangeEvents = false;

				// Any null or non-CSV options reset the controls through ClearControls instead of
				// throwing.
				var csvExportFileOptions = value as NorveRel.Export.CsvExportFileOptions;
				if (csvExportFileOptions == null)
				{
					ClearControls();
					handleChangeEvents = true;
					return;
				}

				IncludeHeader = csvExportFileOptions.IncludeHeader;
				AlwaysQuoteValues = csvExportFileOptions.AlwaysQuoteValues;
				Separator = csvExportFileOptions.Separator;

				handleChangeEvents = true;
			}
		}

		[Description("Whether or not to include the header line.")]
		[DefaultValue(false)]
		public bool IncludeHeader
		{
			get
			{
				return checkEditIncludeHeader.Checked;
			}
			set
			{
				checkEditIncludeHeader.Checked = value;
			}
		}

		[Description("The column separator to use.")]
		[DefaultValue('\t')]
		public char Separator
		{
			get
			{
				// With no radio item selected, tab is reported, matching the DefaultValue.
				if (radioGroupSeparator.EditValue == null)
					return '\t';

				return (char)radioGroupSeparator.EditValue;
			}
			set
			{
				// A null selection counts as '\0' here, so assigning the value already selected is
				// a no-op.
				if ((radioGroupSeparator.EditValue == null ? '\0' : (char)radioGroupSeparator.EditValue) == value)
					return;

				// Only tab and comma have radio items; any other char is ignored and the current
				// selection stays.
				if (value == '\t' || value == ',')
					radioGroupSeparator.EditValue = value;
			}
		}

		[Description("Whether or not to always quote column values.")]
		[DefaultValue(false)]
		public bool AlwaysQuoteValues
		{
			get
			{
				return checkEditQuoteValues.Checked;
			}
			set
			{
				checkEditQuoteValues.Checked = value;
			}
		}

		/// <summary>
		/// False only while the ExportFileOptions setter writes to the controls, so the change
		/// handlers below stay silent during that write.
		/// </summary>
		private bool handleChangeEvents = true;

		private const string TAB_DESCRIPTION = "Tab";
		private const string COMMA_DESCRIPTION = "Comma";

		public CsvExportFileOptionsControl()
		{
			InitializeComponent();
			SetupRadioSeparatorItems();
		}

		private void ClearControls()
		{
			// Resets to header on, tab separator and no forced quoting.
			IncludeHeader = true;
			Separator = '\t';
			AlwaysQuoteValues = false;
		}

		/// <summary>
		/// The designer adds the radio items with null values, so each one is given its char by
		/// matching its Description, and an unmatched description gets '\0'. The current EditValue
		/// is saved first and then restored.
		/// </summary>
		private void SetupRadioSeparatorItems()
		{
			var value = radioGroupSeparator.EditValue;

			for (var i = 0; i < radioGroupSeparator.Properties.Items.Count; ++i)
			{
				var separator = '\0';

				switch (radioGroupSeparator.Properties.Items[i].Description)
				{
					case TAB_DESCRIPTION:
						separator = '\t';
						break;

					case COMMA_DESCRIPTION:
						separator = ',';
						break;
				}

				radioGroupSeparator.Properties.Items[i].Value = separator;
			}

			radioGroupSeparator.EditValue = value;
		}

		private void OnExportFileOptionsChanged()
		{
			ExportOptionsChanged?.Invoke(this, EventArgs.Empty);
		}

		private void checkEditIncludeHeader_CheckedChanged(object sender, EventArgs e)
		{
			if (!handleChangeEvents)
				return;

			OnExportFileOptionsChanged();
		}

		private void radioGroupSeparator_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!handleChangeEvents)
				return;

			OnExportFileOptionsChanged();
		}

		private void checkEditQuoteValues_CheckedChanged(object sender, EventArgs e)
		{
			if (!handleChangeEvents)
				return;

			OnExportFileOptionsChanged();
		}
	}
}
