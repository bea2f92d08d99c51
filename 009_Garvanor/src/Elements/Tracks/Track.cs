/*
 * Base for a vertical plate column that maps map-model coordinates onto screen Y positions and
 * draws a rotated label or a "No Data" marker. Assigning Model derives logicalScaleY from the
 * track height and the map length. Every conversion chains screen to local, by undoing the parent
 * offset, ScaleY and ParentScaleY and then RectInParent.Y, and local to model, by dividing by
 * logicalScaleY and adding MinCoord, or subtracting from MaxCoord when inverted. Subclasses supply
 * low-res elements, inversion, selectable items and zoom regions through virtual hooks. Readiness
 * is signalled by setting IsReady, which raises TrackReady for handlers queued by WhenReady.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.Highlight;
using TorleNex.Menu;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor;
using Garvanor.Elements.Connector;
using Garvanor.Elements.TrackPanels;
using Garvanor.Properties;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
    using Balloon = LandaNor.Balloon.Balloon;
    /// <summary>
    /// A column of data - genes, oligos, etc.
    /// </summary>
    [DefaultWidth(DEFAULT_TRACK_WIDTH)]
    public abstract class Track : SimpleContainerElement, IBalloonEnabled, ICrsContextMenuProvider
    {
        public const int DEFAULT_TRACK_WIDTH = 20;

        /// <summary>
        /// Zoomed pixel height at or above which CanRenderDetails reports that detailed rendering
        /// applies.
        /// </summary>
        public const int TRACK_HIGH_RES_THRESHOLD = 10000;

        public static readonly Brush LABEL_BRUSH = Brushes.Black;
        /// <summary>
        /// Gray at alpha 150, so the extra label text is drawn semi-transparent.
        /// </summary>
        public static readonly Brush LABEL_EXTRA_INFO_BRUSH = new SolidBrush(Color.FromArgb(150, Color.Gray));

        /// <summary>
        /// Connector sets that touch this track; AddConnectorSet skips duplicates and
        /// ReadjustConnectedElements walks the list.
        /// </summary>
        private readonly IList<ConnectorSet> connectorSets;

        /// <summary>
        /// Label column width in pixels, used whenever the placement style is anything other than
        /// None.
        /// </summary>
        private static int DefaultLabelWidth = 15;

        private TrackModel model;

        private bool _isReady;

        /// <summary>
        /// Collects items across SelectItems calls until ClearSelectedItems or Dispose empties it.
        /// </summary>
        protected readonly ICollection<object> SelectedItems;

        private const string NO_DATA = "No Data";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rect"></param>
        protected Track ( RectangleF rect ) : base(rect)
        {
            connectorSets = new List<ConnectorSet>();
            this.HitType = HitTypes.AllHits;
            this.SelectedItems = new LinkedSet<object>();
        }

        public abstract void CreateLowResElements ();

        public TrackModel Model
        {
            get => this.model;
            set
            {
                // A null model is stored without touching logicalScaleY, so the previous scale
                // stays in effect.
                if (value != null)
                {
                    this.logicalScaleY = RectInParent.Height / value.MapModel.Length;
                }

                this.model = value;
            }
        }

        public override void Dispose ()
        {
            // The selection is cleared and the plate notified before the label handler is detached
            // and the base element disposes.
            ClearSelectedItems();

            if (Parent is Plate plate)
            {
                AfterPlateClosed(plate);
            }

            if (this.Model != null)
            {
                // Detaches the handler that SetLabelWidth attached, so label changes no longer
                // reach a disposed track.
                this.Model.LabelChanged -= model_LabelChanged;
            }

            base.Dispose();
        }

        public bool LowResElementsCreated { get; set; }

        public int? OrderNo => this.Model?.OrderNo;

        /// <summary>
        /// Will be set to true when this track is ready to render.
        /// </summary>
        internal bool IsReady
        {
            get => this._isReady;
            set
            {
                // Setting true raises TrackReady every time, even when the flag was already true;
                // setting false raises nothing.
                this._isReady = value;
                if (value)
                {
                    OnTrackReady(new EventArgs());
                }
            }
        }

        /// <summary>
        /// If true, this plate track will map model coordinates so that position 1 is at the bottom of the track.
        /// If not, position 1 will be at the top.
        /// </summary>
        public override bool IsInverted
        {
            get => base.IsInverted;
            set
            {
                // InvertElements runs only on a real change and before the base flag flips, so
                // overrides still see the old orientation.
                if (base.IsInverted != value)
                {
                    InvertElements();
                    base.IsInverted = value;
                }
            }
        }

        protected abstract void InvertElements ();

        internal event TrackReadyHandler TrackReady;

        public int LabelWidth { get; private set; }

        public bool LabelExist { get; private set; }

        /// <summary>
        /// Stays 1 until a non-null Model is assigned.
        /// </summary>
        protected double logicalScaleY = 1;

        /// <summary>
        /// Local units per map unit, before any zoom.
        /// </summary>
        public double LogicalScaleY => logicalScaleY;

        #region Sizes and Coordinates recomputation

        // These functions should be used when a function from the Element class cannot be used because
        // it applies only the parent track offset:
        // but the Track with its label begins after this parent offset - and it creats a bug
        // when description of track moves a track's level to the right.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromScreenToModelY(int screenY)
        {
            return FromScreenToModelY((double) screenY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromScreenToModelY(double screenY)
        {
            float r;

            // Example: with logicalScaleY 0.05 and MinCoord 1, a local Y of 100 gives 100 / 0.05 +
            // 1 = 2001; inverted with MaxCoord 5000, the same point gives 5000 - 2000 = 3000.
            if (!this.IsInverted)
                r = (float) (FromScreenToLocalY(screenY) / this.logicalScaleY + Model.MapModel.MinCoord);
            else
                r = (float) (Model.MapModel.MaxCoord - FromScreenToLocalY(screenY) / this.logicalScaleY);
            // The float result is clamped to Int32.MaxValue / 2 and Int32.MinValue / 2 (about
            // ±1.07 billion), keeping it well inside int range.
            return Math.Max(Math.Min(r, Int32.MaxValue / 2), Int32.MinValue / 2);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromScreenToModelYd(double screenY)
        {
            // Same mapping as the float version, but in double and without clamping.
            if (!this.IsInverted)
                return FromScreenToLocalYd(screenY) / this.logicalScaleY + Model.MapModel.MinCoord;
            else
                return Model.MapModel.MaxCoord - FromScreenToLocalYd(screenY) / this.logicalScaleY;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromModelToScreenY(float modelY)
        {
            // Inverse of FromScreenToModelY; when inverted, the distance is measured down from
            // MaxCoord, so MaxCoord lands at the local top.
            if (!this.IsInverted)
                return FromLocalToScreenY((float) ((modelY - Model.MapModel.MinCoord) * this.logicalScaleY));
            else
                return FromLocalToScreenY((float) ((Model.MapModel.MaxCoord - modelY) * this.logicalScaleY));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromModelToScreenYd(double modelY)
        {
            if (!this.IsInverted)
                return FromLocalToScreenYd((modelY - Model.MapModel.MinCoord) * this.logicalScaleY);
            else
                return FromLocalToScreenYd((Model.MapModel.MaxCoord - modelY) * this.logicalScaleY);
        }

        public virtual float FromScreenToLocalY ( double y )
        {
            // Example: offset 10, ScaleY 2, ParentScaleY 1, RectInParent.Y 20 and screen Y 110
            // give (110 - 10) / 2 / 1 - 20 = 30; FromLocalToScreenY turns 30 back into 2 * 1 * (30
            // + 20) + 10 = 110.
            return (float) ( (y - parentOffset.Y) / ScaleY / ParentScaleY - RectInParent.Y );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual double FromScreenToLocalYd ( double y )
        {
            return (y - parentOffset.Y) / ScaleY / ParentScaleY - RectInParent.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual float FromLocalToScreenY ( float y )
        {
            return ScaleY * ParentScaleY * ( y + RectInParent.Y ) + parentOffset.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual double FromLocalToScreenYd ( double y )
        {
            return ( y + RectInParent.Y ) * ScaleY * ParentScaleY + parentOffset.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromLocalToModelY ( float y )
        {
            // Unlike the screen conversions, these local-to-model helpers ignore IsInverted and
            // always measure from MinCoord.
            return ( float ) ( y / this.logicalScaleY + Model.MapModel.MinCoord );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromModelToLocalY ( float modelY )
        {
            return ( float ) ( ( modelY - Model.MapModel.MinCoord ) * this.logicalScaleY );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromModelToLocalY ( double modelY )
        {
            return ( float ) ( ( modelY - Model.MapModel.MinCoord ) * this.logicalScaleY );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromModelSizeToScreenSize ( float size )
        {
            // Multiplies a model length by logicalScaleY, ScaleY and ParentScaleY to get pixels;
            // FromScreenSizeToModelSizeD divides by the same product.
            return ( float ) ( this.logicalScaleY * ScaleY * ParentScaleY * size );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromScreenSizeToModelSizeD ( int size )
        {
            return size / ( this.logicalScaleY * ScaleY * ParentScaleY );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float FromModelSizeToLocalSize ( float size )
        {
            return ( float ) ( this.logicalScaleY * size );
        }

        #endregion

        public float InvertLocalCoordinate ( float y )
        {
            // Mirrors a local Y within the track height, so 0 becomes Height and Height becomes 0.
            return Height - y;
        }

        /// <summary>
        /// Adds a connector set that connects tracks in this plate
        /// to its set.
        /// </summary>
        /// <param name="cset"></param>
        public void AddConnectorSet ( ConnectorSet cset )
        {
            // Adding a set that is already registered does nothing.
            if ( !connectorSets.Contains(cset) )
            {
                connectorSets.Add(cset);
            }
        }

        /// <summary>
        /// Removes a connector set that connects tracks in this plate.
        /// </summary>
        /// <param name="cset"></param>
        public void RemoveConnectorSet ( ConnectorSet cset )
        {
            connectorSets.Remove(cset);
        }

        protected void ReadjustConnectedElements ( Rectangle sr )
        {
            // Gives the connector ends attached to this track the combined scale and the given
            // rectangle's location: start elements when this is Track1, end elements when this is
            // Track2. A set is tested against Track1 first, and ends that are null are skipped.
            foreach ( ConnectorSet set in this.connectorSets )
            {
                if ( set.Track1 == this )
                {
                    foreach ( ConnectorElement c in set.Elements.OfType<ConnectorElement>() )
                    {
                        AbstractBaseElement aux = c.StartElement;
                        if ( aux != null )
                        {
                            aux.SetParentScaleY(ParentScaleY * ScaleY);
                            aux.SetParentOffset(sr.Location);
                        }
                    }
                }
                else if ( set.Track2 == this )
                {
                    foreach ( ConnectorElement c in set.Elements.OfType<ConnectorElement>() )
                    {
                        AbstractBaseElement aux = c.EndElement;
                        if ( aux != null )
                        {
                            aux.SetParentScaleY(ParentScaleY * ScaleY);
                            aux.SetParentOffset(sr.Location);
                        }
                    }
                }
            }
        }

        #region Marker elements

        /// <summary>
        /// If the track has elements that make short vertical
        /// lines in the plate, this method should return the elements.
        /// </summary>
        public virtual IList<MarkerElement> GetMarkerElements ()
        {
            // The default of null means the track contributes no marker lines.
            return null;
        }

        #endregion
        #region Events

        public virtual void BeforeAddedToPlate ( Plate parent )
        {
        }

        public virtual void AfterAddedToPlate ( Plate parent )
        {
        }

        public virtual bool RefineHighRes ( Plate parentPlate )
        {
            // By default the plate is repainted and refinement is reported as done.
            parentPlate.Invalidate();
            return true;
        }

        #endregion

        #region Selection by highlights

        /// <summary>
        /// Determines which items should be highlighted in gray, based on which ones
        /// are selected.
        /// </summary>
        /// <param name="itemsToHighlight"></param>
        /// <returns>The interval that includes all selected items. Returns null if none of the items to
        /// highlight is selectable in this track.</returns>
        public virtual IntervalD SelectItems ( IEnumerable<IItemHighlight> itemsToHighlight )
        {
            // Subclasses choose the items through GetSelectableItems; null there means nothing is
            // added and null is returned. The returned region covers only this call's items, while
            // SelectedItems keeps everything accumulated.
            IList newlySelectedItems = GetSelectableItems(itemsToHighlight);
            if ( newlySelectedItems != null )
            {
                SelectedItems.AddRange(newlySelectedItems);
                return BuildSelectedZoomRegion(newlySelectedItems);
            }

            return null;
        }

        protected virtual IList GetSelectableItems ( IEnumerable<IItemHighlight> itemsToHighlight )
        {
            return null;
        }

        protected virtual IntervalD BuildSelectedZoomRegion ( IEnumerable newlySelectedItems )
        {
            return null;
        }

        public virtual void ClearSelectedItems ()
        {
            SelectedItems.Clear();
        }

        public virtual bool HasSelectedElements ()
        {
            return SelectedItems.Count > 0;
        }

        /// <summary>
        /// Should render previously selected elements in an eye-catching color. 
        /// </summary>
        /// <param name="e"></param>
        public virtual void RenderSelectedRegions ( PlatePaintRequest e )
        {
            // By default do nothing
        }

        #endregion

        #region Track rendering
        protected virtual void RenderNoDataLabel ( Graphics g, Color? backgroundColor = null )
        {
            if ( backgroundColor == null )
            {
                backgroundColor = Color.White;
            }

            Rectangle boundingRect = this.ScreenRect.SafeRectV();
            // Alpha is forced to 255, so the backing box is opaque even if the given color is not.
            using ( Brush opaqueBackgroundBrush = new SolidBrush(Color.FromArgb(255, backgroundColor.Value)) )
            {
                int left;
                int noDataWidth;
                int noDataHeight;
                int bottom;
                int top;


                // The text is drawn vertically, so the measured height is stored as the width and
                // the measured width as the height; the size is measured once and cached.
                if ( this.noDataSize.IsEmpty )
                {
                    SizeF s = g.MeasureString(NO_DATA, Globals.FontLabel);
                    this.noDataSize = new System.Drawing.Size((int) s.Height, (int) s.Width);
                }

                left = boundingRect.CenterX() - this.noDataSize.Width / 2;
                // Without a drawing control, the lower visible limit is taken as 2000.
                bottom = (this.DrawingControl?.Height ?? 2000) + 0;

                // Centres the text in the visible part of the track: a track spanning -200 to 600
                // with text height 60 gives (0 + 600 - 60) / 2 = 270.
                top = (Math.Max(0, boundingRect.Top) + Math.Min(bottom, boundingRect.Bottom) - noDataSize.Height) / 2;
                noDataWidth = this.noDataSize.Width;
                noDataHeight = this.noDataSize.Height;

                // The box extends 1 pixel left and above the text, and 2 pixels wider and 3 pixels
                // taller than it.
                g.FillRectangle(opaqueBackgroundBrush, left - 1, top - 1, noDataWidth + 2, noDataHeight + 3);
                g.DrawVerticalString(NO_DATA, Globals.FontLabel, NO_DATA_BRUSH, left, top, true);
            }
        }

        private static readonly Brush NO_DATA_BRUSH = Brushes.Black;

        private Size noDataSize = Size.Empty;

        /// <summary>
        /// Return true if tracks should Refine (render sequence details) and false if tracks should Coarsen (render summarized data).
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanRenderDetails ( Track track )
        {
            // Example: a track 500 high with ScaleY 25 and ParentScaleY 1 has a zoomed height of
            // 12500, which is at least 10000, so it returns true.
            return GetZoomedHeight(track) >= TRACK_HIGH_RES_THRESHOLD;
        }

        #endregion

        #region Track labels

        public void UpdateLabelTrackWidth ()
        {
            // Does nothing until SetLabelWidth has marked the label as existing.
            if ( this.LabelExist )
            {
                int oldWidth = this.LabelWidth;
                this.LabelWidth = Model.TrackLabelPlacementStyle == TrackLabelPlacementStyle.None ? 0 : DefaultLabelWidth;
                if ( this.LabelWidth != oldWidth )
                {
                    // We always let the plates decide track width!
                    float newWidth = Width + ( this.LabelWidth - oldWidth );

                    if ( Math.Abs(Width - newWidth) > float.Epsilon )
                    {
                        Width = newWidth;

                        if ( this.Parent is Plate plateParent )
                        {
                            plateParent.Invalidate();
                            plateParent.DistributeTracks(silently: true);
                        }
                    }
                }
            }
        }

        protected virtual void SetLabelWidth ()
        {
            // Subscribes to label changes, marks the label as present and copies both label styles
            // from settings onto the model. A setting that fails to parse leaves the enum's
            // default value on the model.
            this.Model.LabelChanged += model_LabelChanged;
            this.LabelExist = true;
            //We set TrackLabelPlacement from the track configurations now!
            Enum.TryParse<TrackLabelPlacementStyle>(Settings.Default.TrackLabelPlacementStyle, out var trackLabelPlacementStyle);
            Model.TrackLabelPlacementStyle = trackLabelPlacementStyle;
            Enum.TryParse<TrackLabelInfoStyle>(Settings.Default.TrackLabelInfoStyle, out var trackLabelInfoStyle);
            Model.TrackLabelInfoStyle = trackLabelInfoStyle;

            UpdateLabelTrackWidth();
        }

        /// <summary>
        /// Renders the label of this track.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="backgroundColor"></param>
        protected virtual void RenderLabel ( Graphics gr, Color? backgroundColor = null )
        {
            // Nothing is drawn before SetLabelWidth has run, or when the placement style is None.
            if ( !this.LabelExist )
            {
                return;
            }
            if ( Model.TrackLabelPlacementStyle == TrackLabelPlacementStyle.None )
            {
                return;
            }

            if ( backgroundColor == null )
            {
                backgroundColor = Color.White;
            }
            //Get rectangle
            var boundingRect = this.ScreenRect;
            int bottom = (this.DrawingControl?.Height ?? 2000) + 0;
            SizeF s = gr.MeasureString(Model.Label, Globals.FontLabel);
            // Width and height are swapped here as for the "No Data" text, because the label is
            // drawn vertically.
            var labelMeasure = new System.Drawing.Size((int) s.Height, (int) s.Width);
            SizeF eS = gr.MeasureString(Model.ExtraLabel, Globals.FontLabel);
            var extra = new System.Drawing.Size((int) eS.Height, (int) eS.Width);

            // Centres the label inside the label column: LabelWidth 15 and a measured text height
            // of 11 give Left + 2 + 1.
            int left = boundingRect.Left + (this.LabelWidth - labelMeasure.Width) / 2 + 1;
            int top = 0;
            int yOffset = 0;
            int totalLabelHeight = labelMeasure.Height + extra.Height - yOffset;
            // Visible span of the track, clipped to the range from 0 to bottom: a track from -100
            // to 3000 in an 800-pixel control gives 800.
            int screenSize = Math.Min(bottom, boundingRect.Bottom) - Math.Max(0, boundingRect.Top);
            switch ( Model.TrackLabelPlacementStyle )
            {
                case TrackLabelPlacementStyle.Center:
                    // A label taller than the visible span is pinned to the visible bottom;
                    // otherwise the main text and the extra text are centred together, offset by
                    // extra.Height.
                    if ( totalLabelHeight > screenSize )
                    {
                        top = Math.Min(bottom, boundingRect.Bottom) - labelMeasure.Height + yOffset;
                    }
                    else
                    {
                        top = (Math.Max(0, boundingRect.Top) + Math.Min(bottom, boundingRect.Bottom) - totalLabelHeight) / 2 + extra.Height;
                    }
                    break;
                case TrackLabelPlacementStyle.Bottom:
                    top = Math.Min(bottom, boundingRect.Bottom) - labelMeasure.Height + yOffset;
                    break;
                case TrackLabelPlacementStyle.Top:
                    if ( totalLabelHeight > screenSize )
                    {
                        top = Math.Min(bottom, boundingRect.Bottom) - labelMeasure.Height + yOffset;
                    }
                    else
                    {
                        const int defaultHeaderHeight = 15;
                        // Uses the plate's header height, or 15 when the parent is not a plate;
                        // the label starts below the header or the track top, whichever is lower,
                        // plus extra.Height.
                        int plateHeaderHeight = (this.Parent as Plate)?.GetPlateHeaderHeight() ?? defaultHeaderHeight;
                        int headerDisplaceament = Math.Max(plateHeaderHeight, boundingRect.Top);
                        top = headerDisplaceament + extra.Height + yOffset;
                    }

                    break;
            }

            // When the visible span is too short, either the main label alone is cut to the span
            // with "...", or it is drawn whole and the extra text is cut to the space left over.
            if ( totalLabelHeight > screenSize )
            {
                if ( labelMeasure.Height > screenSize )
                {
                    gr.DrawVerticalString(Model.Label, Globals.FontLabel, LABEL_BRUSH, left, Math.Min(bottom, boundingRect.Bottom) - yOffset, false,
                        screenSize, "...");
                }
                else
                {
                    gr.DrawVerticalString(Model.Label, Globals.FontLabel, LABEL_BRUSH, left, top - yOffset, true);
                    gr.DrawVerticalString(Model.ExtraLabel, Globals.FontLabel, LABEL_EXTRA_INFO_BRUSH, left, top - 2 * yOffset, false,
                        screenSize - labelMeasure.Height, "...");
                }
            }
            else
            {
                gr.DrawVerticalString(Model.Label, Globals.FontLabel, LABEL_BRUSH, left, top, true);
                gr.DrawVerticalString(Model.ExtraLabel, Globals.FontLabel, LABEL_EXTRA_INFO_BRUSH, left, top - yOffset, false);
            }
        }

        private void model_LabelChanged ( object sender, EventArgs e )
        {
            // Recomputes the label column width, and with it the track width, whenever the model's
            // label changes.
            UpdateLabelTrackWidth();
        }

        #endregion
        #region Invalidation helpers

        public virtual void InvalidateMouseRegion ( MouseEventArgs e )
        {
            if ( DrawingControl != null )
            {
                var screenRect = this.ScreenRect;
                // Invalidate 3 pixels around mouse location.
                int top = e.Location.Y;
                // Repaints the full track width over 7 rows, from 3 pixels above the mouse Y to 3
                // pixels below it.
                var r = new Rectangle(screenRect.X, top - MOUSE_MARGIN, screenRect.Width, 2 * MOUSE_MARGIN + 1);

                DrawingControl.Invalidate(r);
            }
        }

        protected const int MOUSE_MARGIN = 3;

        #endregion

        #region events

        protected internal virtual void AfterPlateClosed ( Plate parentPlate )
        {
        }

        /// <summary>
        /// Called by the plate after its size or zoom changed.
        /// </summary>
        protected internal virtual void AfterPlateResized ( Plate parentPlate )
        {
        }

        public virtual void InvalidateAll()
        {
            // Repaints the track's whole screen rectangle, but only when a drawing control is
            // attached.
            this.DrawingControl?.Invalidate(this.ScreenRect.SafeRectV());
        }

        public virtual void BusyStateHandler(bool busy)
        {
            // Reports the busy state to the controller under the model's name; it does nothing
            // when the parent is not a plate or the plate has no shim.
            var trackPaenlShim = (Parent as Plate)?.TrackPanelShim;
            if (trackPaenlShim != null)
            {
                trackPaenlShim.Controller.SetTrackBusy(Model.Name, busy);
                trackPaenlShim.Invalidate();
            }
        }

        public void WhenReady ( TrackReadyHandler handler )
        {
            // A ready track runs the handler at once; otherwise the handler is queued on
            // TrackReady. There it stays subscribed and runs again on every later IsReady = true.
            bool invokeHandler = false;
            if ( this.IsReady )
            {
                invokeHandler = true;
            }
            else
            {
                TrackReady += handler;
            }

            if ( invokeHandler )
            {
                handler(this, new EventArgs());
            }
        }

        protected internal virtual void OnTrackReady ( EventArgs e )
        {
            // Copying the delegate before the null check means the delegate that was checked is
            // the one invoked.
            TrackReadyHandler handler = TrackReady;
            if ( handler != null )
            {
                handler(this, e);
            }
        }

        #endregion
        #region Get/conversion

        public static double GetZoomedHeight ( Track track )
        {
            // Height in pixels after this track's and its parent's zoom factors are applied.
            return track.ScaleY * track.ParentScaleY * track.Height;
        }

        /// <summary>
        /// Returns the start and end of this element in terms of model coordinates, to be
        /// used to render specific data inside this element (for overrides).
        /// </summary>
        /// <returns></returns>
        public void GetModelNucRange ( Graphics g, out double start, out double end )
        {
            RectangleF clippingRect = g.ClipBounds;
            GetModelNucRange(clippingRect, out start, out end);
        }

        public void GetModelNucRange ( RectangleF rect, out double start, out double end, int padding = 0 )
        {
            // Floating-point version of the screen-to-model mapping, with no clamping, applied to
            // the rectangle's top and bottom.
            double y1d = (double) rect.Top - parentOffset.Y;
            double y2d = (double) rect.Bottom - parentOffset.Y;
            double logScaleAll = (double) this.ScaleY * ParentScaleY;
            double y1 = y1d / logScaleAll - RectInParent.Y;
            double y2 = y2d / logScaleAll - RectInParent.Y;
            if ( this.IsInverted )
            {
                // When inverted, the rectangle's top maps to the larger coordinate, so it becomes
                // end; start stays below end either way, and padding widens both sides, e.g.
                // padding 5 turns 100–200 into 95–205.
                end = Model.MapModel.MaxCoord - y1 / this.logicalScaleY + padding;
                start = Model.MapModel.MaxCoord - y2 / this.logicalScaleY - padding;
            }
            else
            {
                start = y1 / this.logicalScaleY + Model.MapModel.MinCoord - padding;
                end = y2 / this.logicalScaleY + Model.MapModel.MinCoord + padding;
            }
        }

        public void GetModelNucRange ( Rectangle rect, out double start, out double end, int padding = 0 )
        {
            // Goes through the clamped float FromScreenToModelY, unlike the RectangleF overload.
            if ( this.IsInverted )
            {
                end = FromScreenToModelY(rect.Top) + padding;
                start = FromScreenToModelY(rect.Bottom) - padding;
            }
            else
            {
                start = FromScreenToModelY(rect.Top) - padding;
                end = FromScreenToModelY(rect.Bottom) + padding;
            }
        }
        public IntervalD ClipModelNucRange ( double start, double end )
        {
            // Clamps to the map's bounds and truncates to int, so a start of 12.7 inside the map
            // becomes 12.
            return new IntervalD((int) Math.Max(Model.MapModel.MinCoord, start), (int) Math.Min(Model.MapModel.MaxCoord, end));
        }

        public Interval GetClippedModelNucRange ( Graphics gr )
        {
            RectangleF clippingRect = gr.ClipBounds;

            GetModelNucRange(clippingRect, out double start, out double end);

            // Same clamp-and-truncate as ClipModelNucRange, applied to the current clip bounds of
            // the graphics.
            return new Interval((int) Math.Max(Model.MapModel.MinCoord, start), (int) Math.Min(Model.MapModel.MaxCoord, end));
        }
        #endregion

        public virtual Balloon CreateBalloon (Point mouseLocation, Balloon balloon = null)
        {
            BalloonDto properties = new BalloonDto
            {
                Title = this.Name,
            };
            // Returns null when no model is set.
            return this.model?.CreateBalloon( mouseLocation, properties, balloon );
        }

        public virtual IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
        {
            // Tracks outside a plate offer no menu.
            if (!(this.Parent is Plate plate))
            {
                return null;
            }

            IntervalD selectedRegion = null;
            if (plate.RulerTrack?.SelectedRegion != null)
            {
                // The menu receives a clone of the ruler's selected region rather than the ruler's
                // own instance.
                selectedRegion = (IntervalD) plate.RulerTrack.SelectedRegion.Clone();
            }

            Point clientMouseLocation = DrawingControl.PointToClient(mouseScreenPoint);
            // The screen point is first made client-relative, because the model conversion expects
            // drawing-control coordinates.
            double modelY = FromScreenToModelYd(clientMouseLocation.Y);

            var element = this.GetElementUnderMouse();
            IEnumerable<ICrsMenuItem> menuItems = plate.CrsContextMenu.GetTrackMenuItems(Model, this.Name, null, selectedRegion, element, modelY);
            return menuItems;
        }
        protected virtual object GetElementUnderMouse()
        {
            if (this.DrawingControl is LandaNor.StageControl sc)
            {
                var mouseHoverElement = sc.ElementUnderMouse;
                // Only an ITrackFeature whose nearest Track ancestor is this track counts as being
                // under the mouse here.
                bool mouseOnCurrentTrack = mouseHoverElement is ITrackFeature && FindTrack(mouseHoverElement) == this;
                if (mouseOnCurrentTrack)
                {
                    return mouseHoverElement;
                }
            }


            return null;
        }

        private static Track FindTrack(AbstractBaseElement element)
        {
            // Walks up the Parent chain and returns the element itself if it is a Track, or null
            // once the chain ends.
            if (element == null)
            {
                return null;
            }
            else if (element is Track track)
            {
                return track;
            }
            else
            {
                return FindTrack(element.Parent);
            }
        }


    }
}
