/*
 * Reads breeding data from an Excel file dropped onto the control and shows it as three bitmaps
 * that scroll together. A drop of an .xls or .xlsx path stores it in FileName and posts
 * ParseBreedersFile, which loads the sheet into excelData. It then builds the left bitmap of
 * descriptive columns, the top bitmap of rotated genotype headers and the main genotype grid, in
 * that order. The left step must run first because it sets leftPadding and columnWidth. Paint
 * draws the bitmaps in clipped regions, shifted by leftBmpY and topBmpX, which mouse dragging
 * updates.
 */
using Qualara.Common;
using Qualara.Collections.Generic;
using DevExpress.XtraEditors;
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;

namespace Garvanor.Controls
{
    public partial class BreedersControl : XtraUserControl
    {
        public string FileName;
        /// <summary>
        /// Stays null until the first successful read; every bitmap generator dereferences it, so
        /// they run only after GetData.
        /// </summary>
        private DataTable excelData = null;

        /// <summary>
        /// Subscribed to ParseBreedersFile in Load; DragDrop raises it through BeginInvoke.
        /// </summary>
        private event DropBreedersFileDelegate ParseBreedersFileEvent;
        const string TRAITS_COLUMN = "Traits";
        const string SYMBOL_COLUMN = "Symbol";
        const string TARGET_ALLELE_COLUMN = "Target Allele";
        const string MARKER_COLUMN = "Marker_Name";

        const int ROWH = 10;
        const int COLW = 10;
        /// <summary>
        /// Estimated pixels per character, so a column whose longest text has 12 characters gets 72
        /// pixels.
        /// </summary>
        const int CHAR_WIDTH = 6;
        /// <summary>
        /// Height of the header band holding the top bitmap; the left and main bitmaps are drawn
        /// below it.
        /// </summary>
        const int TOP_PADDING = 100;
        /// <summary>
        /// Total width of the left bitmap, set by GenerateLeftBmp; Paint starts the top and main
        /// bitmaps at this x.
        /// </summary>
        int leftPadding = 0;
        /// <summary>
        /// Mouse-down point minus the current scroll offsets; Point.Empty means no drag is in
        /// progress.
        /// </summary>
        Point clickPoint = new Point();

        Bitmap leftBmp = null;
        Bitmap topBmp = null;
        Bitmap mainBmp = null;

        /// <summary>
        /// Vertical scroll offset shared by the left and main bitmaps; it is not clamped, so
        /// content can be dragged out of view.
        /// </summary>
        int leftBmpY = 0;

        /// <summary>
        /// Horizontal scroll offset shared by the top and main bitmaps.
        /// </summary>
        int topBmpX = 0;

        /// <summary>
        /// Filled by CalculateColumnWidth and read by PopulateColumn, so each width must be
        /// computed before the rows are drawn.
        /// </summary>
        readonly QualaraDictionary<String, int> columnWidth = new QualaraDictionary<string, int>();

        public BreedersControl()
        {
            InitializeComponent();
        }

        private delegate void DropBreedersFileDelegate(string filename);

        private void BreedersControl_Load(object sender, EventArgs e)
        {
            this.ParseBreedersFileEvent += new DropBreedersFileDelegate(ParseBreedersFile);
        }

        /// <summary>
        /// A missing column is skipped without moving x, so later columns shift left; a null cell
        /// draws nothing but still advances x.
        /// </summary>
        private void PopulateColumn(DataRow r, Graphics gr, String columnName, ref int x, int y)
        {
            if (excelData.Columns.Contains(columnName))
            {
                string s = r.Field<string>(columnName);
                if (s != null)
                    gr.DrawString(s, Globals.FontRuler, Brushes.Black, x, y);
                x += columnWidth[columnName];
            }
        }

        /// <summary>
        /// Returns 0 and stores nothing for a missing column, which matches PopulateColumn skipping
        /// that column. A longest value of 11 characters gives 66 pixels.
        /// </summary>
        private int CalculateColumnWidth(String columnName)
        {
            var maxStringLength = 0;
            if (excelData.Columns.Contains(columnName))
            {
                foreach (DataRow r in excelData.Rows)
                {
                    string s = r.Field<string>(columnName);
                    if (s != null)
                    {
                        var len = s.Length;
                        if (len > maxStringLength)
                            maxStringLength = len;
                    }
                }
                columnWidth[columnName] = maxStringLength * CHAR_WIDTH;
                return maxStringLength * CHAR_WIDTH;
            }
            return 0;
        }

