/*
 * Draws a vertical track of QTL mappings as bars that are spread across side-by-side columns,
 * called levels, by a LevelDistributor. DoCreateLowResElements builds one QtlElement per mapping.
 * AddChild and RemoveChild keep a per-QTL index of those elements, so model visibility events and
 * highlight-manager events reach every element of a QTL. Label, visibility and filter changes only
 * set NeedsRelevelling. RenderContents does the actual repacking lazily, and also repacks when the
 * level pitch changes because QTL names were switched on or off. Handlers attached during
 * construction and element creation are detached again in AfterPlateClosed and Dispose.
 */
using Qualara;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.QtlModels;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using TorleNex.Menu;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Forms;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks {
    using Balloon = LandaNor.Balloon.Balloon;
    [SupportedDisplayModes(new[] { DisplayMode.STACKED })]
    [DefaultWidth(DEFAULT_WIDTH)]
    public class QtlTrack : ScrollableTrack, IShowHideQtl {

        private readonly QtlTrackModel qtlTrackModel;
        public const int DEFAULT_WIDTH = 40;
        // Column spacing when QTL names are drawn; GetLevelPitch picks this or
        // LEVEL_PITCH_NO_LABEL from QtlElement.ShowName.
        public const int LEVEL_PITCH_LABELLED = 20;
        public const int LEVEL_PITCH_NO_LABEL = 10;
        // Fallback content width used when the distributor's LastLevel is zero, for instance when
        // no mapping was placed.
        private const int CONTENT_WIDTH = 10;

        // Element under the pointer, assigned from outside this class; while it is set,
        // CreateBalloon describes this QTL instead of the track.
        public QtlElement HitElement;
        // Pitch used for the last repack; it starts at 0, so the first render that gets past the
        // loaded and no-data checks always repacks.
        int lastLevelPitch = 0;
        bool currentlyInverted;
        // Set by label, visibility and filter changes; RenderContents repacks once and then clears
        // it.
        public bool NeedsRelevelling;

        // Maps a QTL id to all of its elements, one per mapping, so a change to one QTL can reach
        // each of its bars.
        readonly MultiDictionary<Qualara.Db.NumId, QtlElement> qtlElements = new MultiDictionary<Qualara.Db.NumId, QtlElement>();
        readonly IItemHighlightManager itemHighlightManager;

        // Subscribes to the model's visibility event at once. The highlight manager may come back
        // null, and every use of it checks for that.
        public QtlTrack(RectangleF rect, QtlTrackModel mod) : base(rect) {
            qtlTrackModel = mod;
            qtlTrackModel.QtlVisibilityChanged += qtlTrackModel_qtlVisibilityChanged;
            Model = mod;
            Name = mod.Name;
            itemHighlightManager = IoC.Hades.Get<IItemHighlightManager>();
            SetLabelWidth();
        }

        // Hides the base SetLabelWidth so the track also listens for label changes, which update
        // the label width and request a repack.
        private void SetLabelWidth() {
            Model.LabelChanged += OnLabelChanged;
            base.SetLabelWidth();
        }

        void OnLabelChanged(object sender, EventArgs e) {
            UpdateLabelTrackWidth();
            NeedsRelevelling = true;
        }

        // Element creation is run through DrawingControl.OnUiThread rather than on the calling
        // thread.
        public override void CreateLowResElements() {
            DrawingControl.OnUiThread(DoCreateLowResElements);
        }

        // Every mapping starts visible here; the level comes from the full MaxSpan, as Relevel
        // later packs them.
        public void DoCreateLowResElements() {
            LevelDistributor ld = new LevelDistributor();
            IEnumerable<QtlInfo> sh = null;
            if (itemHighlightManager != null) {
                sh = itemHighlightManager.GetHighlightedItems<QtlInfo>();
                itemHighlightManager.ItemHighlightChanged += highlight_Changed;
            }
            // Mappings are placed in model order using their MaxSpan. X is the level offset plus
            // the label width, e.g. level 2 without names and a 40 px label gives 2*10+3+40 = 63.
            foreach (QtlMappingModel qmm in qtlTrackModel.QtlMapModel.Qtls) {
                qmm.Qtl.IsVisible = true;
                int l = CalculateXforLevel(ld.PlaceInterval(qmm.MaxSpan)) + LabelWidth;
                // Y and height come from MaxSpan, while the pips mark the narrower Span ends; the
                // peak position is null when the mapping has no precise peak.
                QtlElement qe = new QtlElement {
                   // a bp QTL spans its last base too, as genes do
                   RectInParent = new RectangleF(l, FromModelToLocalY(qmm.MaxSpan.Left), QtlElement.CalculateElementThicknessFromLod(qmm.Qtl.AvgLod), (float)(logicalScaleY * (qmm.MaxSpan.Length + (IsBp ? 1 : 0)))),
                   BackBrush = new SolidBrush(QtlTrackModel.GetTraitColor(qmm)),
                   QtlMapping = qmm,
                   LocalStartPipY = FromModelToLocalY(qmm.Span.Left),
                   LocalEndPipY = FromModelToLocalY(qmm.Span.Right),
                   LocalPeakPosY = qmm.PrecisePeakPos == null ? null : FromModelToLocalY((float) qmm.PrecisePeakPos)
                };
                // qe is declared inside the loop body, so each click handler opens the details of
                // its own element.
                qe.LeftClick += (s, e) => ShowQtlDetails(qe);
                AddChild(qe, 0);
                // Restores sticky highlight for mappings already highlighted in the manager,
                // matching on both QTL id and mapping id.
                if (sh != null && sh.Any(item => item.QtlId == qmm.Qtl.QtlId && item.MappingId == qmm.MappingId)) {
                    qe.IsStickyHighlighted = true;
                }
            }
            // Width covers every used level, e.g. LastLevel 3 with names shown gives 3*20 = 60;
            // LastLevel 0 falls back to 10.
            ContentWidth = ld.LastLevel > 0 ? ld.LastLevel * GetLevelPitch() : CONTENT_WIDTH;
            // Creation ignores filtering, so a filtered track is flagged to repack its visible
            // elements on the first render.
            NeedsRelevelling = IsFiltered;
            Invalidate();
        }

        // Looks elements up by QTL id only, so every mapping element of that QTL takes the new
        // state. Items that are not QtlInfo, or ids with no elements, are ignored.
        private void highlight_Changed(object sender, HighlightEventArgs e) {
            QtlInfo lqi = e.Item as QtlInfo;
            IList<QtlElement> lqes;
            if (lqi != null && qtlElements != null && qtlElements.TryGetValue(lqi.QtlId, out lqes)) {
                foreach (QtlElement qe in lqes) {
                    qe.IsStickyHighlighted = e.IsHighlighted;
                }
            }
        }

        // Study details are added only when the mapping has a study id and the model's Studies
        // dictionary holds it. Qualifier links are copied to a new list, or left null when the
        // model has none.
        private void ShowQtlDetails(QtlElement qtl) {
            QtlMoreDetails qmd = new QtlMoreDetails(qtl.QtlMapping);
            if (qmd.StudyId != null && qtlTrackModel.Studies != null) {
                StudyDetails sd = null;
                if (qtlTrackModel.Studies.TryGetValue(qmd.StudyId.Value, out sd)) {
                    qmd.InitializeFromStudyDetails(sd);
                }
            }
            qmd.QualifiersLinks = qtlTrackModel.QualifiersLinks?.ToList();
            QtlDetailsForm.ShowForm(qmd, MainForm.MapStage, Model.MapModel.MapItem, null, DrawingControl);
        }

        // Level 2 gives 2*10+3 = 23 px without names and 2*20+3 = 43 px with names; callers add
        // the label width.
        public static int CalculateXforLevel(int level) {
            return (level * GetLevelPitch()) + 3;
        }

        // Each QTL element mirrors itself within the current track height.
        protected override void InvertElements() {
            foreach (QtlElement qte in zList.OfType<QtlElement>()) {
                qte.Invert(Height);
            }
        }

        // With no model or no element under the pointer, falls back to the base track balloon.
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null) {
            if (qtlTrackModel != null && HitElement != null)
            {
                return qtlTrackModel.CreateBalloon(mouseLocation, new QtlBalloonDto(Name, HitElement.QtlMapping) {QtlBrush = HitElement.BackBrush, IsVertical = true, IsInverted = IsInverted}, balloon);
            }
            return base.CreateBalloon(mouseLocation, balloon);
        }

        /// <summary>
        /// Move all the QTL graphics after removing some levels.
        /// </summary>
        public void Relevel() {
            // Unlike creation, only visible elements are packed, and the longest MaxSpan goes
            // first, so hidden QTLs free their columns. Only X changes; Y and height stay as
            // created.
            LevelDistributor ld = new LevelDistributor();
            foreach (QtlElement qe in zList.OfType<QtlElement>().Where(q => q.IsVisible).OrderBy(q => -q.QtlMapping.MaxSpan.Length)) {
                int level = ld.PlaceInterval(qe.QtlMapping.MaxSpan);
                qe.X = CalculateXforLevel(level) + LabelWidth;
            }
        }

        protected override void RenderContents(PaintEventArgs args) {
            Graphics g = args.Graphics;
            // When the model is not loaded, a construction rectangle is drawn; when there are no
            // elements, a no-data text is drawn. Both cases return after drawing the label.
            g.Clear(BackgroundColor);

            if (!Model.IsLoaded) {
                g.FillConstructionRectangle(ScreenRect);
                RenderLabel(g, BackgroundColor);
                return;
            }

            if (qtlElements.Count == 0) {
                RenderNoDataLabel(g);
                RenderLabel(g, BackgroundColor);
                return;
            }

            // Repacks before drawing so elements hidden since the last paint no longer hold a
            // column.
            if (NeedsRelevelling) {
                Relevel();
                NeedsRelevelling = false;
            }

            if (IsFiltered) {
                g.DrawString(STR_FILTERED, Globals.FontTrack, Globals.HINT_BRUSH, Math.Max(0, VisibleScreenRect.X), Math.Max(14, VisibleScreenRect.Y));
            }
            int levelPitch = GetLevelPitch();
            // Switching QtlElement.ShowName changes the pitch between 10 and 20 px, so the
            // elements are repacked at the new spacing.
            if (lastLevelPitch != levelPitch) {
                lastLevelPitch = levelPitch;
                Relevel();
            }
            // While scrolling, only the newly exposed strip, across the full control height, is
            // tested; otherwise the inner rectangle is used. With names shown, the test area
            // widens by 30 px on each side.
            Rectangle visibleRect = currentScrollRenderInfo == null ? InnerRect : new Rectangle(currentScrollRenderInfo.NewClipRectangle.X, 0, currentScrollRenderInfo.NewClipRectangle.Width, DrawingControl.Height);
            if (QtlElement.ShowName) {
                visibleRect.Inflate(30,0);
            }

            QtlTrackModel mod = Model as QtlTrackModel;
            if (mod != null) {
                // Without a MapStage colour set, each element renders itself. Otherwise bars are
                // drawn here with brushes and pens borrowed from the set, valid only inside the
                // using block.
                var colorSetGdi = (DrawingControl as MapStage)?.MarkerColorSet;
                if (colorSetGdi == null) {
                    foreach (QtlElement qte in zList.OfType<QtlElement>()) {
                        if (mod.IsQtlVisible(qte.QtlMapping.Qtl)) {
                            qte.RenderIfOnScreen(args, visibleRect);
                        }
                    }
                } else {
                    using (var hardAssets = colorSetGdi.BorrowAssets()) {
                        foreach (QtlElement qe in zList.OfType<QtlElement>()) {
                            Rectangle qr = qe.ScreenRect;
                            QtlMappingModel qmm = qe.QtlMapping;
                            if (mod.IsQtlVisible(qmm.Qtl) && qr.IntersectsWith(visibleRect)) {
                                Rectangle sr = qr.SafeRectV();
                                // Bars 3 px tall or less get a peak rectangle of exactly 3 px, so
                                // very short spans still show a peak area.
                                Rectangle peakrect = sr.Height <= 3 ? new Rectangle(sr.X, sr.Y, sr.Width, 3) : sr;
                                bool highlighted = qe.IsAnyHighlighted;
                                // Highlighting replaces the trait colour, and the outline is
                                // always a darker shade of whichever fill is used.
                                var fillBrush = highlighted ? Globals.QTL_HIGHLIGHT_BRUSH : colorSetGdi.GetSolidBrush(hardAssets, QtlTrackModel.GetTraitColor(qmm));
                                var edgeColor = fillBrush.BrushColor().DarkerColor();
                                var edgePen = colorSetGdi.GetThinPen(hardAssets, edgeColor);
                                g.RenderQtl(qr, peakrect, true, qe.IsInverted, qmm, fillBrush, edgePen, highlighted, IsBp);
                                if (QtlElement.ShowName) {
                                    // The name runs vertically, 6 px right of the bar's left edge,
                                    // centred on the peak rectangle.
                                    g.DrawVerticalStringCentered(qmm.Qtl.QtlName, QtlElement.QTL_NAME_FONT, QtlElement.NAME_BRUSH, peakrect.X + 6, peakrect.Y + (peakrect.Height / 2));
                                }
                            }
                        }
                    }
                }
            }
            // The label is drawn last so it sits over the bars.
            RenderLabel(g, BackgroundColor);
        }

        // Every QtlElement added as a child is also indexed by its QTL id, keeping the visibility
        // and highlight lookups in step with the child list.
        public override void AddChild(AbstractBaseElement child, int zIndex) {
            base.AddChild(child, zIndex);
            QtlElement qe = child as QtlElement;
            if (qe != null) {
                qtlElements.Add(qe.QtlMapping.Qtl.QtlId, qe);
            }
        }

        // Removes the element from the QTL index as well, so later events no longer touch it.
        public override void RemoveChild(AbstractBaseElement childToRemove) {
            base.RemoveChild(childToRemove);
            QtlElement qe = childToRemove as QtlElement;
            if (qe != null) {
                qtlElements.Remove(qe.QtlMapping.Qtl.QtlId, qe);
            }
        }

        public override bool IsInverted {
            get { return base.IsInverted; }
            set {
                if (base.IsInverted != value) {
                    currentlyInverted = !value;
                }
                base.IsInverted = value;
            }
        }

        // Base-pair maps add one unit to the bar height so the last base is included.
        public bool IsBp => Model.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU;

        // Shared by all QTL tracks, since it depends only on the static QtlElement.ShowName.
        public static int GetLevelPitch() {
            if (QtlElement.ShowName) {
                return LEVEL_PITCH_LABELLED;
            } else {
                return LEVEL_PITCH_NO_LABEL;
            }
        }

        // Applies the new visibility to every element of each changed QTL and stores the filter
        // state. The repack is deferred to the next render, which Invalidate requests.
        void qtlTrackModel_qtlVisibilityChanged(object sender, QtlListEventArgs e) {
            foreach (QtlVisibilityInfo qvi in e.ChangedQtls) {
                IList<QtlElement> qesOfOneQtl;
                if (qtlElements.TryGetValue(qvi.QtlId, out qesOfOneQtl)) {
                    foreach (QtlElement qe in qesOfOneQtl) {
                        qe.IsVisible = qvi.IsVisible;
                    }
                }
            }
            IsFiltered = e.IsFiltered;
            NeedsRelevelling = true;
            Invalidate();
        }

        // Stored on the model, not on the track.
        public bool IsFiltered {
            get { return Model.IsFiltered; }
            set {  Model.IsFiltered = value; }
        }

        // Only forwards to the model; the element change then arrives through the model's
        // visibility event.
        public void ShowHideQtl(QtlModel qtl, bool toShow) {
            if (qtlTrackModel != null) {
                qtlTrackModel.ShowHideQtl(qtl, toShow);
            }
        }

        public void ShowOnlyTheseQtls(IEnumerable<Qualara.Db.NumId> qtlIds) {
            if (qtlTrackModel != null) {
                qtlTrackModel.ShowOnlyTheseQtls(qtlIds);
            }
        }

        public bool IsQtlVisible(QtlModel qtl) {
            return qtlTrackModel.IsQtlVisible(qtl);
        }

        // Detaches the model events attached in the constructor and SetLabelWidth.
        protected internal override void AfterPlateClosed(Plate parentPlate) {
            if (qtlTrackModel != null) {
                qtlTrackModel.QtlVisibilityChanged -= qtlTrackModel_qtlVisibilityChanged;
            }
            if (Model != null) {
                Model.LabelChanged -= OnLabelChanged;
            }
        }

        // Detaches the highlight handler that DoCreateLowResElements attached.
        public override void Dispose() {
            if (itemHighlightManager != null) {
                itemHighlightManager.ItemHighlightChanged -= highlight_Changed;
            }
            base.Dispose();
        }

        // Starts from the base items, or an empty list if there are none, and adds QTL items only
        // when the parent is a Plate with a context menu.
        public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint) {
            var items = base.GetMenuItems(mouseScreenPoint)?.CastList<ICrsMenuItem>() ?? new List<ICrsMenuItem>();
            Plate plate = Parent as Plate;
            if (plate != null && plate.QualaraContextMenu != null) {
                items.AddRange(plate.QualaraContextMenu.GetQtlMenuItems(Model as QtlTrackModel, this));
            }
            return items;
        }
    }
}
