/*
 * Runs a dialog in which a format-specific options panel sits above a read-only preview of the
 * export output. The constructor chooses a controller from the type of the model's options, and
 * Shown places that controller's control in the options group and draws the first preview. Each
 * options change or demo-row change runs UpdateExampleText, which validates the options, enables
 * or disables OK, and writes the demo rows through the export writer into the memo.
 * ExportWriterFactory must be set before the form is shown, because the preview uses it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.Export;
using NorveRel.ExportEngine.IO;
using LandaNor.ExportEngine.UI.Controls;

namespace LandaNor.ExportEngine.UI.Forms
{
	[Description("Allows user to modify export options and preview the eventual output.")]
	public partial class ExportFileOptionsForm : DevExpress.XtraEditors.XtraForm
	{
		[Description("The factory to use to create export writers.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IExportWriterFactory ExportWriterFactory { get; set; }

		[Description("The model that contains export format and preview data.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public ExportFileOptionsModel Model
		{
			get
			{
				return exportFileOptionsController.ExportFileOptionsModel;
			}

			set
			{
				exportFileOptionsController.ExportFileOptionsModel = value;
			}
		}

		[Description("Whether or not to hide the options selection panel.")]
		[DefaultValue(false)]
		public bool HideOptionsSelectionPanel
		{
			get
			{
				// Panel1, the collapsible panel, holds the options group, so collapsing it leaves
				// only the preview.
				return splitContainerControl.Collapsed;
			}

			set
			{
				splitContainerControl.Collapsed = value;
			}
		}

		private readonly ExportFileOptionsController exportFileOptionsController;
		/// <summary>
		/// Matches a \n that has no \r before it, so "a\nb\r\nc" becomes "a\r\nb\r\nc" and line
		/// breaks that are already CRLF are not doubled.
		/// </summary>
		private readonly Regex NewlineWithoutReturnRegex = new Regex(@"(?<!\r)\n");

		public ExportFileOptionsForm(ExportFileOptionsModel exportFileOptionsModel)
		{
			if (exportFileOptionsModel == null)
				throw new ArgumentNullException("exportFileOptionsModel");

			InitializeComponent();

			exportFileOptionsModel.DemoRowsChanged += ExportFileOptionsModel_DemoRowsChanged;

			exportFileOptionsController = CreateExportFileOptionsController(exportFileOptionsModel);
			exportFileOptionsController.ExportFileOptionsChanged += ExportFileOptionsChanged;

			// A monospace font keeps separated columns lined up in the preview.
			memoEditExample.Font = new Font(FontFamily.GenericMonospace, memoEditExample.Font.Size);
		}

		private void ExportFileOptionsModel_DemoRowsChanged(object sender, EventArgs e)
		{
			// Passes the refresh to the UIThread helper instead of calling UpdateExampleText
			// directly.
			this.UIThread(UpdateExampleText);
		}

		private void ExportFileOptionsChanged(object sender, EventArgs eventArgs)
		{
			if (Model == null)
				return;

			UpdateExampleText();
		}

		private void UpdateExampleText()
		{
			if (Model == null)
				return;

			var exportFileOptions = exportFileOptionsController.ExportFileOptionsModel.ExportFileOptions;

			// Invalid options give an empty preview and a disabled OK, so the dialog cannot be
			// accepted with them.
			var errors = exportFileOptions.Validate();
			if (errors != null && errors.Count > 0)
			{
				buttonOk.Enabled = false;
				memoEditExample.Text = string.Empty;
				return;
			}
			
			buttonOk.Enabled = true;
			var rowsToExport = Model.DemoRows;

			if (exportFileOptions is GenbankExportFileOptions)
			{
				// MapRegion is changed on the Clone result, and that result is used only for this
				// preview, so the model keeps its own options object.
				var clonedOptions = (GenbankExportFileOptions)exportFileOptions.Clone();

				var start = clonedOptions.MapRegion.Left;
				// By default the preview spans at most 6000 positions from the region's left edge;
				// Left 0 with Length 10000 gives the region 0 to 5999.
				var end = Math.Min(clonedOptions.MapRegion.Length, 6000);

				if (rowsToExport != null && rowsToExport.Count > 0)
				{
					var startFieldIndex = Model.AvailableColumns.IndexOf(RowExporter.START_FIELD_INT);
					var endFieldIndex = Model.AvailableColumns.IndexOf(RowExporter.END_FIELD_INT);

					if (startFieldIndex >= 0 && endFieldIndex >= 0)
					{
						// The rows are sorted by start, so the first row gives the lowest start
						// and the last row is the one with the greatest start. First start 101 and
						// last end 400 give start 100, a span of 300 and the region 100 to 399.
						rowsToExport.Sort((a, b) => (int)a.ColumnValues[startFieldIndex] - (int)b.ColumnValues[startFieldIndex]);

						start = (int)rowsToExport[0].ColumnValues[startFieldIndex] - 1;
						end = Math.Min((int)rowsToExport[rowsToExport.Count - 1].ColumnValues[endFieldIndex] - start, 6000);
					}
				}

				clonedOptions.MapRegion = new IntervalD(start, start + end - 1);

				exportFileOptions = clonedOptions;
			}

			// The null second argument is passed to the factory as it stands.
			var exportWriter = ExportWriterFactory.GetExportWriter(exportFileOptions, null);

			using (var memoryStream = new StringStream())
			{
				// Null demo rows are written as an empty array with a count of 0.
				exportWriter.WriteRows(memoryStream, exportFileOptions, Model.AvailableColumns, rowsToExport ?? Array.Empty<ExportRow>(), rowsToExport?.Count ?? 0, false, null);
				memoEditExample.Text = NewlineWithoutReturnRegex.Replace(memoryStream.ToString(), "\r\n");
			}
		}

		private ExportFileOptionsController CreateExportFileOptionsController(ExportFileOptionsModel model)
		{
			ExportFileOptionsController exportFileOptionsController = null;

			// The checks are not chained with else, so a later matching type replaces an earlier
			// one; an options type that matches none of them throws ExportException.
			if (model.ExportFileOptions is NorveRel.Export.CsvExportFileOptions)
				exportFileOptionsController = new CsvExportFileOptionsController();

			if (model.ExportFileOptions is NorveRel.Export.FastaExportFileOptions)
				exportFileOptionsController = new FastaExportFileOptionsController();

			if (model.ExportFileOptions is NorveRel.Export.GenbankExportFileOptions)
				exportFileOptionsController = new GenbankExportFileOptionsController();

			if (exportFileOptionsController == null)
				throw new NorveRel.Export.ExportException("Invalid options provided. Expected either 'CsvExportFileOptions' or 'FastaExportFileOptions.'");

			exportFileOptionsController.ExportFileOptionsModel = model;

			return exportFileOptionsController;
		}

		private void ExportFileOptionsForm_Shown(object sender, EventArgs e)
		{
			// The control is added only when the form is shown, so the preview is first drawn here
			// as well.
			var controller = exportFileOptionsController.ShowUserInterface();
			controller.Dock = DockStyle.Fill;

			groupControlOptions.Controls.Add(controller);
			UpdateExampleText();
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void ExportFileOptionsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Removes the handler added in the constructor, so the model stops calling into the
			// closed form.
			Model.DemoRowsChanged -= ExportFileOptionsModel_DemoRowsChanged;
		}
	}
}
