/*
 * Collects a new organism's name, optional common name and taxonomy number, and turns them into an
 * OrganismLookupItem that the caller reads from Organism after the dialog closes. The check
 * handler keeps OK disabled until the name is not blank and the taxonomy number parses as a
 * positive whole number. FormClosing applies the same test again and only then asks the database
 * for the next organism id.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.CommonModels;
using Qualara.Db;
using TorleNex.DevEx;

namespace LandaNor
{
    /// <summary>
    /// Asks for a new organism: its name, common name and taxonomy number. On OK, Organism holds it
    /// with the next free organism id of the database; the caller stores it.
    /// </summary>
    public class AddOrganismForm : XtraForm
    {
        private readonly string connectionString;
        private readonly TextBoxEx textBoxName;
        private readonly TextBoxEx textBoxCommonName;
        private readonly TextBoxEx textBoxTaxNum;
        private readonly SimpleButton buttonOK;

        /// <summary>
        /// The organism entered, set when the dialog closes with OK; null otherwise.
        /// </summary>
        public OrganismLookupItem Organism { get; private set; }

        public AddOrganismForm(string connectionString)
        {
            this.connectionString = connectionString;
            textBoxName = new TextBoxEx { Location = new System.Drawing.Point(110, 12), Size = new System.Drawing.Size(210, 20), TabIndex = 0 };
            textBoxCommonName = new TextBoxEx { Location = new System.Drawing.Point(110, 38), Size = new System.Drawing.Size(210, 20), TabIndex = 1 };
            textBoxTaxNum = new TextBoxEx { Location = new System.Drawing.Point(110, 64), Size = new System.Drawing.Size(210, 20), TabIndex = 2 };
            buttonOK = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK, Enabled = false, Location = new System.Drawing.Point(164, 100), Size = new System.Drawing.Size(75, 23), TabIndex = 3 };
            var buttonCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(245, 100), Size = new System.Drawing.Size(75, 23), TabIndex = 4 };
            // The handler is attached to the name and taxonomy boxes only, because the common name
            // may stay empty and never blocks OK.
            EventHandler check = (s, e) => buttonOK.Enabled = textBoxName.Text.Trim().Length > 0 && ParseTaxNum() != null;
            textBoxName.EditValueChanged += check;
            textBoxTaxNum.EditValueChanged += check;

            Text = "Add New Organism";
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(332, 135);
            Controls.AddRange(new Control[] {
                new LabelControl { Text = "Name:", Location = new System.Drawing.Point(12, 15) }, textBoxName,
                new LabelControl { Text = "Common name:", Location = new System.Drawing.Point(12, 41) }, textBoxCommonName,
                new LabelControl { Text = "Taxonomy number:", Location = new System.Drawing.Point(12, 67) }, textBoxTaxNum,
                buttonOK, buttonCancel });
            FormClosing += AddOrganismForm_FormClosing;
        }

        private long? ParseTaxNum()
        {
            // Text is trimmed before parsing, so " 42 " gives 42; "0", "-5", "4.2" and "abc" all
            // give null, and the caller treats null as invalid.
            return long.TryParse(textBoxTaxNum.Text.Trim(), out var taxNum) && taxNum > 0 ? taxNum : null;
        }

        private void AddOrganismForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Organism is reset first, so a cancelled or rejected close never leaves a value from
            // an earlier attempt.
            Organism = null;
            if (DialogResult != DialogResult.OK)
                return;
            var taxNum = ParseTaxNum();
            // This repeats the check from the button handler at the moment of closing; on failure
            // the message is shown and e.Cancel keeps the dialog open with the input intact.
            if (textBoxName.Text.Trim().Length == 0 || taxNum == null)
            {
                MessageBox.Show("Enter a name and a positive taxonomy number");
                e.Cancel = true;
                return;
            }
            // The id is fetched only here, after validation, so cancelling the dialog never
            // queries the database.
            Organism = new OrganismLookupItem {
                OrganismId = NextOrganismId(),
                TaxNum = new NumId(taxNum.Value),
                Name = textBoxName.Text.Trim(),
                CommonName = textBoxCommonName.Text.Trim()
            };
        }

        private NumId NextOrganismId()
        {
            // Each call opens its own connection from the stored connection string and disposes it
            // before returning.
            using (var db = new QualaraDb(connectionString, false))
            using (var q = QualaraDbHelper.SelectB(db, "select coalesce(max(id), 0) + 1 as next_id from organism"))
            {
                // The aggregate always returns exactly one row; coalesce makes an empty table give
                // 1, and a largest id of 17 gives 18.
                q.NextRow();
                return q.GetNumId("next_id");
            }
        }
    }
}
