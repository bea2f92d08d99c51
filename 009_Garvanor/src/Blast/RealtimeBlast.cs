/*
 * Drives an interactive BLAST session from a Windows Forms parent. Run loops: it shows the query
 * form, turns the chosen options into the Program, Queries, DataFile and BlastParam properties
 * that the worker reads, picks the NCBI or WU helper by the configured flavor, starts it
 * asynchronously and blocks on a modal progress form. The completion handler closes that form and
 * stores the reply text in BlastResult. Run then checks it for emptiness and a leading error line
 * before either parsing it for the new results viewer or writing a report file for the older
 * results form.
 */
namespace Garvanor.Blast
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows.Forms;

    using Controls.Blast;

    using Qualara.Common;
    using Qualara.Exceptions;
    using Qualara.IO;

    using NorveRel.Blast;
    using NorveRel.Config;
    using NorveRel.Session;

    using TorleNex.DevEx;
    using TorleNex.ErrorMessageController;

    using DevExpress.XtraEditors;

    using Forms;
    using Forms.BlastRun;

    public partial class RealtimeBlast
    {
        public const string BLASTP = "blastp";
        public const string BLASTX = "blastx";
        public const string BLASTN = "blastn";
        public const string TBLASTN = "tblastn";

        /// <summary>
        /// Shared by all instances and incremented for every reply that passes the empty check,
        /// before error checking or parsing.
        /// </summary>
        public static int SavedBlastId;

        public ISessionLogger Logger { get; set; }

        public BlastResultsController BlastResultsController { get; set; }

        public BlastResultsFormExLauncher BlastResultsFormExLauncher { get; set; }

        public BlastConfigLoader BlastConfigLoader { get; set; }

        /// <summary>
        /// Null when no loader is set or the loader has no config; Run and the factory stop with a
        /// warning dialog in that case.
        /// </summary>
        public BlastResourceConfig Config => this.BlastConfigLoader?.Config;

        /// <summary>Whether the configured BLAST server is an NCBI one rather than a WU one.</summary>
        private bool UseNcbiBlast => this.Config.Flavor == BlastFlavor.NcbiBlast;

        /// <summary>
        /// Filled by Run from the query form; the helpers post one request per entry, sending the
        /// value as the sequence and using the key as the query's display name in the result.
        /// </summary>
        public IDictionary<string, string> Queries { get; private set; }

        public string DataFile { get; private set; }

        public string BlastParam { get; private set; }

        /// <summary>
        /// Keeps its previous value (null on first use) if the form returns a program the switch in
        /// Run does not map.
        /// </summary>
        public string Program
        {
            get;
            private set;
        }

        private BasicProgressFormEx ProgressForm { get; set; }

        /// <summary>
        /// Cleared before each run and set only by the completion handler on success; empty means
        /// failure, cancellation or a blank reply.
        /// </summary>
        private string BlastResult { get; set; }

        /// <summary>
        /// Shows the config warning and returns an empty string when there is no loader or it has
        /// no parameters for this speed and program pair; otherwise returns the loader's string
        /// unchanged.
        /// </summary>
        public string GetBlastParameters(SpeedSensitivity speedSensitivity, BlastProgram blastProgram)
        {
            var param = this.BlastConfigLoader?.GetBlastParameters(speedSensitivity, blastProgram);

            if (param == null)
            {
                ShowConfigFileError();
                return "";
            }

            return param;
        }

        public static void ShowConfigFileError()
        {
            XtraMessageBox.Show(
                "Cannot read blast parameters from the config",
                "Configuration error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// RealtimeBlastFactory.ConfigureRealtimeBlast calls this only after confirming the loader
        /// has a config.
        /// </summary>
        internal RealtimeBlast(
            ISessionLogger logger,
            BlastResultsController blastResultsController,
            BlastResultsFormExLauncher blastResultsFormExLauncher,
            BlastConfigLoader blastConfigLoader)
        {
            this.Logger = logger;
            this.BlastResultsController = blastResultsController;
            this.BlastResultsFormExLauncher = blastResultsFormExLauncher;
            this.BlastConfigLoader = blastConfigLoader;
        }

        /// <summary>
        /// Each pass of the loop is one search; it ends when the user cancels a dialog, an error is
        /// shown or results are displayed, and only the older results form's RunNewBlast request
        /// starts another pass with the same initial sequence and program.
        /// </summary>
        public void Run(Control parent, string sequenceText = null, BlastProgram? blastProgram = null)
        {
            // Checked before the loop because UseNcbiBlast and the data file path dereference
            // Config.
            if (this.Config == null)
            {
                ShowConfigFileError();
                return;
            }

            // BlastForm
            for (;;)
            {
                using (BlastForm frm = new BlastForm(UseNcbiBlast, sequenceText, blastProgram))
                {
                    // If BlastForm is OK'ed close it and run blast program
                    if (frm.ShowDialog(parent) == DialogResult.Cancel)
                        break; // Get out of for loop

                    // Repaints the parent once the query dialog is gone, before the modal progress
                    // form opens.
                    parent.Refresh();

                    switch (frm.BlastProgram)
                    {
                        case BlastProgram.BlastP:
                            this.Program = BLASTP;
                            break;
                        case BlastProgram.BlastX:
                            this.Program = BLASTX;
                            break;
                        case BlastProgram.BlastN:
                            this.Program = BLASTN;
                            break;
                        case BlastProgram.TBlastN:
                            this.Program = TBLASTN;
                            break;
                    }

                    this.BlastParam = frm.BlastResultMeta.Parameters;
                    this.Queries = frm.BlastResultMeta.Queries;
                    // The folder and database name are joined with no separator, so a folder of
                    // db/ and a name of hg19 give db/hg19; the folder must end with its own
                    // separator.
                    this.DataFile = string.Format("{0}{1}", this.Config.BlastDbFolder, frm.GenomeDbName);

                    // Logged without waiting, with the program and database path, e.g. "blastn
                    // db/hg19".
                    SessionLogger.LogUserEventAsync(
                        this.Logger,
                        UserEventType.RUN_BLAST,
                        this.Program + " " + this.DataFile);

                    // Show BlastProgressForm
                    this.ProgressForm = new BasicProgressFormEx("BLAST in Progress...");

                    BlastHelper blastHelper;
                    if (UseNcbiBlast)
                    {
                        // NCBI runs report no progress, so only the marquee bar is shown and no
                        // ProgressChanged handler is attached.
                        blastHelper = new NcbiBlastHelper();
                        this.ProgressForm.MarqueeProgressBarControlNcbi.Visible = true;
                    }
                    else
                    {
                        blastHelper = new WuBlastHelper();
                        blastHelper.ProgressChanged += this.wuBlastHelper_ProgressChanged;
                        // WU runs advance one step per progress event; the bar's maximum is
                        // MaxProgress per query, so three queries give 3 × 67 = 201.
                        var maxProgress = WuBlastHelper.MaxProgress * this.Queries.Count;
                        this.ProgressForm.ProgressBarExWu.Visible = true;
                        this.ProgressForm.SetContinuousStyle(0, maxProgress, 1);
                    }

                    // Start blast thread
                    this.BlastResult = string.Empty;
                    // A fresh GUID per pass keeps BlastAsync's unique task ID check from failing
                    // when the loop repeats.
                    var taskId = Guid.NewGuid();
                    // Subscribed before BlastAsync, which captures the current synchronization
                    // context, so the handler is posted back to this UI thread while the progress
                    // dialog's modal loop is running.
                    blastHelper.BlastCompleted += this.blastHelper_BlastCompleted;
                    blastHelper.BlastAsync(this, taskId);

                    // Blocks until the completion handler closes the form; any result other than
                    // OK is treated as a user cancel, which removes the task so the worker stops
                    // at its next check.
                    if (this.ProgressForm.ShowDialog(parent) != DialogResult.OK)
                    {
                        blastHelper.CancelAsync(taskId);
                        break; // Get out of for loop
                    }

                    // Covers a blank reply and any run whose handler did not store a result.
                    if (string.IsNullOrEmpty(this.BlastResult))
                    {
                        MessageBox.Show(
                            parent,
                            "The server did not return a BLAST result.",
                            "Garvanor",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        break;
                    }

                    // The saved cursor is restored in the finally block on every break or continue
                    // below.
                    var cursor = parent.Cursor;
                    try
                    {
                        parent.Cursor = Cursors.WaitCursor;

                        SavedBlastId++;

                        if (this.Config.UseNewBlastForm)
                        {
                            // Closes the query form before the error check, so it is gone
                            // whichever way this branch ends.
                            frm.Close();
                            if (this.CheckForBlastError(this.BlastResult))
                                break;

                            IList<Qualara.Blast.Blast> crsBlasts = null;

                            try
                            {
                                // Parse failures of the library's BLAST exception type are shown
                                // and end the run; any other exception propagates out of Run.
                                crsBlasts = BlastUtils.ParseBlastResponseString(this.BlastResult);
                            }
                            catch (QualaraBlastException bex)
                            {
                                MessageBox.Show(
                                    bex.Message,
                                    "Blast Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                                break;
                            }
                            // An empty parse ends the run silently, with nothing saved or shown.
                            if (crsBlasts == null || crsBlasts.Count == 0)
                                break;
                            // Counts every HSP across all results: two results whose HSP sets hold
                            // 2 + 3 and 1 HSPs give 6.
                            frm.BlastResultMeta.TotalHSPs = crsBlasts.Sum(blast => blast.HspSetList.Sum(hspSet => hspSet.HspList.Count));

                            // Saved with the raw text and metadata before the viewer opens; the
                            // call is not awaited here.
                            this.BlastResultsController.SaveBlastResultAsync(
                                frm.BlastResultMeta,
                                this.BlastResult,
                                true);

                            var core = new ShowBlastResultsFormExArgs(
                                new BlastResultData(crsBlasts),
                                frm.BlastResultMeta,
                                null, parentForm: MainForm.MainFormInstance);

                            this.BlastResultsFormExLauncher.ShowRealTimeBlast(core);
                            break;
                        }
                        else
                        {
                            // The older path writes the report to disk first, converting each \n
                            // to the platform newline, so the file exists even when the reply
                            // turns out to be an error.
                            var blastReportPath = GetBlastReportPath();
                            using (var file = new QualaraOutFile(blastReportPath, false))
                            {
                                file.Write(this.BlastResult.Replace("\n", Environment.NewLine));
                            }

                            if (this.CheckForBlastError(this.BlastResult))
                                break;

                            using (
                                var blastResultsForm = new BlastResultsForm(
                                    frm.BlastProgram,
                                    UseNcbiBlast,
                                    blastReportPath,
                                    MainForm.MapStage))
                            {
                                blastResultsForm.SetOrganism(frm.BlastResultMeta.SubjectOrganismId, frm.GenomeDnaRunId);
                                blastResultsForm.ShowDialog(parent);

                                // Rerun request from the results form: continue starts another
                                // pass with a new query form.
                                if (blastResultsForm.RunNewBlast)
                                    continue; // Stay in for loop

                                break;
                            }
                        } //not new blast form
                    }
                    finally
                    {
                        parent.Cursor = cursor;
                    }
                } // end BlastForm
            } // end for
        }

        /// <summary>
        /// Only the first line is inspected: a reply starting "Error: no database" shows "Blast
        /// Error: no database" and returns true; an empty reply returns false.
        /// </summary>
        private bool CheckForBlastError(string blastResponse)
        {
            using (var sr = new StringReader(blastResponse))
            {
                var line = sr.ReadLine();
                if ((line != null) && (line.StartsWith("Error:")))
                {
                    MessageBox.Show("Blast " + line);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs on the UI thread through the posted progress delegate; each WU progress event
        /// advances the bar by one step.
        /// </summary>
        private void wuBlastHelper_ProgressChanged(ProgressChangedEventArgs e)
        {
            this.ProgressForm.PerformStep();
        }

        /// <summary>
        /// Runs on the thread that started the run, for success, error and cancel alike; it closes
        /// the progress form first so Run's ShowDialog can return.
        /// </summary>
        private void blastHelper_BlastCompleted(object sender, BlastCompletedEventArgs e)
        {
            this.ProgressForm.CloseForm();

            const string defaultProduct = "Garvanor";

            if (e.Error != null)
            {
                SessionLogger.LogExceptionAsync(this.Logger, e.Error);

                string formTitle = null;
                var errorMessages = new List<IErrorMessage>();
                var showBasicCheckbox = true;

                // Out-of-memory gets a plain message with the product title and no advanced
                // toggle; network errors get the product title and the full exception; other
                // errors keep the form's default title.
                if (e.Error is OutOfMemoryException)
                {
                    formTitle = defaultProduct;
                    showBasicCheckbox = false;
                    errorMessages.Add(new SimpleErrorMessage("The system is out of memory."));
                }
                else if (e.Error is WebException)
                {
                    formTitle = defaultProduct;
                    errorMessages.Add(new ExceptionErrorMessage(e.Error));
                }
                else
                {
                    errorMessages.Add(new ExceptionErrorMessage(e.Error));
                }

                using (
                    var f = new ErrorMessageForm
                                {
                                    FormTitle = formTitle,
                                    ShowAdvancedCheckbox = showBasicCheckbox,
                                    AdvancedMode = false,
                                    ErrorMessages = errorMessages,
                                    ShowHideAndCloseButton = false
                                })
                {
                    f.ShowDialog();
                }
            }
            else
            {
                // BlastResult is empty string if operation is cancelled
                this.BlastResult = e.Cancelled ? string.Empty : e.BlastResult;
            }
        }

        /// <summary>
        /// Both static helpers pass straight through to BlastUtils.
        /// </summary>
        public static string GetBlastReportPath()
        {
            return BlastUtils.GetBlastReportPath();
        }

        public static string MakeBlastFriendlyReportPath(string path)
        {
            return BlastUtils.MakeBlastFriendlyReportPath(path);
        }
    }
}
