/*
 * Draws a vertical chromosome ruler next to a VariantCompareGraphControl, turning nucleotide
 * positions into pixels with that control's PixPerNuc. Setup stores the top offset, the total
 * length and the graph control, and subscribes to the graph control's hairline changes. Until
 * Setup runs, maxLen is zero and painting does nothing. A background band is drawn either as a
 * gradient or, when UnderlayEnabled is set, as a loading pattern or the bitmap passed to
 * SetUnderlayBitmap. A red hairline with a kilobase label follows the graph control's hairline or
 * the mouse, and ticks mark each million nucleotides.
 */
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using EvtaTo;
using Qualara.GUI;
using NorveRel.Session;
using LandaNor.Balloon;
using Garvanor.Dao;
using Garvanor.Forms.NGS;
using Garvanor.IoC;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garvanor.Controls.NGS {
    public partial class SnpRulerControl : UserControl {

        /// <summary>
        /// Pixel offset where nucleotide position zero starts; tick, band and hairline positions
        /// are all measured from it.
        /// </summary>
        private int topPadding;
        private int maxLen;
        private const int LEFT_PADDING = 10;
        private const int LONG_TICK = 5;
        private const int SHORT_TICK = 3;
        public const int WIDTH = 100;
        private VariantCompareGraphControl variantCompareGraphControl;
        /// <summary>
        /// Hairline Y in this control's coordinates; both the graph control's event and this
        /// control's own MouseMove write it.
        /// </summary>
        private int hairLineY;
        private readonly Pen thickPen = new Pen(Color.Black, 3);
        private Bitmap underlayBitmap;
        /// <summary>
        /// Number of nucleotides covered by the underlay band; multiplied by PixPerNuc it gives the
        /// band's height.
        /// </summary>
        private int currentMapSize;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        public SnpRulerControl() {
            InitializeComponent();
            UnderlayEnabled = false;
            Logger = Hades.Get<ISessionLogger>(this);
        }

        public void Setup(int top, int max, VariantCompareGraphControl varCompGraphControl) {
            topPadding = top;
            maxLen = max;
            variantCompareGraphControl = varCompGraphControl;
            variantCompareGraphControl.HairlinePosChanged += variantCompareGraphControl_HairlinePosChanged;
        }

        public void SetUnderlayBitmap(Bitmap underlay, bool isUnderlayLoading, int mapSize, bool force = false) {
            // Skips the repaint when the bitmap reference, the loading flag and the map size all
            // match the stored ones, unless force is set.
            if (!force && underlayBitmap == underlay && IsUnderlayLoading == isUnderlayLoading && currentMapSize == mapSize) {
                return;
            }

            underlayBitmap = underlay;
            IsUnderlayLoading = isUnderlayLoading;
            currentMapSize = mapSize;
            // Refresh repaints at once instead of only queuing an invalidation.
            Refresh();
        }

        public Bitmap UnderlayBitmap => underlayBitmap;
        public bool IsUnderlayLoading { get; private set; }
        public bool UnderlayEnabled { get; set; }

        private void variantCompareGraphControl_HairlinePosChanged(object sender, ValueChangedEventArgs<int> e) {
            hairLineY = e.NewValue;
            Invalidate();
        }

        private void SnpRulerControl_Paint(object sender, PaintEventArgs e) {
            if (GuiUtils.IsDesignMode(this)) {
                return;
            }

            // Before Setup runs, maxLen is zero, so this early return also keeps Paint from using
            // the unset graph control.
            if (maxLen == 0) {
                return;
            }

            var g = e.Graphics;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            float maxHeight = maxLen * variantCompareGraphControl.PixPerNuc;
            // The band starts at x 41 and is 59 pixels wide, so it ends at WIDTH. For example,
            // PixPerNuc 0.0001 and a map size of 2,000,000 give a band 200 pixels tall.
            var rect = new Rectangle(41, topPadding, 59, (int) (currentMapSize * variantCompareGraphControl.PixPerNuc));

            if (rect.Width > 0 && rect.Height > 0) {
                if (UnderlayEnabled) {
                    if (IsUnderlayLoading) {
                        GuiGraphicsExtensions.FillConstructionRectangle(g, rect);
                    } else if (underlayBitmap != null) {
                        try {
                            g.DrawImage(underlayBitmap, rect);
                        } catch (Exception ex) {
                            // A failed bitmap draw is logged instead of thrown, so the hairline
                            // and ticks below are still painted.
                            SessionLogger.LogExceptionAsync(Logger, ex, "Error rendering ruler underlay");
                        }
                    }
                } else {
                    using (var brushBg = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Color.White, Color.LightGray, System.Drawing.Drawing2D.LinearGradientMode.Horizontal)) {
                        g.FillRectangle(brushBg, rect);
                    }
                }
            }

            // Turns the hairline Y into thousands of nucleotides. For example, topPadding 20,
            // hairLineY 120 and PixPerNuc 0.0001 give 100 / 0.0001 / 1000 = 1,000, which is shown
            // as 1,000 K.
            float mouseMapPos = (hairLineY - topPadding) / variantCompareGraphControl.PixPerNuc / 1000;
            // The label appears only strictly between zero and maxLen in thousands; maxLen / 1000
            // is integer division.
            if (mouseMapPos > 0 && mouseMapPos < maxLen / 1000) {
                g.DrawLine(Pens.Red, 0, hairLineY, WIDTH, hairLineY);
                g.FillRoundRectangle(Brushes.Gray, Pens.DimGray, 40, hairLineY - 6, 50, 12,4);
                g.DrawString($"{mouseMapPos:N0} K", Globals.FontRuler, Brushes.White, 43, hairLineY - 6 + 1);
            }
            g.DrawLine(thickPen, LEFT_PADDING, topPadding, LEFT_PADDING, topPadding + maxHeight);
            // Labels every tenth million when the length is over 200 million, otherwise every
            // fifth.
            int step = maxLen / 1000000 > 200 ? 10 : 5;

            //Millions
            for (int i = 0; i < maxLen / 1000000; i++) {
                // Each tick sits i million nucleotides below topPadding.
                float y = topPadding + i * 1000000 * variantCompareGraphControl.PixPerNuc;
                // For example, a length of 250,000,000 draws ticks for i from 0 to 249, with step
                // 10, so long labelled ticks fall at 0M, 10M, 20M and so on.
                if (i % step == 0) {
                    g.DrawLine(Pens.Black, LONG_TICK, y, 10, y);
                    g.DrawString(i + "M", Globals.FontRuler, Brushes.Black, LONG_TICK + 8, y - 5);
                } else {
                    g.DrawLine(Pens.Black, LONG_TICK + 2, y, LEFT_PADDING, y);
                }
            }
        }

        private void SnpRulerControl_MouseMove(object sender, MouseEventArgs e) {
            hairLineY = e.Y;
            Invalidate();
        }
    }
}
