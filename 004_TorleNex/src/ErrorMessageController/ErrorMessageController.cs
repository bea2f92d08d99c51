/*
 * Keeps a list of error messages behind one label: every change rewrites the label's text, color
 * and visibility, and a click opens an ErrorMessageForm over the same list. The form reference is
 * kept so a second click activates the open window instead of opening another, and the reference
 * is dropped when that window closes. Label and form work goes through OnUiThread, which hands it
 * to the thread owning the label or parent when called from elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;

namespace TorleNex.ErrorMessageController
{
    /// <summary>
    /// Collects error messages and sums them up in a label; clicking the label opens an
    /// <see cref="ErrorMessageForm"/> owned by the parent's form. Closing that window with its Hide
    /// button clears the errors.
    /// </summary>
    public class ErrorMessageController : IErrorMessageController
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(ErrorMessageController));

        public const string DEFAULT_FORM_TITLE = "Error(s) Detected";

        private readonly List<IErrorMessage> errorMessages = new List<IErrorMessage>();
        private readonly bool logError;
        private readonly Color errorColor;
        private ErrorMessageForm form;
        /// <summary>
        /// What the label shows, and in which color, when the list is empty.
        /// </summary>
        private string noErrorText;
        private Color noErrorLinkColor;

        /// <param name="label">The label that sums up the errors and opens the error window when clicked.</param>
        /// <param name="parentControl">The control whose form owns the error window.</param>
        /// <param name="logError">Whether added errors are also written to the log.</param>
        public ErrorMessageController(IAnyLabel label, Control parentControl, bool logError = false)
        {
            Label = label;
            ParentControl = parentControl;
            this.logError = logError;
            errorColor = Color.Red;
            noErrorText = string.Empty;
            // The label's starting color is kept, so an empty list gives the label back its own
            // color.
            noErrorLinkColor = label.ForeColor;
            FormTitle = DEFAULT_FORM_TITLE;
            ShowHideAndCloseButton = true;
            label.MouseClick += Label_MouseClick;
            // Sets the label right away, hiding it while there are no errors and NoErrorText is
            // empty.
            UpdateLabel();
        }

        public IList<FieldInfo> Fields { get; set; }

        public bool ShowAdvancedCheckbox { get; set; }

        public bool AdvancedMode { get; set; }

        public bool ShowHideAndCloseButton { get; set; }

        public IAnyLabel Label { get; }

        public Control ParentControl { get; }

        public string NoErrorText
        {
            get => noErrorText;
            set
            {
                noErrorText = value ?? string.Empty;
                UpdateLabel();
            }
        }

        public Color NoErrorLinkColor
        {
            get => noErrorLinkColor;
            set
            {
                noErrorLinkColor = value;
                UpdateLabel();
            }
        }

        public string FormTitle { get; set; }

        public bool DisplaySingleErrorInGrid { get; set; }

        /// <summary>
        /// The errors held, oldest first.
        /// </summary>
        public IList<IErrorMessage> ErrorMessages => errorMessages.ToList();

        public event EventHandler ErrorsCleared;

        public void AddErrors(IEnumerable<IErrorMessage> newErrorMessages)
        {
            if (newErrorMessages == null)
                return;
            // Null entries are dropped; with nothing left, the call returns before logging or
            // touching the label.
            var added = newErrorMessages.Where(m => m != null).ToList();
            if (added.Count == 0)
                return;
            if (logError)
            {
                // Each entry logs its severity and message, then the description on the next line.
                foreach (var m in added)
                    LOG.ErrorFormat("{0}: {1}\n{2}", m.Severity, m.Message, m.Description);
            }
            errorMessages.AddRange(added);
            UpdateLabel();
            // An open window is handed the live list, so it shows the added errors.
            if (form != null && !form.IsDisposed)
                OnUiThread(() => form.ErrorMessages = errorMessages);
        }

        public void AddErrors(params IErrorMessage[] newErrorMessages)
        {
            AddErrors((IEnumerable<IErrorMessage>) newErrorMessages);
        }

        public void AddError(IErrorMessage errorMessage)
        {
            AddErrors(new[] {errorMessage});
        }

        /// <summary>
        /// Adds the exception as an error whose description is the full exception text.
        /// </summary>
        public void AddError(Exception exception)
        {
            if (exception == null)
                return;
            AddError(new SimpleErrorMessage(exception.Message, exception.ToString(), ErrorSeverity.Error));
        }

        public void ClearErrors()
        {
            errorMessages.Clear();
            UpdateLabel();
            // Closing an open window runs Form_FormClosed, which drops the reference; when the
            // close is queued with BeginInvoke, ErrorsCleared is raised before the window goes.
            if (form != null && !form.IsDisposed)
                OnUiThread(() => form.Close());
            ErrorsCleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The text the label shows: the one error with its severity, a count of errors and
        /// warnings, or NoErrorText.
        /// </summary>
        public string GetSummaryText()
        {
            if (errorMessages.Count == 0)
                return NoErrorText;
            if (errorMessages.Count == 1)
                return $"{errorMessages[0].Severity}: {errorMessages[0].Message}";
            // Messages whose severity compares at or above Error are errors, and all others count
            // as warnings; two errors and one warning give "2 errors, 1 warning".
            int errors = errorMessages.Count(m => m.Severity >= ErrorSeverity.Error);
            int others = errorMessages.Count - errors;
            var parts = new List<string>();
            if (errors > 0)
                parts.Add(errors == 1 ? "1 error" : $"{errors} errors");
            if (others > 0)
                parts.Add(others == 1 ? "1 warning" : $"{others} warnings");
            return string.Join(", ", parts);
        }

        private void UpdateLabel()
        {
            OnUiThread(() =>
            {
                Label.Text = GetSummaryText();
                Label.ForeColor = errorMessages.Count == 0 ? NoErrorLinkColor : errorColor;
                // Hidden only when the list is empty and there is no NoErrorText to show.
                Label.Visible = errorMessages.Count > 0 || !string.IsNullOrEmpty(NoErrorText);
            });
        }

        private void Label_MouseClick(object sender, MouseEventArgs e)
        {
            // With no errors a click does nothing; with a window already open, that window is
            // brought forward.
            if (errorMessages.Count == 0)
                return;
            if (form != null && !form.IsDisposed)
            {
                form.Activate();
                return;
            }

            form = new ErrorMessageForm();
            form.Init(ShowAdvancedCheckbox, AdvancedMode, DisplaySingleErrorInGrid, errorMessages, Fields,
                ShowHideAndCloseButton, FormTitle);
            form.FormClosed += Form_FormClosed;
            // The owner is ParentControl itself when it is a Form, otherwise the form containing
            // it; with neither, the window opens unowned.
            var owner = ParentControl as Form ?? ParentControl?.FindForm();
            if (owner != null)
                form.Show(owner);
            else
                form.Show();
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            var closed = (ErrorMessageForm) sender;
            closed.FormClosed -= Form_FormClosed;
            // Keeps the window's advanced mode, so the next window opens in it.
            AdvancedMode = closed.AdvancedMode;
            // Only the tracked window clears the reference, so a close from any other window
            // leaves it in place.
            if (ReferenceEquals(form, closed))
                form = null;
            // The Hide button closes with Ignore.
            if (closed.DialogResult == DialogResult.Ignore)
                ClearErrors();
        }

        private void OnUiThread(Action action)
        {
            // Uses the wrapped label when there is one, otherwise the parent. Without a created
            // handle, or when already on the owning thread, the action runs at once; otherwise
            // BeginInvoke queues it and returns before it runs.
            var control = Label.WrappedLabel ?? ParentControl;
            if (control != null && control.IsHandleCreated && control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }
}
