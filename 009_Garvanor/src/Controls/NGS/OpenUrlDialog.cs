/*
 * Shows a small fixed-size dialog with one address box. Its trimmed text is read through UriText
 * after the dialog returns OK.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// Asks for the address of a file to open; OK is enabled once something is typed.
    /// </summary>
    public class OpenUrlDialog : XtraForm
    {
        private readonly TextBox textBoxUrl;
        private readonly Button buttonOk;

        public OpenUrlDialog()
        {
            Text = "Open URL";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowIcon = ShowInTaskbar = false;
            ClientSize = new Size(420, 80);
            var label = new Label { Text = "URL:", Location = new Point(10, 14), AutoSize = true };
            textBoxUrl = new TextBox { Location = new Point(50, 10), Width = 360, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
            // OK starts disabled. Because it is also the AcceptButton, pressing Enter submits
            // nothing until the box holds non-blank text.
            buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(254, 45), Enabled = false };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 45) };
            // The test uses the trimmed text, so a box holding only spaces keeps OK disabled: "  "
            // trims to length 0.
            textBoxUrl.TextChanged += (s, e) => buttonOk.Enabled = UriText.Length > 0;
            Controls.AddRange(new Control[] { label, textBoxUrl, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        /// <summary>The address typed, without surrounding blanks.</summary>
        public string UriText => textBoxUrl.Text.Trim();
    }
}
