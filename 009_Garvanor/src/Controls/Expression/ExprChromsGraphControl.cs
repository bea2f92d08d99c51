/*
 * A WinForms pan-zoom control that lays out one ExprChromElement per chromosome in Model, side by
 * side, and scales them vertically so the longest chromosome fills the control height.
 * CreateChromElements must run after Model is set. It sets PixPerNuc first and then calls
 * CalcMinMax, whose per-lane sums depend on that scale. The global expression min and max are
 * cached in nullable fields, and their properties compute them on first use. Mouse handlers
 * hit-test the chromosome elements to show a hand cursor and, on click, open that chromosome's map
 * with its expression track attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.Expression;
using LandaNor.EngineLib.PanZoom;
using log4net;
using Garvanor.Elements.Expression;
using Garvanor.Tracks;

namespace Garvanor.Controls.Expression {
    public sealed class ExprChromsGraphControl : PanZoomControl {
        private const int LEFT_PADDING = 10;
        private const int TOP_PADDING = 10;
        private const int BOTTOM_PADDING = 10;
        public ExprChromsModel Model; 
        public float PixPerNuc;
        /// <summary>
        /// Null means not computed. CalcMinMax resets both to null and leaves them null when no
        /// lane has any gene expression.
        /// </summary>
        private float? globalMaxExpression;
        private float? globalMinExpression;
        private readonly IList<ExprChromElement> chromElements;
        private IContainer components;

        /// <summary>
        /// Computes via CalcMinMax if not cached, and throws QualaraProgrammerException when no
        /// lane holds expression values.
        /// </summary>
        public float GlobalMaxExpression {
            get {
                if(!globalMaxExpression.HasValue) {
                    CalcMinMax();
                }
                if(globalMaxExpression.HasValue) {
                    return globalMaxExpression.Value;
                }
                throw new QualaraProgrammerException("Global max is not calculated");
            }
        }

        public float GlobalMinExpression {
            get {
                if(!globalMinExpression.HasValue) {
                    CalcMinMax();
                }
                if(globalMinExpression.HasValue) {
                    return globalMinExpression.Value;
                }
                throw new QualaraProgrammerException("Global min is not calculated");
            }
        }

        public ExprChromsGraphControl() {
            chromElements = new List<ExprChromElement>();
            BackColor = Color.LightGray;
            isRootDragAllowed = false;
            InitializeComponent();
        }

        public void CreateChromElements() {
            chromElements.Clear();
            // With no chromosomes, the existing root children and Width are left as they were.
            if(Model.Chroms.Count > 0) {
                var x = LEFT_PADDING;
                rootElement.ClearAllElements();
                var maxChromLength = Model.Chroms.Max(c => c.Value.Length);
                if(maxChromLength > 0) {
                    // For example, a Height of 476 and a longest chromosome of 238000 give 0.002
                    // px per nucleotide. If the maximum length is 0, the previous scale is kept.
                    PixPerNuc = Height / (float) maxChromLength;
                }
                // Must follow the PixPerNuc assignment, because CalcMinMax groups gene starts by
                // their scaled pixel position.
                CalcMinMax();
                foreach(var chrom in Model.Chroms.Values) {
                    // Each element starts at the running x, and x then advances by its Pitch. The
                    // final Width is LEFT_PADDING plus the sum of all pitches.
                    var element = new ExprChromElement(chrom, new RectangleF(x, TOP_PADDING, 10, Height - TOP_PADDING - BOTTOM_PADDING));
                    chromElements.Add(element);
                    rootElement.AddChild(element, 0);
                    x += element.Pitch;
                }
                Width = x;
            }
        }

        public void InvalidateBmps() {
            // Marks the cached bitmap of each lane element in the root's z-list as invalid.
            foreach(var laneElement in rootElement.GetZList<ExprChromLaneElement>()) {
                laneElement.InvalidateBmp();
            }
        }

        protected override void Render(PaintEventArgs e) {
            base.Render(e);
            e.Graphics.DrawDisabledRectangle(this);
        }

        /// <summary>
        /// Returns true at the first gene expression entry found in any lane, and false only if
        /// every lane is empty.
        /// </summary>
        public bool HasExpressionValues {
            get {
                foreach(var chrom in Model.Chroms.Values) {
                    foreach(var lane in chrom.LaneModels) {
                        foreach(var ge in lane.GeneExpression) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public void CalcMinMax() {
            globalMaxExpression = null;
            globalMinExpression = null;
            foreach(var chrom in Model.Chroms.Values) {
                foreach(var lane in chrom.LaneModels) {
                    // Sums the expression values of genes whose scaled start falls on the same
                    // pixel. With PixPerNuc 0.002, starts 1000 and 1400 both map to x=2, so their
                    // values add into one sum.
                    var scaledExpressionSums = new QualaraDictionary<int, float>();
                    foreach(var ge in lane.GeneExpression) {
                        // картинка получается как бы слегка перекошенной, но независимость от размеров окна перевешивает это впечатление
                        var x = (int) (ge.Start * PixPerNuc);
                        scaledExpressionSums[x] += ge.ExpressionValue;
                    }
                    if(scaledExpressionSums.Count > 0) {
                        var maxOnLane = float.MinValue;
                        var minOnLane = float.MaxValue;
                        foreach(var sum in scaledExpressionSums.Values) {
                            if(sum > maxOnLane) {
                                maxOnLane = sum;
                            }
                            if(sum < minOnLane) {
                                minOnLane = sum;
                            }
                        }
                        // The global extremes are the largest and smallest of these per-pixel sums
                        // across all lanes, not of the individual gene values.
                        if(!globalMaxExpression.HasValue || globalMaxExpression < maxOnLane) {
                            globalMaxExpression = maxOnLane;
                        }
                        if(!globalMinExpression.HasValue || globalMinExpression > minOnLane) {
                            globalMinExpression = minOnLane;
                        }
                    }
                }
            }
        }

        private void ExprChromsControl_MouseMove(object sender, MouseEventArgs e) {
            // Shows the hand cursor only while the pointer is over one of the chromosome elements.
            if(chromElements.Any(element => element.ScreenRect.Contains(e.Location))) {
                Cursor = Cursors.Hand;
            } else {
                Cursor = Cursors.Default;
            }
        }

        private void ExprChromsControl_MouseLeave(object sender, EventArgs e) {
            Cursor = Cursors.Default;
        }

        private void ExprChromsControl_MouseClick(object sender, MouseEventArgs e) {
            // Only the first element whose screen rectangle contains the click opens a map,
            // because the loop breaks after it.
            foreach(var chromElement in chromElements) {
                if(chromElement.ScreenRect.Contains(e.Location)) {
                    // Opens the map for this chromosome's MapId, with an adapter over the
                    // chromosome model added as an extra track.
                    var message = new ShowMapInfo(new MapItem(chromElement.Model.MapId, null)) {
                        ExtraTracks = { new ExprChromModelAdapter(chromElement.Model) }
                    };
                    MainForm.MapStage.ShowMap(message);
                    break;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // The designer container is released only on an explicit Dispose, not during
            // finalization.
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the default size and font scaling and wires up the move, leave and click handlers
        /// used above.
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ExprChromsGraphControl";
            Size = new Size(938, 476);
            MouseClick += ExprChromsControl_MouseClick;
            MouseLeave += ExprChromsControl_MouseLeave;
            MouseMove += ExprChromsControl_MouseMove;
            ResumeLayout(false);
        }
    }
}
