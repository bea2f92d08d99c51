using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using TorleNex.DevEx;

namespace LandaNor
{
    /// <summary>
    /// Asks for the name of a new map-set tree node and where it goes: item 0 of RadioGroup puts it
    /// at the root, item 1 under the node selected in the tree.
    /// </summary>
    public class AddNewNodeForm : XtraForm
    {
        private readonly TextBoxEx textBoxName;
        private readonly SimpleButton buttonOK;

        public RadioGroup RadioGroup { get; }

        /// <summary>
        /// The trimmed name; empty until one is typed.
        /// </summary>
        public string NodeName => textBoxName.Text.Trim();

        /// <param name="parentDisplayName">The name of the selected node, or null when none is
        /// selected, in which case the node can only go at the root.</param>
        public AddNewNodeForm(string parentDisplayName)
        {
            var labelName = new LabelControl { Text = "Node name:", Location = new System.Drawing.Point(12, 15) };
            textBoxName = new TextBoxEx { Location = new System.Drawing.Point(90, 12), Size = new System.Drawing.Size(230, 20), TabIndex = 0 };
            RadioGroup = new RadioGroup { Location = new System.Drawing.Point(12, 42), Size = new System.Drawing.Size(308, 50), TabIndex = 1 };
            RadioGroup.Properties.Columns = 1;
            RadioGroup.Properties.Items.Add(new RadioGroupItem(0, "At the root"));
            RadioGroup.Properties.Items.Add(new RadioGroupItem(1, "Under " + (parentDisplayName ?? "the selected node"), parentDisplayName != null));
            RadioGroup.SelectedIndex = parentDisplayName != null ? 1 : 0;
            buttonOK = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK, Enabled = false, Location = new System.Drawing.Point(164, 104), Size = new System.Drawing.Size(75, 23), TabIndex = 2 };
            var buttonCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(245, 104), Size = new System.Drawing.Size(75, 23), TabIndex = 3 };
            textBoxName.EditValueChanged += (s, e) => buttonOK.Enabled = NodeName.Length > 0;

            Text = "Add New Node";
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(332, 139);
            Controls.AddRange(new Control[] { labelName, textBoxName, RadioGroup, buttonOK, buttonCancel });
        }
    }
}
