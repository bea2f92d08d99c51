/*
 * Imports a BLAST response file as an external file record in three steps on one instance.
 * DisplayUserInterface opens a processing form with its spinner on. Parse reads and parses the
 * whole file. UpdateProgress then hands the parsed data to that form, or shows the parse messages
 * in its place. Parse and UpdateProgress share state through the blastRawData and blastData
 * fields, so the form receives whatever the latest Parse call stored. Parse turns failures into
 * FileParseMessage entries rather than throwing.
 */
using Garvanor.Files;
using NorveRel.Files;
using System.Windows.Forms;
using Qualara.Threading;
using Qualara.Common;
using NorveRel.CommonModels;
using Qualara.Blast;
using NorveRel.Blast;
using Qualara.IO;
using Qualara.Exceptions;
using System.IO;
using NorveRel.Match;
using Garvanor.Forms.BlastRun;
using TorleNex.ErrorMessageController;
using System.Collections.Generic;
using Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Blast
{
    public class ExternalBlastFileImporter : SimpleFileImporter
    {
        protected readonly ExternalFileManager externalFileManager;
        /// <summary>
        /// These hold the raw text and parsed result of the latest Parse call, and UpdateProgress
        /// passes both to the form; a later Parse on this instance overwrites them.
        /// </summary>
        protected string blastRawData;
        protected BlastResultData blastData;

        public ExternalBlastFileImporter(ExternalFileManager externalFileManager)
            : base("Blast", ".blast")
        {
            this.externalFileManager = externalFileManager;
        }

        public override void UpdateProgress(Control control, IExternalFileRecord record,
            ProgressInfo progress, ParsedMapFileResult parseResult, FileRecordEventArgs.EventType flags)
        {
            // Only a finished parse is handled, so intermediate progress updates are ignored.
            if (parseResult == null || !parseResult.IsComplete)
                return;
            // This is a bitwise flag test: any update that includes record removal is skipped,
            // even when other flags are also set.
            if ((flags & FileRecordEventArgs.EventType.RecordRemoved) > 0)
                return;

            // The control must be the processing form created by DisplayUserInterface; any other
            // control gets a generic error dialog and nothing else happens.
            var externalBlastProcessingForm = control as ExternalBlastProcessingForm;
            if (externalBlastProcessingForm == null)
            {
                using (var errorMessageForm = new ErrorMessageForm {
                    FormTitle = "Unexpected Error",
                    ErrorMessages = new List<IErrorMessage> { new SimpleErrorMessage(
                        "Unexpected user interface for blast parsing. Please contact the Garvanor team.", null, ErrorSeverity.Error) },
                    ShowHideAndCloseButton = false,
                    ShowAdvancedCheckbox = false,
                    AdvancedMode = false})
                {
                    errorMessageForm.ShowDialog(MainForm.MainFormInstance);
                }
                return;
            }

            // Any message at all counts as failure: the processing form is closed and the messages
            // are listed in place of the result.
            if (parseResult.Messages.Count > 0)
            {
                externalBlastProcessingForm.Close();
                using (var errorMessageForm = new ErrorMessageForm {
                    ErrorMessages = new List<IErrorMessage>(parseResult.Messages),
                    FormTitle = "Blast File Parse Error",
                    Fields = new List<FieldInfo> {  // need these added because we want a module-specific field order
                        new FieldInfo("Severity", "Severity", typeof(ErrorSeverity), true),
                        new FieldInfo("Message", "Message", typeof(string), true), // combines File parsers & BlastResult constructor coding
                        new FieldInfo("LineNo", "Line", true)},
                    ShowHideAndCloseButton = false })
                {
                    errorMessageForm.ShowDialog(MainForm.MainFormInstance);
                }
                return;
            }

            // On success the form gets the parsed data and the raw text, and the spinner turned on
            // in DisplayUserInterface is hidden.
            externalBlastProcessingForm.SetBlastResult(blastData, blastRawData);
            externalBlastProcessingForm.SpinnerVisible = false;
        }

        public override ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status)
        {
            var fileParseMessages = new List<FileParseMessage>();
            try
            {
                // The whole file is read into memory, and the raw text is kept so the form can
                // have it alongside the parsed result.
                blastRawData = QualaraUtil.ReadWholeFile(new FileInfo(record.FilePath));
                var blastResults = BlastUtils.ParseBlastResponseString(blastRawData);
                // Exactly one parsed response is accepted; null, zero or several responses are
                // rejected as an unrecognized format and turned into a parse message by the
                // catches below.
                if (blastResults == null || blastResults.Count != 1)
                {
                    throw new QualaraException("BLAST file was not in a recognized format.");    // the contents are read as a BLAST response, not TSV or whatevs
                }
                blastData = new BlastResultData(blastResults);
            }
            catch (QualaraBlastException blastEx)
            {
                // BLAST parser errors keep their source line number, which fills the Line column
                // of the error dialog.
                fileParseMessages.Add(new FileParseMessage(blastEx.LineNo, ErrorSeverity.Error, blastEx.Message));
            }
            catch (System.Exception ex)
            {
                // Any other exception is reported with line number 0, so Parse never throws to its
                // caller.
                fileParseMessages.Add(new FileParseMessage(0, ErrorSeverity.Error, ex.Message));
            }

            // No map infos are returned, because the BLAST data travels through the fields; the
            // message list alone decides success or failure in UpdateProgress.
            return new ParsedMapFileResult(new ExternalMapInfo[0], fileParseMessages, record.FilePath, true, null, null);
        }

        public override Control DisplayUserInterface(IExternalFileRecord record, ParsedMapFileResult parseResult = null)
        {
            // The form is shown modelessly with its spinner on, and UpdateProgress later either
            // hides the spinner or closes the form.
            var externalBlastProcessingForm = new ExternalBlastProcessingForm(record.FilePath, externalFileManager);
            externalBlastProcessingForm.Show(MainForm.MainFormInstance);
            externalBlastProcessingForm.SpinnerVisible = true;

            return externalBlastProcessingForm;
        }
    }
}
