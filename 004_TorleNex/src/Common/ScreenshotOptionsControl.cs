/*
 * Edits the options for saving a screenshot (width, height, an aspect-ratio flag and an output
 * path) through a binder that links the editors to a ScreenshotOptions object, and shows problems
 * in a red hyperlink label through an error message controller. When the checkbox is on, the width
 * and height handlers keep the two sizes in proportion, and the handleEvents flag stops one
 * handler from setting off the other. Edits trigger validation, and binder updates also raise
 * OptionsChanged. Saved state round-trips as the options' string form through ToString and
 * TryParse.
 */
using TorleNex.ErrorMessageController;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.GUI.QuickSearchGrid;
using Qualara.GUI;
using Qualara.Common;

namespace TorleNex.Common
{
    [Description("Displays options for saving a screenshot to disk.")]
    public partial class ScreenshotOptionsControl : DevExpress.XtraEditors.XtraUserControl, ISavedStateProvider
    {
        /// <summary>
        /// Marks the messages this control produces, so ValidateOptions can replace its own earlier
        /// messages while keeping messages from other sources.
        /// </summary>
        internal class ValidationErrorMessage : SimpleErrorMessage
        {
            public ValidationErrorMessage(string message, string description = null, ErrorSeverity severity = ErrorSeverity.Error) : base(message, description, severity)
            {
            }
        }

        private readonly TorleNex.ErrorMessageController.ErrorMessageController errorMessageController;
        /// <summary>
        /// False while the control writes into the size editors itself; the width and height
        /// handlers then return at once. As a field it starts false, so they also return during
        /// InitializeComponent.
        /// </summary>
        private bool handleEvents;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScreenshotOptions Options
        {
            get { return binder.DataSource as ScreenshotOptions; }
            set
            {
                // Binding writes into the editors and fires their change handlers; with the flag
                // off they neither resize the other box nor validate. The finally block turns the
                // flag back on even if binding throws.
                handleEvents = false;
                try
                {
                    binder.DataSource = value;
                }
                finally
                {
                    handleEvents = true;
                }
                // Validation runs once, after the whole object is bound.
                ValidateOptions();
            }
        }

        [Description("Toggles the \"Enable Aspect Ratio\" checkbox"), DefaultValue(true)]
        public bool EnableAspectRatioCheckbox
        {
            get { return checkBoxAspect.Enabled; }
            set { checkBoxAspect.Enabled = value; }
        }

        [Description("Returns true if all the options are valid")]
        public bool OptionsValid
        {
            // Reading this property also refreshes the errors shown in the label.
            get { return ValidateOptions(); }
        }

        [Description("Fires when the options have changed")]
        public event EventHandler OptionsChanged;

        public ScreenshotOptionsControl()
        {
            InitializeComponent();
            handleEvents = true;

            errorMessageController = new TorleNex.ErrorMessageController.ErrorMessageController(new DevExpressHyperLinkLabel(labelError), this, true)
            {
                ShowAdvancedCheckbox = false,
                AdvancedMode = false,
                Fields = new List<FieldInfo> { new FieldInfo("Severity", "Severity", typeof(string), true), new FieldInfo("Message", "Message", typeof(string), true) }
            };

            // Default options are bound, so Options is not null unless a caller sets it to null.
            binder.DataSource = new ScreenshotOptions();
            binder.PropertiesUpdated += binder_PropertiesUpdated;
        }

        private void binder_PropertiesUpdated(object sender, EventArgs e)
        {
            ValidateOptions();
            OptionsChanged?.Invoke(this, e);
        }

        private bool ValidateOptions()
        {
            var errors = new List<IErrorMessage>();
            var options = Options;
            if (options == null)
            {
                errorMessageController.ClearErrors();
                return false;
            }

            // Both the text and the bound value are checked, so a cleared box counts as invalid
            // whatever value the property still holds.
            if (string.IsNullOrEmpty(textBoxWidth.Text) || options.WidthPix < 1 || string.IsNullOrEmpty(textBoxHeight.Text) || options.HeightPix < 1)
                errors.Add(new ValidationErrorMessage("Width and Height must be positive integers"));

            if (string.IsNullOrEmpty(textBoxOutput.Text))
                errors.Add(new ValidationErrorMessage("Output file must be specified"));

            if (errors.Count > 0)
            {
                // Earlier ValidationErrorMessages are dropped so they do not pile up, while other
                // messages are carried over into the new list.
                errors.AddRange(errorMessageController.ErrorMessages.Where(e => !(e is ValidationErrorMessage)));
                errorMessageController.ClearErrors();
                errorMessageController.AddErrors(errors);
                return false;
            }
            errorMessageController.ClearErrors();
            return true;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if(saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Setting the text fires textBoxOutput_TextChanged, which revalidates.
                textBoxOutput.Text = saveFileDialog.FileName;
            }
        }

        private void textBoxWidth_EditValueChanged(object sender, EventArgs e)
        {
            if (!handleEvents)
                return;

            if (checkBoxAspect.Checked)
            {
                // Derive height from width. With AspectRatio 2, a width of 800 gives a height of
                // 400; with 0.5, a width of 400 gives 800.
                SetAspect(textBoxWidth, textBoxHeight, 1.0 / Options.AspectRatio);
            }
            ValidateOptions();
        }

        private void textBoxHeight_EditValueChanged(object sender, EventArgs e)
        {
            if (!handleEvents)
                return;

            if (checkBoxAspect.Checked)
            {
                // Derives width from height: with AspectRatio 2, a height of 400 gives a width of
                // 800.
                SetAspect(textBoxHeight, textBoxWidth, Options.AspectRatio);
            }
            ValidateOptions();
        }

        private void SetAspect(TextEdit changedBox, TextEdit targetBox, double ratio)
        {
            int w;
            // Text that does not parse, such as an empty box, leaves the other box unchanged.
            if (!int.TryParse(changedBox.Text, out w))
                return;

            // The cast truncates: 333 with ratio 0.5 gives 166.
            string s = ((int)(w * ratio)).ToString();

            // Setting the target fires its own handler, which would size this box again from the
            // truncated value (300 typed became 297): the handlers stay out while it is set.
            if (!object.Equals(s, targetBox.Text))
            {
                handleEvents = false;
                targetBox.Text = s;
                handleEvents = true;
            }
        }

        public bool CollectControlState(out object state)
        {
            // Stores the options as their string form, or null when no options are bound.
            state = Options?.ToString();
            return false;
        }

        public void RestoreControlState(object state)
        {
            string str = state != null ? state.ToString() : null;
            ScreenshotOptions options;
            // Empty or unparsable state keeps the current options. Parsed options go through the
            // Options setter, so they are bound and validated.
            if (!string.IsNullOrEmpty(str) && ScreenshotOptions.TryParse(str, out options))
                Options = options;
        }

        private void textBoxOutput_TextChanged(object sender, EventArgs e)
        {
            // The box is read-only, so its text changes through Browse or binding; either way the
            // errors are refreshed.
            ValidateOptions();
        }
    }
}
