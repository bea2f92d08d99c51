/*
 * Shows one lane element for each translated SNP lane and turns mouse input into SNP selection on
 * a SnpTranslationModel. Init must run first: it stores the model, the owning SnpTranslationForm
 * and the annotation track models, and it creates Elements, keyed by lane id. Lanes are added or
 * removed one at a time, and ArrangeLanes stacks them and sets the control height. Mouse movement
 * highlights exons and shows a position balloon through the form. Clicks and the public SelectSnp
 * both go through one private SelectSnp, which updates the model and raises SnpClicked. A
 * right-click menu opens an assay design dialog for the SNP nearest the click.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.SnpModels;
using LandaNor.Balloon;
using Garvanor.Elements.SnpTranslation;
using Garvanor.Forms;
using Garvanor.Tracks.Annot;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.NGS {

    public partial class SnpTranSnpControl : UserControl {

        private IList<AnnotTrackModel> annotTrackModels;

        /// <summary>
        /// Key: LaneId
        /// </summary>
        public LinkedDictionary<NumId, SnpTranSnpLaneElement> Elements {get;private set;}

        private SnpTranslationForm form;
        private SnpTranslationModel model;

        public SnpTranSnpControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Prepare control to show snp-s
        /// </summary>
        /// <param name="model"></param>
        /// <param name="form"></param>
        /// <param name="annotTrackModels"></param>
        public void Init(SnpTranslationModel model, SnpTranslationForm form, IList<AnnotTrackModel> annotTrackModels) {
            this.model = model;
            this.form = form;
            Elements = new LinkedDictionary<NumId, SnpTranSnpLaneElement>();
            Height = 10; //default height
            this.annotTrackModels = annotTrackModels;
        }

        /// <summary>
        /// Stacks the lanes in the given order, each BarH tall, and skips ids with no lane. For
        /// example, with three ids of which two exist and BarH 20, the lanes get Y 0 and 20 and
        /// Height becomes 40.
        /// </summary>
        public void ArrangeLanes(IList<NumId> orderedLaneIds) {
            int y = 0;
            foreach (var id in orderedLaneIds) {
                if (Elements.TryGetValue(id, out var lane)) {
                    lane.Y = y;
                    y += SnpTranSnpLaneElement.BarH;
                }
            }
            Height = y;
        }

        /// <summary>
        /// Add a lane for this translation
        /// </summary>
        /// <param name="laneModel"></param>
        public void AddLane(TranslatedSnpLaneModel laneModel) {
            // The lane spans the control's current width; SizeChanged keeps that width in step
            // afterwards.
            SnpTranSnpLaneElement panel = new SnpTranSnpLaneElement(laneModel, new Rectangle(0, 0, Width, SnpTranSnpLaneElement.BarH));
            // Adding a lane id that already exists replaces the element for it. The new lane has Y
            // 0 until ArrangeLanes positions it.
            Elements[laneModel.LaneId] = panel;

            //first available selection
            if (model.SelectedLane==null) {
                model.SelectedLane = laneModel;
            }
        }

        public void RemoveLane(NumId laneId) {
            // Other lanes keep their Y and Height stays unchanged until ArrangeLanes runs again.
            Elements.Remove(laneId);
        }

        private void SnpTranSnpControl_Paint(object sender, PaintEventArgs e) {

            //update panels with current values
            if (Elements != null && Elements.Any()) {
                Elements.Values.ForEach(p => p.Render(e));
            } else {
                e.Graphics.DrawString("SNPs",Globals.FontTrack,Brushes.Gray,2,2);
            }
        }

        #region Interactions

        /// <summary>
        /// Fires when a snp is found near a click
        /// </summary>
        public event EventHandler<SnpClickedEventArgs> SnpClicked;

        private void SnpTranSnpControl_SizeChanged(object sender, EventArgs e) {
            if (Elements != null) {
                foreach (var panel in Elements.Values) {
                    // Keeps each lane as wide as the control so hit tests and screen-to-model
                    // conversion match the new size.
                    panel.RectInParent.Width = Width;
                }
            }
            Invalidate();
        }

        private void SnpTranSnpControl_MouseMove(object sender, MouseEventArgs e) {

            foreach (var panel in Elements.Values) {
                // The first lane under the pointer decides the outcome; the loop returns only when
                // a SNP is shown.
                if (panel.IsHit(e.Location)) {
                    
                    //remember panel under mouse to draw whole-width nucleotide sequence
                    model.PanelUnderMouse = panel;
                    Invalidate();

                    var pos = panel.FromScreenToModel(e.X);
                    // Looks for a SNP within a tolerance of 10 around the model position under the
                    // pointer.
                    var snp = panel.NearestSnp(pos, 10);
                    // The exon test uses the pointer position, while the highlight and balloon use
                    // the found SNP's position.
                    if (model.SelectedAnnot != null && model.SelectedAnnot.Exons.Any(ex => ex.Contains(pos)) && snp.IsValid) {
                        //pointer hand over exons to suggest pos selection
                        Cursor.Current = Cursors.Hand;

                        model.HighlightExonByPos(snp.Pos);

                        // The balloon is built at (-20, -20) and then placed 20 pixels right of
                        // and below the pointer by the form.
                        Balloon balloon = BalloonExtensions.CreateMessageBalloon(new Point(-20,-20), new MessageBalloonDto { 
                            Message = $"POS : {snp.Pos1:N0}",
                            NoShift = true, 
                            Font = new Font(FontFamily.GenericMonospace.Name, 8)
                        }, null);
                        //right and bottom of mouse pointer
                        UpdateBalloon(balloon, new Point(e.Location.X + 20, e.Location.Y + 20));
                        return;
                    }
                }
            }
            // Reached when no lane yields a SNP over an exon: this clears the balloon and passes
            // -1 to remove the exon highlight. PanelUnderMouse stays set until MouseLeave.
            UpdateBalloon();
            model.HighlightExonByPos(-1);
        }

        private void SnpTranSnpControl_MouseLeave(object sender, EventArgs e) {
            UpdateBalloon();
            model.HighlightExonByPos(-1);
            model.PanelUnderMouse = null;
            Invalidate();
        }

        private void UpdateBalloon(Balloon balloon = null, Point location = default(Point)) {
            form.UpdateSnpTranSnpControlBalloon(balloon, location);
        }

        /// <summary>
        /// Find snp near point p
        /// </summary>
        /// <param name="p"></param>
        private SnpModel NearestSnp(Point p, out SnpTranSnpLaneElement panel) {
            foreach (var pan in Elements.Values) {
                if (pan.IsHit(p)) {
                    var pos = pan.FromScreenToModel(p.X);
                    panel = pan;
                    // Uses the same tolerance of 10 as MouseMove.
                    return pan.NearestSnp(pos, 10);
                }
            }
            panel = null;
            // When no lane is hit, returns a SnpModel built with -1 and sets panel to null.
            return new SnpModel(-1);
        }

        private void SnpTranSnpControl_MouseClick(object sender, MouseEventArgs e) {
            SnpTranSnpLaneElement panel;
            var snp = NearestSnp(e.Location, out panel);
            // A click on a lane switches to that lane even if no SNP is near the click.
            if (panel != null) {
                SelectSnp(snp, panel);
            }
        }

        public void SelectSnp(int nucPos, NumId laneId, int tolerance) {
            // Invalid lane ids and ids with no lane element are ignored.
            if (laneId.IsValid) {
                var snpPanel = Elements.Values.FirstOrDefault(pan => pan.LaneId == laneId);
                if (snpPanel != null) {
                    var snp = snpPanel.NearestSnp(nucPos, tolerance);
                    SelectSnp(snp, snpPanel);
                }
            }
        }

        private void SelectSnp(SnpModel snp, SnpTranSnpLaneElement snpPanel) {
            // The lane is switched before the exon check, so selecting a lane does not depend on
            // finding a SNP.
            if (model.SelectedLaneId != snpPanel.SnpTranLaneModel.LaneId) {
                model.SelectedLane = snpPanel.SnpTranLaneModel;
            }

            // A SNP is selected only when it lies inside an exon of the selected annotation.
            if (snp.IsValid && model.SelectedAnnot != null && model.SelectedAnnot.Exons.Any(ex => ex.Contains(snp.Pos))) {

                //switch off in case snp is at intron/exon boundary and is selected
                form.HideAllelesSwitchers();

                // The alleles switchers are hidden before the model selects the SNP.
                model.SelectSnp(snpPanel, snp.Pos);

                //raise click event
                SnpClicked?.Invoke(this, new SnpClickedEventArgs(snp.Pos, snpPanel.LaneId));

                Invalidate();
            }
        }

        #endregion

        #region Right click menu

        private void SnpTranSnpControl_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                //remember position of right click for later
                rightClick = e.Location;
                Point p = this.PointToScreen(e.Location);
                //move left to prevent off-screen display
                if (p.X + 100 > Width) {
                    p.Offset(-100, 0);
                }

                contextMenuStrip1.Show(p);
            }           
        }

        /// <summary>
        /// Right-click location in client coordinates; MouseDown sets it and the menu item uses it
        /// after the menu closes.
        /// </summary>
        private Point rightClick;

        private void designSNPAssayToolStripMenuItem_Click(object sender, EventArgs e) {
            SnpTranSnpLaneElement panel;
            var snp = NearestSnp(rightClick, out panel);
            if (snp.IsValid) {
                //select snp where right clicked
                model.SelectSnp(panel, snp.Pos);
                Invalidate();
                // The dialog receives the name of the model's PanelWithSelectedSnp, which the line
                // above has just set, along with the genome DNA id and the annotation track
                // models.
                var frm = new ExportSnpAssaysForm(snp.Pos,
                    model.PanelWithSelectedSnp.Name,
                    form.ChromModel.GenomeDnaId,
                    annotTrackModels,
                    null,
                    null);
                frm.ShowDialog();
            }
        }
        #endregion

    }
 
}
