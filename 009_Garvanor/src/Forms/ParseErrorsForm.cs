/*
 * Shows file parse messages in a read-only grid, sorted by severity then line, with warning rows
 * tinted yellow and error rows light coral. The constructor snapshots the messages into a list.
 * The load handler binds that list to the grid and counts errors and warnings for the window
 * title, e.g. "2 errors, 1 warnings". The row style handler looks rows up in the same list, so it
 * must stay the grid's data source.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.IO;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace Garvanor.Forms {
    /// <summary>
    /// The errors form
    /// </summary>
    public partial class ParseErrorsForm : XtraForm {
        /// <summary>
        /// Built with ToList, so the row style handler can index it and later changes to the
        /// caller's sequence do not reach the grid.
        /// </summary>
        private readonly IList<FileParseMessage> messages;

        /// <summary>
        /// Constructor
        /// </summary>
        public ParseErrorsForm(IEnumerable<FileParseMessage> messages) {
            InitializeComponent();
            this.messages = messages.ToList();
        }

        private void ParseErrorsForm_Load(object sender, System.EventArgs e) {
            ShowMessages();
        }

        private void ShowMessages() {
            // Severities other than Error and Warning are in neither count but still appear in the
            // grid.
            var errors = 0;
            var warnings = 0;

            foreach (var msg in this.messages) {
                switch (msg.Severity) {
                case ErrorSeverity.Error:
                    errors++;
                    break;
                case ErrorSeverity.Warning:
                    warnings++;
                    break;
                }
            }

            // Binding and both sort keys sit inside one update block, so the grid redraws once.
            gridViewMessages.BeginUpdate();
            gridMessages.DataSource = this.messages;
            gridViewMessages.SortInfo.BeginUpdate();
            gridViewMessages.SortInfo.Add(columnSeverity, ColumnSortOrder.Ascending);
            gridViewMessages.SortInfo.Add(columnLineNo, ColumnSortOrder.Ascending);
            gridViewMessages.SortInfo.EndUpdate();
            gridViewMessages.EndUpdate();

            var sb = new StringBuilder();
            if (errors > 0) {
                sb.Append(errors).Append(" errors");
            }
            if (warnings > 0) {
                if (sb.Length > 0) {
                    sb.Append(", ");
                }
                sb.Append(warnings);
                sb.Append(" warnings");
            }

            // An empty list, or one with no errors or warnings, gives the title "No errors".
            Text = sb.Length == 0 ? "No errors" : sb.ToString();
        }

        private void gridViewMessages_RowStyle(object sender, RowStyleEventArgs e) {
            // Row handles follow the sorted view, so each handle is mapped back to its index in
            // the list. Handles with no valid index fail the range check and keep the default
            // style.
            var index = gridViewMessages.GetDataSourceRowIndex(e.RowHandle);
            if (index < 0 || index >= messages.Count) {
                return;
            }

            var msg = messages[index];

            switch (msg.Severity) {
            case ErrorSeverity.Warning:
                e.Appearance.BackColor = Color.Yellow;
                break;
            case ErrorSeverity.Error:
                e.Appearance.BackColor = Color.LightCoral;
                break;
            }
        }
    }
}