        private void BreedersControl_DragDrop(object sender, DragEventArgs e)
        {
            // The wait cursor is set here but is not reset in this handler.
            Cursor.Current = Cursors.WaitCursor;

            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // GetData returns null when the drag carries no file list, giving a count of 0; only
            // the first dropped file is used.
            int countfiles = files?.Count() ?? 0;
            if (countfiles > 0)
            {
                string file_name = files[0];
                string extension = Path.GetExtension(file_name);

                try
                {
                    // The comparison is case-sensitive, so an extension such as ".XLSX" is
                    // ignored.
                    if (extension == ".xls" || extension == ".xlsx")
                    {
                        FileName = file_name;
                        // Parsing is posted with BeginInvoke so it runs after the drop operation
                        // returns; ParseBreedersFile reports its own read errors.
                        this.BeginInvoke(this.ParseBreedersFileEvent, new object[] { file_name });
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }
        }

        /// <summary>
        /// Reads the path from FileName rather than the filename argument.
        /// </summary>
        private void ParseBreedersFile(string filename)
        {
            if (FileName == null)
                return;

            try
            {
                QualaraExcel qualaraExcel = new QualaraExcel(FileName);
                label1.Text = "Reading " + FileName + "...";
                label1.Visible = false;

                excelData = qualaraExcel.GetData();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return;
            }

            // If Marker_Name is missing, GenerateTopBmp reports it and returns false, so the main
            // bitmap is not rebuilt and Invalidate is skipped.
            GenerateLeftBmp();
            if (!GenerateTopBmp())
                return;
            GenerateMainBmp();

            Invalidate();
        }

        private void GenerateLeftBmp()
        {
            int w = 0;
            w += CalculateColumnWidth(TRAITS_COLUMN);
            w += CalculateColumnWidth(SYMBOL_COLUMN);
            w += CalculateColumnWidth(TARGET_ALLELE_COLUMN);
            w += CalculateColumnWidth(MARKER_COLUMN);

            leftPadding = w;
            // Math.Max keeps both sizes at least 1 because a Bitmap cannot have a zero dimension;
            // 50 rows give a height of 500.
            var bmp = new Bitmap(Math.Max(1, w), Math.Max(1, excelData.Rows.Count * ROWH));
            bmp.SetResolution(96, 96);

            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                gr.Clear(Color.LightGray);

                int y = 0;
                foreach (DataRow r in excelData.Rows)
                {
                    int x = 0;
                    PopulateColumn(r, gr, TRAITS_COLUMN, ref x, y);
                    PopulateColumn(r, gr, SYMBOL_COLUMN, ref x, y);
                    PopulateColumn(r, gr, TARGET_ALLELE_COLUMN, ref x, y);
                    PopulateColumn(r, gr, MARKER_COLUMN, ref x, y);
                    y += ROWH;
                }
                leftBmp = bmp;
            }
        }

        private bool GenerateTopBmp()
        {
            DataColumn markerNameColumn = excelData.Columns[MARKER_COLUMN];
            if (markerNameColumn == null)
            {
                MessageBox.Show("No 'Marker_Name' column which should be the last before the genotype columns");
                return false;
            }

            // First genotype column. With 10 columns and Marker_Name at ordinal 3, genotypes are
            // ordinals 4 to 9, and the bitmap is (10-4+1)*10 = 70 pixels wide.
            int markerNameIndex = markerNameColumn.Ordinal + 1;

            var bmp = new Bitmap((excelData.Columns.Count - markerNameIndex + 1) * COLW, TOP_PADDING);
            bmp.SetResolution(96, 96);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.Clear(Color.LightGray);
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                Matrix transform = gr.Transform;
                // Rotating by -90 maps a drawing point (x, y) to device point (y, -x). Text drawn
                // at x = -100 therefore starts at the bottom of the band and reads upward, and
                // each step in y moves to the next column.
                transform.Rotate(-90);
                gr.Transform = transform;

                int y = 0;
                for (int i = markerNameIndex; i < excelData.Columns.Count; i++)
                {
                    DataColumn col = excelData.Columns[i];
                    gr.DrawString(col.ColumnName, Globals.FontRuler, Brushes.Black, -100, y);
                    y += COLW;
                }

                transform.Rotate(90);
                gr.Transform = transform;

                topBmp = bmp;
                return true;
            }
        }

