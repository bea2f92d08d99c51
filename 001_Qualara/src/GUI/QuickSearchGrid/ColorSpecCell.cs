/*
 * Paints a radio button cell whose label area is filled with the row colors that the owning grid's
 * data source assigns to this cell's column. The spec is looked up fresh on every paint. The base
 * cell calls PaintBackground before it draws the glyph and text on top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid {
    public class ColorSpecCell : DataGridViewRadioButtonCell {
        /// <summary>
        /// Returns null when the cell is not in a RowColorSelectorGrid or that grid has no data
        /// source. The column's DataPropertyName is the lookup key, falling back to its Name when
        /// empty.
        /// </summary>
        public IRowColorSpec RowColorSpec { get {
                RowColorSelectorGrid grid = this.OwningColumn.DataGridView as RowColorSelectorGrid;
                if(grid == null) {
                    return null;
                }
                QuickSearchDataSource source = grid.QuickSearchDataSource;
                if(source == null) {
                    return null;
                }
                return source.GetRowColorSpec(string.IsNullOrEmpty(this.OwningColumn.DataPropertyName) ? this.OwningColumn.Name : this.OwningColumn.DataPropertyName);
            }
        }

        public ColorSpecCell() {
        }

        protected override void PaintBackground(Graphics g, Rectangle cellBounds, Rectangle colorBounds, object formattedValue) {
            IRowColorSpec colorSpec = this.RowColorSpec;
            if(colorSpec == null) {
                return;
            }

            IList<Color> colors = colorSpec.GetColors();
            if(colorSpec.IsGradient()) {
                // Only the first two colors are used, and with fewer than two nothing is painted.
                if(colors.Count >= 2) {
                    using(LinearGradientBrush backgroundBrush = new LinearGradientBrush(colorBounds, colors[0], colors[1], LinearGradientMode.Horizontal)) {
                        g.FillRectangle(backgroundBrush, colorBounds);
                    }
                }
            } else {
                int i = 0;
                int count = colors.Count;
                int left = colorBounds.Left;
                foreach(Color color in colors) {
                    // Splits the width into equal bands, with the last one ending exactly at the
                    // right edge. For example, width 100, left 10 and three colors give rights of
                    // 43, 76 and 110, so the bands are 33, 33 and 34 wide. With no colors the loop
                    // never runs.
                    int right = (i + 1) * colorBounds.Width / count + colorBounds.Left;
                    using(Brush backgroundBrush = new SolidBrush(color)) {
                        g.FillRectangle(backgroundBrush, left, colorBounds.Top, right - left, colorBounds.Height);
                    }
                    left = right;
                    i++;
                }
            }
        }
    }
}
