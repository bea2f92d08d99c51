/*
 * Connects the GenBank export options control with the base controller's model, handing the
 * model's options to the control whenever the model changes.
 */
using System;
using System.Windows.Forms;
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI.Controls
{
    public class GenbankExportFileOptionsController : ExportFileOptionsController
    {
        private readonly GenbankExportFileOptionsControl userInterface;

        public GenbankExportFileOptionsController()
        {
            userInterface = new GenbankExportFileOptionsControl();
        }

        public override Control ShowUserInterface()
        {
            userInterface.Visible = true;
            return userInterface;
        }

        protected override void OnExportFileOptionsChangedImpl()
        {
            // Only GenbankExportFileOptions are passed on. Any other options type, or null, leaves
            // the control unchanged.
            if (!(exportFileOptionsModel.ExportFileOptions is GenbankExportFileOptions options))
                return;

            // The options object is given the model's available columns before it reaches the
            // control.
            options.AvailableColumns = exportFileOptionsModel.AvailableColumns;
            userInterface.ExportFileOptions = exportFileOptionsModel.ExportFileOptions;
        }

        /// <summary>
        /// Copies the control's options into the model, then notifies listeners through the base
        /// class.
        /// </summary>
        private void userInterface_ExportOptionsChanged(object sender, EventArgs e)
        {
            exportFileOptionsModel.ExportFileOptions = userInterface.ExportFileOptions;
            FireExportFileOptionsChangedEvent();
        }
    }
}
