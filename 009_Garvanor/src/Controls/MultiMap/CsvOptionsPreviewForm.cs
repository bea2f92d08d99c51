using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Qualara.IO;
using NorveRel.Export;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// Lets the user edit the CSV options of an export and shows the preview rows as they would be
    /// written with them. The first preview row is the header.
    /// </summary>
    public partial class CsvOptionsPreviewForm : DevExpress.XtraEditors.XtraForm
    {
        private readonly IList<IList<string>> previewRows;

        /// <summary>
        /// A new options object on each read; the options passed in are not changed.
        /// </summary>
        public CsvExportFileOptions Options => (CsvExportFileOptions)csvOptionsControl.ExportFileOptions;

        public CsvOptionsPreviewForm(CsvExportFileOptions options, IList<IList<string>> previewRows)
        {
            InitializeComponent();
            this.previewRows = previewRows ?? new List<IList<string>>();
            csvOptionsControl.ExportFileOptions = options;
            csvOptionsControl.ExportOptionsChanged += (s, e) => UpdatePreview();
            memoEditPreview.Font = new Font(FontFamily.GenericMonospace, memoEditPreview.Font.Size);
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            var options = Options;
            using (var text = new StringWriter())
            {
                using (var writer = new QualaraCsvWriter(text, false, options.ToCsvFormatDescriptor()))
                {
                    foreach (var row in options.IncludeHeader ? previewRows : previewRows.Skip(1))
                        writer.WriteLine(row);
                }
                memoEditPreview.Text = text.ToString();
            }
        }
    }
}
