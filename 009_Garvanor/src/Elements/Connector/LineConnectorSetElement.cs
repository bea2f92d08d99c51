/*
 * Draws all connectors of one connector set as straight lines in a single pass. On each render it
 * sorts the connectors so that coinciding lines sit next to each other. It then clips each line
 * against the top and bottom of the drawing control and merges consecutive lines whose ends match,
 * with Y compared in two-pixel bands, into one entry that counts its coats. Coats and the kept
 * fraction of each line become an alpha, and the line is drawn with a prebuilt pen for that alpha.
 * CreatePenIfNeeded builds the pens from the two tracks' colors and rebuilds them only when the
 * shared transparency changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Exceptions;
using Qualara.GUI;
using NorveRel.CommonModels;
using LandaNor;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;

namespace Garvanor.Elements.Connector;

/// <summary>
/// Children must be ConnectorElement; AddChild enforces this and also puts each child into
/// Connectors.
/// </summary>
public class LineConnectorSetElement : ConnectorSetElement<LineConnectorSet, ConnectorElement>
{
    public const int MAX_DIVISOR = 5;
    public const float RIBBON_DENSITY_FACTOR = 2;
    public const float PLAIN_DENSITY_FACTOR = 0.5f;

    /// <summary>
    /// One pen per alpha value 0 to 255, so pens[a] can be indexed directly by a computed alpha.
    /// </summary>
    private const int NPENS = 256;
    /// <summary>
    /// While set, draft keeps the value it had when the mouse button went down, so the drawing
    /// style does not switch in the middle of a drag.
    /// </summary>
    private bool draftLock;
    private Pen[] pens;
    private int linePenAlpha;
    private int lastScreenHeight;
    private Point firstConnector;
    private Point lastConnector;
    private List<ConnectorElement> sortedConnectors;
    /// <summary>
    /// Reused between renders and reallocated only when the connector count changes; only the first
    /// nInfo entries are filled on a given render.
    /// </summary>
    private LineInfo[] lineInfos;
    private bool draft;

    public bool DraftMode { get; set; }

    public int NConnectorsOnScreen { get; private set; }
    public Pen LinePen { get; private set; }
    
    /// <summary>
    /// One merged line to draw: its clipped end points, Alpha as the kept fraction of its X extent
    /// (0 to 255), Coats as how many connectors were merged into it, and Alph as the weight
    /// computed from both.
    /// </summary>
    private struct LineInfo
    {
        public short X1;
        public short Y1;
        public short X2;
        public short Y2;
        public byte Alpha;
        public byte Alph;
        public bool IsRepresentative;
        public byte Coats;
        public bool IsHighlighted;

        public override string ToString()
        {
            return $"Y1:{Y1} Y2:{Y2} Coats:{Coats}";
        }
    }

    public LineConnectorSetElement(LineConnectorSet connectorSet) : base(connectorSet)
    {
        NConnectorsOnScreen = 0;
        lastScreenHeight = 1;
        linePenAlpha = 0;
        LinePen = null;
    }

    /// <summary>
    /// Ensure the pens get recreated only when strictly necessary
    /// </summary>
    private void CreatePenIfNeeded()
    {
        // linePenAlpha starts at 0, so the first call builds pens unless the shared transparency
        // is 0; later calls rebuild only after it changes.
        if (linePenAlpha == ConnectorElement.PenTransparencyAlpha || ConnectorSet == null)
        {
            return;
        }

        linePenAlpha = ConnectorElement.PenTransparencyAlpha;

        if (LinePen != null)
        {
            // PenUnHighlighted is a shared pen owned by ConnectorElement and is not disposed here.
            if (LinePen != ConnectorElement.PenUnHighlighted)
            {
                LinePen.Dispose();
            }
            if (pens != null)
            {
                foreach (var pen in pens)
                {
                    pen.Dispose();
                }
            }
        }

        var color1 = GetElementColor(ConnectorSet.Track1);
        var color2 = GetElementColor(ConnectorSet.Track2);
        var color = CombineColors(linePenAlpha, color1, color2);

        // When either track has no style color, LinePen falls back to the shared unhighlighted
        // pen, while pens are still built from the combined color.
        LinePen = color1.IsEmpty || color2.IsEmpty
            ? ConnectorElement.PenUnHighlighted
            : new Pen(color, 0.4f);

        pens = new Pen[NPENS];
        for (var i = 0; i < NPENS; i++)
        {
            // Scales each index into 0..linePenAlpha; for example, with linePenAlpha 128,
            // pens[255] has alpha 128 and pens[100] has alpha 50.
            pens[i] = new Pen(Color.FromArgb(i * linePenAlpha / 255, color), 0.4f);
        }
    }

    /// <summary>
    /// Returns Color.Empty when the track, its model or its style is missing, which
    /// CreatePenIfNeeded treats as no color.
    /// </summary>
    private static Color GetElementColor(Track track)
    {
        if (track == null || track.Model == null)
        {
            return Color.Empty;
        }

        TrackStyle style = track.Model.Style;

        if (style == null)
        {
            return Color.Empty;
        }

        return style.ElementColor;
    }

    /// <summary>
    /// Hue lies between the two track hues, saturation is the mean of both tracks and the default
    /// connector color, and value is the lowest of the three.
    /// </summary>
    private static Color CombineColors(int alpha, Color color1, Color color2)
    {
        color1.ToHSV(out var h1, out var s1, out var v1);
        color2.ToHSV(out var h2, out var s2, out var v2);
        ConnectorElement.DEFAULT_CONNECTOR_COLOR.ToHSV(out _, out var s3, out var v3);

        var h = GraphicsExtension.HueBetween(h1, h2);
        var s = (s1 + s2 + s3) / 3;
        var v = Math.Min(v3, Math.Min(v1, v2));

        return GraphUtil.FromHSV(h, s, v, alpha);
    }

    /// <summary>
    /// The set has no screen area of its own: this returns false, and the screen rectangles below
    /// are empty.
    /// </summary>
    public override bool ContainsPoint(Point p)
    {
        return false;
    }

    public override void CollectAlwaysOnTop(ICollection<AbstractBaseElement> elements)
    {
    }

    public override bool IsHit(Point p)
    {
        return false;
    }

    public override Rectangle DirtyRectangle
    {
        get
        {
            // Empty while the set is missing or hidden; otherwise the set's own dirty area.
            if (ConnectorSet == null || !ConnectorSet.IsVisible)
            {
                return Rectangle.Empty;
            }
            return ConnectorSet.DirtyRectangle;
        }
    }

    public override Rectangle ScreenRect => Rectangle.Empty;

    public override RectangleF PrecisionScreenRect => RectangleF.Empty;

    public override Rectangle VisibleScreenRect => Rectangle.Empty;

    public override void AddChild(AbstractBaseElement child, int zIndex)
    {
        // Throws before base.AddChild, so a rejected child is added neither as a child nor to
        // Connectors.
        if (!(child is ConnectorElement)) throw new QualaraProgrammerException("Only ConnectorElements may be added to this instance");

        base.AddChild(child, zIndex);
        Connectors.Add((ConnectorElement)child);
    }

    public override void Render(PaintEventArgs args)
    {
        // A static switch on ConnectorElement turns off drawing for every connector set.
        if (!ConnectorElement.RenderOrNot) return;

        RenderSorted(args);
    }

    public override void Dispose()
    {
        if (LinePen != null)
        {
            if (LinePen != ConnectorElement.PenUnHighlighted)
            {
                LinePen.Dispose();
            }
            LinePen = null;
        }
        if (pens != null)
        {
            foreach (var pen in pens)
            {
                pen.Dispose();
            }
            pens = null;
        }
        base.Dispose();
    }

    /// <summary>
    /// Renders the connectors, merging lines that coincide
    /// </summary>
    private void RenderSorted(PaintEventArgs args)
    {
        // An empty set draws nothing; the code below reads sortedConnectors[0] and Connectors[0].
        if (Connectors.Count <= 0) return;

        CreatePenIfNeeded();

        if (lineInfos == null || lineInfos.Length != Connectors.Count)
        {
            lineInfos = new LineInfo[Connectors.Count]; // The amount of lines only can shrink while connectors can grow;
        }

        // The current connector list is sorted on every render.
        var connectors = Connectors;

        // Sorting by start element X, end element X, then start and end Y puts connectors that
        // share end points next to each other, since merging compares each line only with the
        // previous one.
        sortedConnectors = connectors
            .OrderBy(c => c.StartElement.X)
            .ThenBy(c1 => c1.EndElement.X)
            .ThenBy(c2 => c2.StartLocation.Y)
            .ThenBy(c3 => c3.EndLocation.Y)
            .ToList();

        var clipRectangle = args.ClipRectangle;
        // Only the first sorted connector is tested: if its whole X range lies left or right of
        // the clip rectangle, nothing in the set is drawn this time.
        var c0 = sortedConnectors[0];
        var start = c0.StartLocation;
        var stop = c0.EndLocation;
        var min = Math.Min(start.X, stop.X);
        var max = Math.Max(start.X, stop.X);

        // Is the whole first line outside the clip rectangle?
        if (min < clipRectangle.Left && max < clipRectangle.Left
            || min > clipRectangle.Right && max > clipRectangle.Right)
            return;

        var prevStart = Point.Empty;
        var prevStop = Point.Empty;

        // The client bottom is the lower clipping limit; the upper one is Y 0.
        var bottom = DrawingControl.ClientRectangle.Bottom;

        var g = args.Graphics;
        var i = 0;

        var maxCoats = 1;
        // Parity of the first connector's Y values. Subtracting it and clearing bit 0 groups Y
        // values into two-pixel bands, so lines one pixel apart can merge; with odd1 0, Y 7 and Y
        // 6 both become 6.
        var odd1 = Connectors[0].StartLocation.Y & 1;
        var odd2 = Connectors[0].EndLocation.Y & 1;

        for (var k = 0; k < sortedConnectors.Count; k++)
        {
            var c = sortedConnectors[k];
            // x1 and x2 hold the start and end Y coordinates, and y1 and y2 hold the X
            // coordinates.
            var x1 = c.StartLocation.Y;
            var x2 = c.EndLocation.Y;
            var y1 = c.StartLocation.X;
            var y2 = c.EndLocation.X;

            // Lines with equal X at both ends are skipped, which also keeps the slope divisions
            // below from dividing by zero.
            if (y1 == y2)
                continue;
            // Skips lines lying wholly above the top or below the bottom, and lines running from
            // above the top to below the bottom.
            if (x1 < 0 && x2 < 0
                || x1 >= bottom && x2 >= bottom
                || (x1 < 0 && x2 >= bottom)
                || (x2 < 0 && x1 >= bottom))
                continue;

            int aY1;
            int aX1;
            int aY2;
            int aX2;
            float factor;

            // Start above the top: q is the X where the line meets Y 0, and factor is the fraction
            // of the X extent that remains. For example, start (0, -100) and end (100, 100) give
            // slope 2, q 50 and factor 0.5.
            if (x1 < 0)
            {
                var k1 = (double)(x2 - x1) / (y2 - y1);
                var q = (int)(-(x1 - k1 * y1) / k1);
                aX1 = q;
                aY1 = 0;
                aX2 = y2;
                aY2 = x2;
                factor = Math.Abs((float)(q - y2) / (y2 - y1));
            }
            else if (x2 < 0)
            {
                var k1 = (double)(x2 - x1) / (y2 - y1);
                var q = (int)(-(x1 - k1 * y1) / k1);
                aX1 = y1;
                aY1 = x1;
                aX2 = q;
                aY2 = 0;
                factor = Math.Abs((float)(q - y1) / (y2 - y1));
            }
            else if (x1 >= bottom)
            {
                // Start below the bottom: br2 is the X where the line meets the bottom edge, found
                // from intercept q and slope k1, and the start is moved there.
                var k1 = (double)(x2 - x1) / (y2 - y1);
                var q = x1 - k1 * y1;
                var br2 = (int)((bottom - q) / k1);
                aX1 = br2;
                aY1 = bottom;
                aX2 = y2;
                aY2 = x2;
                factor = Math.Abs((float)(br2 - y2) / (y2 - y1));
            }
            else if (x2 >= bottom)
            {
                var k1 = (double)(x2 - x1) / (y2 - y1);
                var q = x1 - k1 * y1;
                var br2 = (int)((bottom - q) / k1);
                aX1 = y1;
                aY1 = x1;
                aX2 = br2;
                aY2 = bottom;
                factor = Math.Abs((float)(br2 - y1) / (y2 - y1));
            }
            else
            {
                aX1 = y1;
                aY1 = x1;
                aX2 = y2;
                aY2 = x2;
                factor = 1;
            }

            // Lines that keep less than 5% of their X extent after clipping are dropped.
            if (factor < 0.05)
                continue;

            if (!prevStart.IsEmpty)
            {
                // Same X ends and same two-pixel Y bands as the previous kept line: add a coat to
                // that entry instead of starting a new line.
                if (prevStart.Y == ((aY1 - odd1) & 0xFFFE)
                    && prevStop.Y == ((aY2 - odd2) & 0xFFFE)
                    && prevStart.X == aX1
                    && prevStop.X == aX2)
                {
                    var lineInfo = lineInfos[i];

                    // Coats is a byte and stops at 255. maxCoats tracks the highest coat count seen.
                    if (lineInfo.Coats < 255)
                    {
                        ++lineInfo.Coats;

                        if (lineInfo.Coats > maxCoats)
                            maxCoats = lineInfo.Coats;
                    }

                    // The merged entry counts as representative if any connector in it is, so
                    // draft mode still draws it.
                    lineInfo.IsRepresentative |= c.IsRepresentative;
                    lineInfos[i] = lineInfo;
                    continue;
                }
                
                // The first kept line goes into slot 0, and each later distinct line moves to the
                // next slot.
                ++i;
            }

            var lineInfo2 = lineInfos[i];

            lineInfo2.X1 = (short) aX1;
            lineInfo2.Y1 = (short) aY1;
            lineInfo2.X2 = (short) aX2;
            lineInfo2.Y2 = (short) aY2;
            lineInfo2.Coats = 1;
            // Stores the kept fraction as 0..255; factor 0.5 gives 127.
            lineInfo2.Alpha = (byte) (255f * factor);
            lineInfo2.IsHighlighted = c.IsHighlighted;
            lineInfo2.IsRepresentative = c.IsRepresentative;
            lineInfos[i] = lineInfo2;
            // Stored in banded form so the next connector's test compares like with like.
            prevStart = new Point(aX1, lineInfo2.Y1 - odd1 & 0xFFFE);
            prevStop = new Point(aX2, lineInfo2.Y2 - odd2 & 0xFFFE);
        }

        // The number of distinct (merged) lines written to lineInfos.
        var nInfo = i + 1;

        // Capping maxCoats at 20 means any line with 20 or more coats reaches full weight.
        if (maxCoats > 20)
        {
            maxCoats = 20;
        }

        // Base alpha falls linearly from 255 toward 5 at 1000 lines; for example, 200 lines give
        // 205, and above 1000 lines it stays 5.
        var baseAlpha = 5;
        if (nInfo <= 1000)
        {
            baseAlpha = (int) (255f - (255f - baseAlpha) * nInfo / 1000f);
        }

        // Without a lock, draft is recomputed on each render; a mouse press locks it, and the
        // first render after release recomputes it and unlocks. Draft applies only with DraftMode
        // on and more than 1000 distinct lines.
        if (!draftLock)
        {
            if (StageControl.IsMouseDown)
            {
                draftLock = true;
            }
            draft = DraftMode && nInfo > 1000;
        }
        if (!StageControl.IsMouseDown && draftLock)
        {
            draft = DraftMode && nInfo > 1000;
            draftLock = false;
        }

        for (var index = 0; index < nInfo; index++)
        {
            // Weight is the clip alpha times coats over maxCoats. For example, alpha 255, 5 coats and maxCoats
            // 10 give 127.
            var weight = (byte) Math.Min(255f, (float) lineInfos[index].Alpha * lineInfos[index].Coats / maxCoats);
            // Maps the weight into the range baseAlpha..255.
            lineInfos[index].Alph = (byte) (baseAlpha + (255f - baseAlpha) / 255f * weight);
        }

        // maxFactor stretches the alphas so that the entry with the highest Alph is drawn at up to
        // 255, scaled by its own clip Alpha.
        var maxAlph = lineInfos.Max(x => x.Alph);
        var maxFactor = 255f / maxAlph;

        for (var l = 0; l < nInfo; l++)
        {
            var lineInfo = lineInfos[l];

            // Highlighted lines use the shared highlight pen, in draft mode too, and skip the clip
            // test.
            if (lineInfo.IsHighlighted)
            {
                g.DrawLine(ConnectorElement.PenHighlighted, lineInfo.X1, lineInfo.Y1, lineInfo.X2, lineInfo.Y2);
            }
            else if (!draft || lineInfo.IsRepresentative)
            {
                var start1 = new Point(lineInfo.X1, lineInfo.Y1);
                var stop1 = new Point(lineInfo.X2, lineInfo.Y2);
                var clipStart = default(Point);
                var clipStop = default(Point);

                // Lines that miss the clip rectangle are skipped; the clipped points serve only
                // this test, and the full line is drawn.
                if (!clipRectangle.ClipLine(start1, stop1, ref clipStart, ref clipStop)) 
                    continue;

                int alpha;

                if (draft)
                {
                    // In draft mode the representative lines that remain are drawn at one fixed
                    // alpha.
                    alpha = 180;
                }
                else
                {
                    // Capped at 255 so it stays a valid index into pens; for example, Alph 200
                    // with maxFactor 1.275 and Alpha 255 gives 255.
                    alpha = (int) (lineInfo.Alph * maxFactor * lineInfo.Alpha / 255f);
                    if (alpha >= 255)
                    {
                        alpha = 255;
                        g.DrawLine(pens[alpha], lineInfo.X1, lineInfo.Y1, lineInfo.X2, lineInfo.Y2);
                        continue;
                    }
                }

                g.DrawLine(pens[alpha], lineInfo.X1, lineInfo.Y1, lineInfo.X2, lineInfo.Y2);
            }
        }
    }
}
