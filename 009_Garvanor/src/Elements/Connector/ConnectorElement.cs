/*
 * Holds the data and base types for connectors between displayed elements. ScreenRibbon and
 * RibbonHitBox are value types that carry a ribbon together with its screen geometry.
 * ConnectorElement links a start element and an end element, draws nothing itself, and shares its
 * pens and counters as static state across all instances. The static constructor builds the
 * unhighlighted pen from the saved transparency setting before the class is first used.
 * ConnectorSet ties two plates and their tracks together, matches a queried plate pair in either
 * order, and merges the two sides' dirty rectangles into one repaint area.
 */
namespace Garvanor.Elements.Connector
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using NorveRel;
    using NorveRel.Plate;
    using LandaNor.EngineLib;
    using Garvanor.Elements.Tracks;
    using Settings = Garvanor.Properties.Settings;

    #region class ConnectorElement
    //============================================================================================================================
    internal struct ScreenRibbon : IDisposable
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public readonly TrackConnectorRibbon Ribbon;
        /// <summary>
        /// The struct owns this path and releases it in Dispose; copies of the struct share the
        /// same GraphicsPath reference, so only one copy should be disposed.
        /// </summary>
        public readonly GraphicsPath Path;
        public readonly double AlphaRatio;
        /// <summary>
        /// Start1/End1 and Start2/End2 are two spans; GetPseudoArea takes absolute differences, so
        /// a span may run in either direction.
        /// </summary>
        public readonly int Start1;
        public readonly int End1;
        public readonly int Start2;
        public readonly int End2;
        /// <summary>
        /// Each of these three flags counts as one piece in CountVisiblePieces.
        /// </summary>
        public readonly bool DrawRect1;
        public readonly bool DrawRect2;
        public readonly bool DrawRibbon;

        //-------------------------------------------------------------------------------------------------------------------------
        public ScreenRibbon(
            TrackConnectorRibbon ribbon,
            GraphicsPath path,
            double alphaRatio,
            int start1, int end1, int start2, int end2, bool drawRect1, bool drawRect2, bool drawRibbon
        )
        {
            Ribbon = ribbon;
            Path = path;
            AlphaRatio = alphaRatio;
            Start1 = start1;
            End1 = end1;
            Start2 = start2;
            End2 = end2;
            DrawRect1 = drawRect1;
            DrawRect2 = drawRect2;
            DrawRibbon = drawRibbon;
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void Dispose()
        {
            // The null-conditional call lets a default-constructed struct, whose Path is null, be
            // disposed without throwing.
            Path?.Dispose();
        }

        //-------------------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountVisiblePieces()
        {
            // Adds one for each true draw flag, so the result ranges from 0 to 3.
            int pieceCount = 0;

            if (DrawRect1)
                pieceCount += 1;
            if (DrawRect2)
                pieceCount += 1;
            if (DrawRibbon)
                pieceCount += 1;

            return pieceCount;
        }

        //-------------------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetPseudoArea()
        {
            // Sums the lengths of the two spans rather than computing a real area; for example,
            // Start1=10, End1=4, Start2=0, End2=5 gives 6 + 5 = 11.
            return Math.Abs(End1 - Start1) + Math.Abs(End2 - Start2);
        }

        //-------------------------------------------------------------------------------------------------------------------------
    }

    //============================================================================================================================
    internal struct RibbonHitBox
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public readonly TrackConnectorRibbon Ribbon;
        /// <summary>
        /// Unlike Ribbon, Path and BoundingRect can be reassigned, and this struct has no Dispose,
        /// so releasing the path is left to whoever holds it.
        /// </summary>
        public GraphicsPath Path;
        public Rectangle BoundingRect;

        //-------------------------------------------------------------------------------------------------------------------------
        public RibbonHitBox(TrackConnectorRibbon ribbon, GraphicsPath path, Rectangle boundingRect)
        {
            Ribbon = ribbon;
            Path = path;
            BoundingRect = boundingRect;
        }

        //-------------------------------------------------------------------------------------------------------------------------
    }

    //============================================================================================================================
    public class ConnectorElement : AbstractBaseElement
    {
        /// <summary>
        /// Opaque base colour; SetPenTransparency keeps its RGB and replaces only the alpha.
        /// </summary>
        public static readonly Color DEFAULT_CONNECTOR_COLOR = Color.FromArgb(255, 0, 100, 100);
        public const float CONNECTOR_LINE_WIDTH = 0.4f;
        /// <summary>
        /// Replaced by a new Pen each time SetPenTransparency runs, starting with the static
        /// constructor.
        /// </summary>
        public static Pen PenUnHighlighted;
        /// <summary>
        /// The highlight pen keeps a fixed alpha of 140 and a width of 2, whatever the transparency
        /// setting is.
        /// </summary>
        public static readonly Pen PenHighlighted = new Pen(Color.FromArgb(140, Color.Red), 2f);
        public const int REASONABLE_N_OF_SHOWN_CONNECTORS = 1000;
        public static bool RenderOrNot = true;

        public readonly AbstractBaseElement StartElement;  // this is element the 1st of the two-point connector
        public readonly AbstractBaseElement EndElement;    // this is element the 2nd of the two-point connector

        /// <summary>
        /// The element which is currently representing the connector, and through which the connector info can be obtained.
        /// </summary>
        public bool IsRepresentative;

        /// <summary>
        /// Static, so one counter is shared by every connector instance.
        /// </summary>
        public static int NConnectorsDrawn;

        /// <summary>
        /// Records the last alpha passed to SetPenTransparency so the current value can be read
        /// back.
        /// </summary>
        public static int PenTransparencyAlpha;

        //------------------------------------------------------------------------------------------------------------------------
        public virtual Point StartLocation => StartElement.ScreenRect.Location;
        /// <summary>
        /// Like StartLocation, this uses the top-left corner of the element's ScreenRect, not its
        /// centre; subclasses may override either property.
        /// </summary>
        public virtual Point EndLocation => EndElement.ScreenRect.Location;

        //------------------------------------------------------------------------------------------------------------------------
        static ConnectorElement()
        {
            // The static constructor runs before any static member or instance is first used, so
            // PenUnHighlighted is already built when callers read it.
            SetPenTransparency(Settings.Default.ConnectorTransparency);
        }

        //------------------------------------------------------------------------------------------------------------------------
        public override string ToString() => $"({StartLocation}) ({EndLocation})";

        /// <summary>
        /// Color.FromArgb throws ArgumentException for alpha outside 0..255; for example, an alpha
        /// of 128 yields a half-transparent pen of the default colour, 0.4 wide.
        /// </summary>
        public static void SetPenTransparency(int alpha)
        {
            PenTransparencyAlpha = alpha;
            PenUnHighlighted = new Pen(
                    Color.FromArgb(
                        alpha,
                        DEFAULT_CONNECTOR_COLOR
                    ),
                    CONNECTOR_LINE_WIDTH
                );
        }

        //------------------------------------------------------------------------------------------------------------------------
        public ConnectorElement(AbstractBaseElement markerStart, AbstractBaseElement markerEnd)
        {
            // Neither argument is checked here; DrawingControl copes with either one being null.
            StartElement = markerStart;
            EndElement = markerEnd;
        }

        /// <summary>
        /// A single connector draws nothing in this class.
        /// </summary>
        public override void Render(PaintEventArgs args)
        {
        }

        //------------------------------------------------------------------------------------------------------------------------

        #region overrides

        //========================================================================================================================
        public override bool ContainsPoint(Point p) => false;
        /// <summary>
        /// The setter discards its value, so Name always reads "Connector"; the brush and ZIndex
        /// properties below behave the same way.
        /// </summary>
        public override string Name { get { return "Connector"; } set { } }
        public override Brush BackBrush { get { return null; } set { } }
        public override Brush HighlightBrush { get { return null; } set { } }

        public override Control DrawingControl
        {
            // Takes the control from StartElement, falls back to EndElement when StartElement is
            // null, and returns null when both are null.
            get { return StartElement != null ? StartElement.DrawingControl : EndElement != null ? EndElement.DrawingControl : null; }
            set { }
        }

        public override int ZIndex { get { return 1; } set { } }

        //========================================================================================================================
        #endregion overrides
    }

    //============================================================================================================================
    public abstract class ConnectorSet
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public abstract void SetVisibilityForAll(bool visibility);
        /// <summary>
        /// Only derived classes can change visibility.
        /// </summary>
        public bool IsVisible { get; protected set; }
        public readonly Plate Plate1;
        public readonly Plate Plate2;
        public readonly Track Track1;
        public readonly Track Track2;
        public virtual bool HasRibbons { get; set; }

        /// <summary>
        /// Any of these may be null; DirtyRectangle checks each one before use.
        /// </summary>
        public ConnectorSet(Plate plate1, Plate plate2, Track track1, Track track2)
        {
            Plate1 = plate1;
            Plate2 = plate2;
            Track1 = track1;
            Track2 = track2;
        }

        /// <summary>
        /// Matches the plate pair by MapId in either order. If either track, or either track's
        /// Model, is missing, a plate match alone is enough; otherwise the track ids must line up
        /// in the same orientation as the plates.
        /// </summary>
        public bool PlatesMatch(Plate plate1, Plate plate2, Track fromTrack = null, Track toTrack = null)
        {
            // Same orientation: plate1 is Plate1, so fromTrack is compared with Track1.
            if (Plate1.MapId == plate1.MapId && Plate2.MapId == plate2.MapId) {
                if (
                    fromTrack == null || toTrack == null || fromTrack.Model == null || toTrack.Model == null ||
                    Track1.Model.TrackId == fromTrack.Model.TrackId && Track2.Model.TrackId == toTrack.Model.TrackId
                )
                    return true;
            } else if (Plate1.MapId == plate2.MapId && Plate2.MapId == plate1.MapId) {
                // Swapped orientation: for a set (A, B, T1, T2), a query (B, A, from=T2, to=T1)
                // lands here and returns true because Track2 matches from and Track1 matches to.
                if (
                    fromTrack == null || toTrack == null || fromTrack.Model == null || toTrack.Model == null ||
                    Track2.Model.TrackId == fromTrack.Model.TrackId && Track1.Model.TrackId == toTrack.Model.TrackId
                )
                    return true;
            }

            // Reached when neither plate orientation matches, or when the tracks disagree in the
            // orientation that did match.
            return false;
        }

        public virtual Rectangle DirtyRectangle
        {
            get
            {
                // For each side the track rectangle is preferred, and the plate rectangle is used
                // only when that side has no track.
                Rectangle r = Rectangle.Empty;

                if (Track1 != null) r = Track1.DirtyRectangle;
                else if (Plate1 != null) r = Plate1.DirtyRectangle;

                // The second side is merged with Rectangle.Union, so the result covers both sides.
                if (Track2 != null) r = Rectangle.Union(r, Track2.DirtyRectangle);
                else if (Plate2 != null) r = Rectangle.Union(r, Plate2.DirtyRectangle);

                return r;
            }
        }

        /// <summary>
        /// Derived classes supply the elements that make up this set.
        /// </summary>
        public abstract IEnumerable<AbstractBaseElement> Elements { get; }

        /// <summary>
        /// Derived classes decide how their connectors are added to the given root at the given
        /// z-order.
        /// </summary>
        public abstract void AddConnectors(RootElement root, int zOrder);

        /// <summary>
        /// Derived classes decide how their connectors are taken out of the given root.
        /// </summary>
        public abstract void RemoveConnectors(RootElement root);
    }

    //========================================================================================================================
    #endregion class ConnectorElement
}
