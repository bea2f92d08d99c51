/*
 * Connects the FASTA export options control with the export-options model held by the base
 * controller. When the model changes, the model's available columns are split into sequence and
 * header lists and handed to the control, along with the UI factory and current options. When the
 * control reports an edit, its options are copied back into the model and the base change event is
 * fired. One control instance is created in the constructor and returned each time the UI is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI.Controls
{
    public class FastaExportFileOptionsController : ExportFileOptionsController
    {
        private readonly FastaExportFileOptionsControl userInterface;

        public FastaExportFileOptionsController()
        {
            userInterface = new FastaExportFileOptionsControl();
            userInterface.ExportOptionsChanged += userInterface_ExportOptionsChanged;
        }

        protected override void OnExportFileOptionsChangedImpl()
        {
            var availableSequenceColumns = new List<IExportDataColumn>();
            var availableHeaderColumns = new List<IExportDataColumn>();

            // The loop starts at index 1, so the first available column goes into neither list.
            // Each other column goes to the sequence list only when its category is SEQUENCE, and
            // to the header list otherwise.
            for (int i = 1; i < exportFileOptionsModel.AvailableColumns.Count; i++)
            {
                if (exportFileOptionsModel.AvailableColumns[i].Category != ExportDataColumnCategory.SEQUENCE)
                    availableHeaderColumns.Add(exportFileOptionsModel.AvailableColumns[i]);
                else
                    availableSequenceColumns.Add(exportFileOptionsModel.AvailableColumns[i]);
            }

            userInterface.ExportUiFactory = exportFileOptionsModel.ExportUiFactory;

            userInterface.AvailableHeaderColumns = availableHeaderColumns;
            userInterface.AvailableSequenceColumns = availableSequenceColumns;
            userInterface.ExportFileOptions = exportFileOptionsModel.ExportFileOptions;
        }

        private void userInterface_ExportOptionsChanged(object sender, EventArgs eventArgs)
        {
            exportFileOptionsModel.ExportFileOptions = userInterface.ExportFileOptions;
            FireExportFileOptionsChangedEvent();
        }

        public override Control ShowUserInterface()
        {
            userInterface.Visible = true;
            return userInterface;
        }
    }
}
