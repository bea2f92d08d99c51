/*
 * Shows the hits of a real-time BLAST search that fall on one map. The constructor builds its own
 * loaded TrackModel and one clickable element per hit. When a bin of model units would be under 10
 * screen pixels tall, Render switches to a two-pixel-wide density bitmap built by GenerateBmp;
 * otherwise it draws the individual hit elements. Selection is kept both on the elements and on
 * their BlastResult objects, and inversion mirrors the elements and rotates the bitmap.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using TorleNex.Common;
using LandaNor.EngineLib;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Controls;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks {
    [DefaultWidth(DEFAULT_TRACK_WIDTH)]
    public class RealBlastTrack : Track {
        public const int DEFAULT_TRACK_WIDTH = 20;

        const int BMP_HEIGHT_FACTOR = 1;
        /// <summary>
        /// Light lavender background; the border pen uses a 0.9 shade of the same hue.
        /// </summary>
        static Color themeColor = Color.FromArgb(255, 240, 240, 255);
        static Brush backBrush = new SolidBrush(themeColor);
        static Pen penBack = new Pen(themeColor.SameHueColor(.9f));

        Bitmap bmp;
        int bmpBinSize;
        public BlastResult BlastResult;
        BlastHspElement selectedHsp;
        private const string TRACK_NAME = "Real-time blast";

        public RealBlastTrack(RectangleF rect, BlastResult blast, MapModel mapModel, bool isInverted)
            : base(rect) {
            // Until GenerateBmp runs, the zoom test in Render uses TRACK_HIGH_RES_THRESHOLD as the
            // bin size.
            bmpBinSize = TRACK_HIGH_RES_THRESHOLD;
            BlastResult = blast;
            // Pixels per map unit for the full map length, passed to each hit element for its
            // placement.
            logicalScaleY = (float)(rect.Height / mapModel.Length);

            // Track model
            TrackModel m = new TrackModel(new TrackInfo {IsShownFirst = true, MapId = mapModel.MapId, Name = TRACK_NAME, OrderNo = 1, TrackType = TrackType.REAL_BLAST_TRACK.ToString(), Description = "Real-time blast track"}, mapModel);
            m.TrackType = TrackType.REAL_BLAST_TRACK;
            m.MapModel = mapModel;
            m.Name = TRACK_NAME;
            m.IsLoaded = true;
            Model = m;

            // Track gfx
            IsInverted = isInverted;
            SetBlastResult(blast, mapModel.MapId);
            Name = TRACK_NAME;
        }

        public override void CreateLowResElements() {
        }

        /// <summary>
        /// Mirrors each hit within the track, with new Y = Height - Y - height, then either builds
        /// the bitmap (which applies inversion itself) or rotates the existing one.
        /// </summary>
        protected override void InvertElements() {
            foreach (AbstractBaseElement abe in zList) {
                BlastHspElement b = abe as BlastHspElement;
                if (b != null) {
                    b.Y = Height - b.Y - b.Height;
                }
            }
            if (bmp == null) {
                GenerateBmp();
            } else {
                InvertBmp();
            }
        }

        /// <summary>
        /// A 180-degree rotation also swaps the bitmap's two columns.
        /// </summary>
        private void InvertBmp() {
            if (bmp != null) {
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
        }

        public override void Render(PaintEventArgs args) {
            Rectangle ir = ScreenRect;
            if(!args.ClipRectangle.IntersectsWith(ir)) {
                return;
            }
            Graphics g = args.Graphics;
            // Uses the bitmap when one bin covers under 10 screen pixels after the track and
            // parent scales are applied.
            if (FromModelToLocalY(bmpBinSize) * ScaleY * ParentScaleY < 10) {
                if (bmp == null) {
                    GenerateBmp();
                }
                if (bmp != null) {
                    g.DrawImage(bmp, ir.X, ir.Y, ir.Width, ir.Height);
                    g.DrawRectangle(penBack, ir.SafeRectV());
                    if (selectedHsp != null) {
                        Rectangle selr = selectedHsp.ScreenRect;
                        // Marks the selected hit with two nested rectangles just above its screen
                        // Y, spanning the track width.
                        g.DrawRectangle(Pens.DarkCyan, new Rectangle(selr.X - 1, selr.Y - 3, (int)Width, 3));
                        g.DrawRectangle(Pens.Cyan, new Rectangle(selr.X - 2, selr.Y - 4, (int)Width + 2, 5));
                    }
                }
            } else {
                g.DrawFilledRectangle(penBack, backBrush, ir.SafeRectV());
                base.Render(args);
            }
            if (Model.IsHighlighted) {
                g.FillRectangle(Globals.BrushTrackHighlight, ir);
            }
        }

        /// <summary>
        /// The bitmap is 2 px wide and as tall as the track, with one row per bin of map length /
        /// height units, e.g. 1,000,000 / 500 = 2000. Only hits on this track's map are counted,
        /// and each hit adds a score to the row of its subject start; positions past the end go
        /// into the last row.
        /// </summary>
        private void GenerateBmp() {
            bmp = new Bitmap(2, (int)Height);
            bmpBinSize = (int)(Model.MapModel.Length / bmp.Height);
            var mapCum = new QualaraDictionary<int, int>();

            foreach (BlastResult brc in BlastResult.ParentList.Where(b => b.MapId == Model.MapModel.MapId)) {
                int p = Math.Min(brc.SubjectLeft / bmpBinSize, bmp.Height - 1);
                Qualara.Blast.Blast b = BlastResult.BlastHsp.HspSet.ParentBlast;
                // The score is scaled to query size, e.g. score 50 with query size 200 gives
                // 50*100/200 = 25. DNA-to-protein searches multiply it by 5, giving 125.
                int ct = (int)brc.Score * 100 / b.QuerySize;
                if (b.BlastType == Qualara.Blast.Blast.BlastTypes.DNAToProtein) {
                    ct *= 5;
                }
                
                // A row holds at most 510, which fills both pixel columns; the amount over the cap
                // is kept in above.
                mapCum[p] += ct;
                int above = mapCum[p] - 510;
                if (above > 0) {
                    mapCum[p] = 510;
                }
                //Distribute extra scores
                if (above > 0 && p > 0 && p < bmp.Height - 1) {
                    // Overflow goes to the next row only for rows strictly inside the bitmap, and
                    // that row is capped at 510 too; any remainder is dropped.
                    p++;
                    mapCum[p] += above;
                    //Handle extra scores
                    if (mapCum[p] > 510) {
                        mapCum[p] = 510;
                    }
                }
            }
            // Column 0 darkens over 0..255 and column 1 darkens over 256..510. For example, 300
            // gives black in column 0 and grey 210 in column 1.
            foreach (var pair in mapCum) {
                var val = 255 - Math.Min(255, pair.Value);
                bmp.SetPixel(0, pair.Key, Color.FromArgb(255, val, val, val));
                if (pair.Value > 255) {
                    val = 255 - (pair.Value - 255);
                    bmp.SetPixel(1, pair.Key, Color.FromArgb(255, val, val, val));
                }
            }
            // A freshly built bitmap is top-down, so it is rotated to match an inverted track.
            if (IsInverted) {
                InvertBmp();
            }
        }
        /// <summary>
        /// Rebuilds all children for the given map and drops the bitmap so it is regenerated. The
        /// passed result becomes the selected hit and every sibling is unselected. A null result
        /// leaves the track empty.
        /// </summary>
        public void SetBlastResult(BlastResult blast, Qualara.Db.NumId mapId) {
            BlastResult = blast;
            bmp = null;
            zList.Clear();
            if (blast != null) {
                foreach (BlastResult brc in blast.ParentList.Where(b => b.MapId == mapId)) {
                    BlastHspElement bi = new BlastHspElement(logicalScaleY, brc) {IsSelected = brc.IsSelected};
                    bi.LeftClick += ((s, e) => ShowBlastDetails(bi));
                    AddChild(bi, 0);
                    if (brc == blast) {
                        brc.IsSelected = true;
                        selectedHsp = bi;
                    } else {
                        brc.IsSelected = false;
                    }
                }
                if (IsInverted) {
                    InvertElements();
                }
            }
        }

        void ShowBlastDetails(BlastHspElement bhit) {
            SelectHsp(bhit);
            MapStage mapStage = DrawingControl as MapStage;
            if (mapStage != null) {
                // Shows the distribution for the model interval currently visible in the control,
                // placed 20 px right of the clicked hit.
                mapStage.ShowBlastDistribution(bhit.BlastResult, new Interval((int)FromScreenToModelY(0), (int)FromScreenToModelY(DrawingControl.Height)), IsInverted, bhit.ScreenRect.X + 20);
            }
        }

        /// <summary>
        /// Clears selection on every hit element and its result before selecting the given one,
        /// then repaints the control at once.
        /// </summary>
        public void SelectHsp(BlastHspElement sel) {
            foreach (AbstractBaseElement abe in zList) {
                BlastHspElement bi = abe as BlastHspElement;
                if (bi != null) {
                    bi.IsSelected = false;
                    bi.BlastResult.IsSelected = false;
                }
            }
            sel.IsSelected = true;
            sel.BlastResult.IsSelected = true;
            selectedHsp = sel;
            DrawingControl.Refresh();
        }
    }
}