        private void GenerateMainBmp()
        {
            DataColumn markerNameColumn = excelData.Columns[MARKER_COLUMN];
            if (markerNameColumn == null)
            {
                MessageBox.Show("No 'Marker_Name' column which should be the last before the genotype columns");
                return;
            }

            int markerNameIndex = markerNameColumn.Ordinal + 1;

            var bmp = new Bitmap((excelData.Columns.Count - markerNameIndex + 1) * COLW, Math.Max(1, excelData.Rows.Count * ROWH));
            bmp.SetResolution(96, 96);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.Clear(Color.White);
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                int y = 0;
                foreach (DataRow r in excelData.Rows)
                {
                    int x = 0;
                    // Null when the column is absent or the cell is empty, which selects the A/B
                    // colouring below.
                    string targetAllele = excelData.Columns.Contains(TARGET_ALLELE_COLUMN) ? r.Field<string>(TARGET_ALLELE_COLUMN) : null;
                    for (int i = markerNameIndex; i < excelData.Columns.Count; i++)
                    {
                        string s = r.Field<string>(i);
                        Brush brush = Brushes.Yellow;

                        // Without a target, A is salmon, B is light blue and anything else is
                        // yellow. With a target, a matching cell is magenta and the rest are grey.
                        if (targetAllele == null)
                        {
                            if (s == "A")
                                brush = Brushes.LightSalmon;
                            else if (s == "B")
                                brush = Brushes.LightBlue;
                        }
                        else if (s == targetAllele)
                        {
                            brush = Brushes.Magenta;
                        }
                        else
                            brush = Brushes.LightGray;

                        // H and "-" override both schemes. With target "A", a cell holding "H" is
                        // still green.
                        if (s == "H")
                            brush = Brushes.Green;
                        else if (s == "-")
                            brush = Brushes.White;

                        gr.FillRectangle(brush, x, y, COLW, ROWH);
                        gr.DrawString(s, Globals.FontRuler, Brushes.Black, x, y);
                        x += COLW;
                    }
                    y += ROWH;
                }
                mainBmp = bmp;
            }
        }

        private void BreedersControl_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag is accepted as a copy; file type filtering happens only on drop.
            e.Effect = DragDropEffects.Copy;
        }

        private void BreedersControl_Paint(object sender, PaintEventArgs e)
        {
            // Nothing is drawn until a file has produced the left bitmap.
            if (leftBmp == null)
                return;

            Graphics gr = e.Graphics;

            // The left bitmap is clipped to the area below the header band so that vertical
            // scrolling cannot draw over it.
            gr.SetClip(new Rectangle(0, TOP_PADDING, Width, Height));
            gr.DrawImageUnscaled(leftBmp, 0, leftBmpY + TOP_PADDING);

            gr.SetClip(new Rectangle(leftPadding, 0, Width, TOP_PADDING));
            // The top bitmap can be null when the first file lacked Marker_Name.
            if (topBmp == null)
                return;

            gr.DrawImageUnscaled(topBmp, leftPadding + topBmpX, 0);

            if (mainBmp == null)
                return;

            gr.SetClip(new Rectangle(leftPadding, TOP_PADDING, Width, Height));
            gr.DrawImageUnscaled(mainBmp, leftPadding + topBmpX, leftBmpY + TOP_PADDING);
        }

        private void BreedersControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Storing the point relative to the offsets makes the content follow the pointer from
            // where it was grabbed.
            clickPoint = new Point(e.X - topBmpX, e.Y - leftBmpY);
        }

        private void BreedersControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (clickPoint.IsEmpty)
                return;

            // Pressing at y = 200 with leftBmpY at 0 stores 200; moving to y = 150 sets leftBmpY
            // to -50, which scrolls the content up 50 pixels.
            leftBmpY = e.Y - clickPoint.Y;
            topBmpX = e.X - clickPoint.X;

            Invalidate();
        }

        private void BreedersControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Clearing the anchor stops MouseMove from scrolling until the next press.
            clickPoint = Point.Empty;
        }
    }
}
