/*
 * Ties one CsvExportFileOptionsControl to the shared options model. User edits copy the control's
 * options into the model and fire the change event, model changes are pushed back into the
 * control, and ShowUserInterface hands out the same control instance on every call.
 */
using System;
using System.Windows.Forms;

namespace LandaNor.ExportEngine.UI.Controls
{
	public class CsvExportFileOptionsController : ExportFileOptionsController
	{
		private readonly CsvExportFileOptionsControl userInterface;

		public CsvExportFileOptionsController()
		{
			userInterface = new CsvExportFileOptionsControl();
			userInterface.ExportOptionsChanged += userInterface_ExportOptionsChanged;
		}

		private void userInterface_ExportOptionsChanged(object sender, EventArgs e)
		{
			// The getter builds a new CsvExportFileOptions, so the model receives its own object.
			exportFileOptionsModel.ExportFileOptions = userInterface.ExportFileOptions;
			FireExportFileOptionsChangedEvent();
		}

		/// <summary>
		/// Writing through the control's setter does not raise ExportOptionsChanged back into this
		/// controller.
		/// </summary>
		protected override void OnExportFileOptionsChangedImpl()
		{
			userInterface.ExportFileOptions = exportFileOptionsModel.ExportFileOptions;
		}
		
		public override Control ShowUserInterface()
		{
			userInterface.Visible = true;
			return userInterface;
		}
	}
}
