/*
 * Hosts the HSP elements of one BLAST run track in the collapsible view, with a
 * BlastRunTrackHelper that holds the elements, their levels and the current hit. Init builds
 * elements right away when the model is loaded; otherwise it marks the panel busy, subscribes to
 * LoadedNucRangeChanged and asks the model to load the visible range. RebuildElements turns every
 * HSP that touches the container's range into an element, registers it in zList and hands it to
 * the helper. RenderContents draws each element fully, or as a shadow when the panel is collapsed
 * and the element sits above level 0. The panel also gives the helper its nucleotide scale and
 * receives content-size updates, and it passes hover, click and balloon requests on to the helper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using LandaNor.Balloon;
using log4net.Core;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.Elements.Tracks;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Marker;

namespace Garvanor.Controls.Collapse
{
    /// <summary>
    /// This class contains and manages the Blast Hit SPANs
    /// </summary>
    [SupportedDisplayModes(DisplayMode.FLAT)]
    [HasOverlay(true)]
    [NorveRel.Tracks.TrackType(TrackType.BLAST_RUN_TRACK)]
    public class CollapseBlastRunPanel : CollapsePanel, INucCoordTransformer
    {
        #region Member variables

        /// <summary>
        /// This shelf pitch and offset are handed to the helper; the element layout itself reads
        /// ShelfPitch and ShelfTopOffset from the panel.
        /// </summary>
        private const int SHELF_PITCH = 11;
        private const int SHELF_OFFSET = 3;
        internal BlastRunTrackModel BlastModel;
        internal readonly BlastRunTrackHelper<CollapseBlastHspElement> Helper;
        /// <summary>
        /// The default, minimum and maximum shelf pitch are passed to the height controller in the
        /// constructor.
        /// </summary>
        int DEFAULT_BLAST_RUN_SHELF_PITCH = 8;
        int MIN_SHELF_PITCH = 4;
        int MAX_SHELF_PITCH = 16;
        internal readonly Brush HighlightBrush;
        /// <summary>
        /// Set while a load that Init started is pending; RenderBusyRange draws the busy overlay
        /// only while it is true.
        /// </summary>
        bool busy;
        /// <summary>
        /// The highest content size reported through UpdateContentSize; it never goes down.
        /// </summary>
        int maxLevel;

        #endregion

        #region constructor
        /// <summary>
        /// Creates a new instance of the <see cref="CollapseBlastRunPanel"/> class.
        /// </summary>
        public CollapseBlastRunPanel(BlastRunTrackModel blastModel, CollapseContainerControl parentContainer)
            : base(blastModel, parentContainer)
        {
            BlastModel = blastModel;
            Name = blastModel.Name;

            // The panel passes itself to the helper together with the visible-element limits from
            // BlastRunTrack and this panel's shelf constants.
            Helper = new BlastRunTrackHelper<CollapseBlastHspElement>(this, blastModel, BlastRunTrack.MIN_VISIBLE_ELEMENTS,
                BlastRunTrack.MAX_VISIBLE_ELEMENTS, SHELF_OFFSET, SHELF_PITCH);
            Helper.UpdateStatusHost(parentContainer);
            HighlightBrush = new SolidBrush(BlastRunTrack.HIGHLIGHT_COLOR);

            busy = false;
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties
            {
                ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(DEFAULT_BLAST_RUN_SHELF_PITCH, MIN_SHELF_PITCH, MAX_SHELF_PITCH),
            });

            // BlastModel is already set above, so Init either builds the elements or starts
            // loading them.
            Init(blastModel);
        }
        #endregion // constructor

        #region public Methods

        /// <summary>
        /// used to create the balloon for the object under the mouse location
        /// </summary>
        /// <param name="mouseLocation"></param>
        /// <param name="balloon"></param>
        /// <returns></returns>
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            if (BlastModel != null)
            {
                CollapseBlastHspElement element = ElementUnderMouse as CollapseBlastHspElement;
                if (element != null)
                { 
                    BlastAlignedSequence alignedSeqModel = null;
                    // The aligned sequence is looked up only when the element belongs to a hit.
                    if (element.Hit != null)
                        alignedSeqModel = Helper.GetAlignedSequence(element.Hit);

                    return BlastModel.CreateBalloon(mouseLocation, new BlastBalloonDto
                    {
                        Title = Name,
                        BlastHit = element.Hit,
                        BlastHspBase = element.Hsp,
                        BlastAlignedSequence = alignedSeqModel,
                    }, balloon);
                }
            }
            // The base balloon is used when the mouse is not over an HSP element.
            return base.CreateBalloon(mouseLocation, balloon);
        }

        public bool Init(BlastRunTrackModel model)
        {
            // A null argument keeps the model that is already assigned.
            if (model != null)
                BlastModel = model;

            if (BlastModel.IsLoaded)
                RebuildElements();
            else if (BlastModel != null)
            {
                // The panel is marked busy and old elements are dropped so nothing stale is shown
                // while the load runs.
                busy = true;
                zList.Clear();

                BlastModel.LoadedNucRangeChanged += model_LoadedNucRangeChanged;
                // The handler is removed when the container is disposed, so the model stops
                // calling into this panel.
                ParentContainer.Disposed += (s, e) => BlastModel.LoadedNucRangeChanged -= model_LoadedNucRangeChanged;

                // Asking for the current range starts the load; its completion raises
                // LoadedNucRangeChanged, which rebuilds the elements.
                BlastModel.UpdateNucRange(SeqRange);
            }
            else return false;

            // When the style sets a background colour, it is applied at alpha 180 out of 255.
            if (BlastModel.Style != null)
                if (!BlastModel.Style.BackColor.IsEmpty)
                    BackgroundBrush = new SolidBrush(
                        Color.FromArgb(180, BlastModel.Style.BackColor));

            return true;
        }

        public override void RenderBusyRange(ColPanelPaintRequest e)
        {
            if (busy)
            {
                // The busy overlay covers the container's whole sequence range.
                RenderBusyRange(e.Graphics, ParentContainer.SeqRange);
            }
        }
        #endregion

        #region private Methods
        void model_LoadedNucRangeChanged(object sender, EventArgs e)
        {
            // The busy flag is cleared only after the elements exist, so the overlay stays until
            // they can be drawn.
            RebuildElements();
            busy = false;
        }
        #endregion

        #region CollapsePanel implementation

        protected override ArrangeElementsResult ArrangeElements()
        {
            // The helper is made to compute levels again, and the result always reports one level
            // at the current ExpandedHeight; height growth arrives through UpdateContentSize
            // instead.
            Helper.ForceReLevel();
            return new ArrangeElementsResult(false, ShelfTopOffset, ExpandedHeight, numberOfLevels: 1);
        }

        #endregion // CollapsePanel implementation

        #region INucCoordTransformer

        public int FromScreenToNuc(int screenCoord)
        {
            // Screen-to-nucleotide conversion is delegated to the container.
            return ParentContainer.FromLocalXtoModel(screenCoord);
        }

        public bool IsInverted => false;

        public float GetScale()
        {
            // The scale is the container's pixels per nucleotide, as a float.
            return (float)ParentContainer.PixPerNuc;
        }

        public void UpdateContentSize(int newSize)
        {
            // The height only grows: with maxLevel 4, a newSize of 3 is ignored, while 6 sets
            // maxLevel to 6 and recomputes the panel heights.
            if (maxLevel >= newSize)
                return;
            maxLevel = newSize;
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties
            {
                MaxNumberOfLevels = maxLevel,
            });
        }
        #endregion // INucCoordTransformer

        public override void RenderContents(ColPanelPaintRequest args)
        {
            // The label and the busy overlay are drawn before the empty check, so they appear even
            // when there are no elements.
            args.Graphics.DrawString(LabelText, Globals.FontRuler, Brushes.Gray, 0, 0);
            RenderBusyRange(args);

            if (Helper.IsEmpty)
                return;

            // The helper picks the elements inside the screen rectangle and the visible nucleotide
            // range, and it may return null.
            var elements = Helper.GetElementsToRender(ScreenRect, args.FirstVisibleNuc, args.LastVisibleNuc);
            if (elements != null)
            {
                foreach (var blastElement in elements)
                {
                    // Elements with Level2 0 are always drawn in full; when the panel is
                    // collapsed, Level2 1 and above are drawn only as shadows.
                    if (!IsCollapsed || !(blastElement.Level2 >= 1))
                        blastElement.Render(args);
                    else
                        blastElement.RenderShadow(args); 
                }
            }
        }

        public override void SequenceChangedHandler(object sender, EventArgs e)
        {
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e)
        {
            // The elements are rebuilt for the new range, and the whole container is repainted.
            RebuildElements();
            ParentContainer.Invalidate();
        }

        #region element logic
        private void RebuildElements()
        {
            if (BlastModel == null)
                return;

            var range = ParentContainer.SeqRange;
            IList<BlastHit> hits;
            // Hits are read and colours calculated under the model's SyncRoot; this happens before
            // the elements below are built, because each element reads the direction colours when
            // it is constructed.
            lock (BlastModel.SyncRoot)
            {
                hits = BlastModel.Hits;
                BlastModel.CalculateColors();
            }
            if (hits != null)
            {
                // zList is emptied first because every element is registered in it again as it is
                // created.
                zList.Clear();
                // Each HSP is paired with its own hit, and only spans touching the range are kept:
                // a hit with three HSPs, one of them outside the range, yields two elements. The
                // query runs lazily while SetElements enumerates it.
                Helper.SetElements(
                    hits
                        .SelectMany(hit => hit.Hsps, (hit, hsp) => new { hit, hsp })
                        .Where(a => a.hsp.GenomeSpan.Touches(range))
                        .Select(a => CreateCollapseBlastHspElement(a.hsp, a.hit)),
                    true);
            }
        }

        private CollapseBlastHspElement CreateCollapseBlastHspElement(BlastHspBase hsp, BlastHit set)
        {
            var element = new CollapseBlastHspElement(this, hsp, set);
            // Each element is added to zList as soon as it is created, during the helper's
            // enumeration.
            zList.AddElement(element, 1, this);
            return element;
        }

        #endregion

        #region mouse handling
        protected override T FindElementUnderMouse<T>(Point mouseLocation)
        {
            if (Helper.IsEmpty)
                return default(T);

            // Returns the first on-screen element whose IsHit accepts the point; the as-cast gives
            // null when it is not a T.
            return Helper.GetElementsOnScreen().FirstOrDefault(e => e.IsHit(mouseLocation)) as T;
        }

        /// <summary>
        /// Highlights the blast element under the mouse and
        /// invalidates the whole panel instead of just a small portion.
        /// </summary>
        protected override void OnElementMouseOver(MouseEventArgs e, ColBaseElement element)
        {
            var blastElement = element as CollapseBlastHspElement;
            if (blastElement != null)
            {
                blastElement.IsHighlighted = true;
                // Hovering over an HSP shows the hand cursor, and any other element restores the
                // default cursor.
                ParentContainer.Cursor = Cursors.Hand;
                Helper.UpdateCurrentHit(blastElement.Hit, blastElement.Hsp);
                Invalidate();
            }
            else
                ParentContainer.Cursor = Cursors.Default;
        }

        protected override bool RemoveElementHighlight()
        {
            var blastElement = (ElementUnderMouse as CollapseBlastHspElement);
            bool wasHighlighted = base.RemoveElementHighlight();
            if (blastElement != null)
                if (Helper != null && Helper.ClearCurrentHit(blastElement.Hit))
                {
                    ParentContainer.Cursor = Cursors.Default;
                    Invalidate();
                }
            return wasHighlighted;
        }

        protected override void OnElementClick(CollapseMouseEventArgs e, ColBaseElement clickedElement)
        {
            // Only left clicks open the hit details.
            if (e.Button != MouseButtons.Left)
                return;

            var blastElement = ElementUnderMouse as CollapseBlastHspElement;
            if (blastElement != null)
            {
                // The details are shown for the hovered element's hit and HSP against the
                // container's map item.
                Helper.ShowHitDetails(blastElement.Hit,
                    blastElement.Hsp, ParentContainer.MapModel.MapItem, ParentContainer, true);
            }
        }

        /// <summary>
        /// If our BlastRun is highlighted, front an entire BlastRun to a particular map, we need to call this function to 
        /// update all the BlastElements in all maps
        /// </summary>
        public void InvalidateAll()
        {
            // There is a chance that the panel was removed from the container.
            // In that case we need this check to avoid a NullReferenceException
            if (ParentContainer != null)
                ParentContainer.Invalidate(ScreenRect.SafeRectH());
        }
        #endregion // mouse handling
    }
}
