/*
 * Lays out and draws panels of LED indicators for tracks and track groups, and builds the node
 * data those panels show. A TrackPanel keeps only the nodes whose parent is its own parent node,
 * places them on the first Render after Nodes is set, and draws a shaded background, each node's
 * LED and label, and a fade around the highlighted node that has children. Each TrackPanelNode
 * takes its screen position from the panel controller's location plus its own offset.
 * TrackPanelUtils turns track models and a group dictionary into a flat node list with the group
 * ancestors added, parses style settings and caches LED bitmaps. The static LightPitch, measured
 * once from the track font, sets the row spacing for every panel and node.
 */
using Qualara.Common;
using LandaNor.Balloon;
using Garvanor.Tracks;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.Tree;
using NorveRel.Tree;
using EvtaTo.HtmlTextParser;
using Qualara.GUI;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;

namespace Garvanor.Elements.TrackPanels {
    using Balloon = LandaNor.Balloon.Balloon;
    /// <summary>
    /// Pairs a node id with its check state; no other member in this file reads it.
    /// </summary>
    public class NodeState {
        public NumId NodeId;
        public CheckState CheckState;
    }

    public class TrackPanel {

        ///////////////////////////////////////////////////////////////////////

        public static int LightPitch = 0; //It is set in TrackPanel.Render

        /// <summary>
        /// The panel background and the top and left highlight lines use the SEQ pair when the
        /// controller reports CanHaveSequence, and the GEN pair otherwise.
        /// </summary>
        private static readonly Brush BACK_BRUSH_GEN = new SolidBrush(Color.FromArgb(200, 130, 110, 110));
        private static readonly Brush BACK_BRUSH_SEQ = new SolidBrush(Color.FromArgb(200, 110, 110, 130));

        private static readonly Pen HIGH_PEN_GEN = new Pen(Color.FromArgb(230, 160, 140, 140));
        private static readonly Pen HIGH_PEN_SEQ = new Pen(Color.FromArgb(230, 140, 140, 160));

        /// <summary>
        /// Semi-transparent dark fill painted over the panel around an opened child group, so that
        /// group's row stands out.
        /// </summary>
        private static readonly Brush FADE_BRUSH = new SolidBrush(Color.FromArgb(96, 32, 32, 32));

        public static readonly Font FONT_TRACK = new Font("Verdana", 8f);

        /// <summary>
        /// Width of a root panel while it is collapsed, and the starting value of currentW before
        /// the constructor calls Expand or Collapse.
        /// </summary>
        public const int COLLAPSED_WIDTH = 14;
        /// <summary>
        /// Starting expanded width; CalculateNodePositions can only raise it, to fit the widest
        /// label.
        /// </summary>
        private const int DEFAULT_EXPAND_WIDTH = 150;

        private const int TOP_PADDING = 5;

        private const int LABEL_RECTANGLE_PADDING = 0;
        private const int TEXT_OFFSET_X = 10;
        private const int LINE_WIDTH = 1;
        public const int BOTTOM_PADDING = 10;

        /// <summary>
        /// Node whose children this panel shows; null for the top-level panel, which then takes
        /// nodes with no parent id.
        /// </summary>
        private readonly TrackPanelNode parentNode;

        /// <summary>
        /// This should always contain valid TrackPanelNode instances
        /// </summary>
        private IList<TrackPanelNode> nodesInPanel = new List<TrackPanelNode>();

        /// <summary>
        /// Only a root panel can collapse and is drawn while not highlighted; every other panel
        /// stays expanded and is drawn only while highlighted.
        /// </summary>
        private readonly bool isRoot;

        private int expandedW = DEFAULT_EXPAND_WIDTH;
        private int currentW = COLLAPSED_WIDTH;

        /// <summary>
        /// Set by the Nodes setter and cleared by Render after CalculateNodePositions, so layout
        /// waits until a Graphics is available to measure the text.
        /// </summary>
        private bool needRecalculatePositions;

        /// <summary>
        /// Offset from the controller's location; nodes are placed relative to it, so it should be
        /// set before the first Render after a Nodes change.
        /// </summary>
        public Point CoordinateOffset { private get; set; }

#region public interface

        /// <summary>
        /// The setter builds a new list from the given nodes that belong to this panel, points each
        /// kept node back at this panel and asks for a fresh layout.
        /// </summary>
        public IList<TrackPanelNode> Nodes {
            get => nodesInPanel;
            set {

                nodesInPanel = new List<TrackPanelNode>();

                foreach (TrackPanelNode nodeInfo in value) {
                    // A node is kept when both it and this panel have no parent, or when its
                    // parent id equals the parent node's id. Any other node is dropped without
                    // notice.
                    if ((parentNode == null && nodeInfo.Data.ParentNodeId == null) ||
                        (parentNode != null && nodeInfo.Data.ParentNodeId == parentNode.Data.NodeId)) {

                        nodeInfo.TrackPanel = this;
                        nodesInPanel.Add(nodeInfo);
                    }
                }

                needRecalculatePositions = true;
            }
        }

        public bool IsHighlighted { get; private set; }

        public bool IsVertical { get; set; }

        /// <summary>
        /// A lower bound on the panel's extent across its rows, whatever the orientation.
        /// </summary>
        public int MinimumWidth { private get; set; }

        public TrackPanelController Controller { get; }

        /// <summary>
        /// One side holds the rows and the other is CurrentW; in a vertical panel the two are
        /// swapped.
        /// </summary>
        public Rectangle ScreenRect {
            get {
                // The cast truncates 1.5 plus the count, so this is (count + 1) rows plus
                // TOP_PADDING. With 3 nodes and LightPitch 13: (int)4.5 = 4, and 4 * 13 + 5 = 57.
                int fixedSize = (int)(1.5 + (nodesInPanel == null ? 0 : nodesInPanel.Count)) * LightPitch + TOP_PADDING;

                if (IsVertical) {
                    return new Rectangle(Location.X, Location.Y, Math.Max(fixedSize, MinimumWidth), CurrentW);
                }

                return new Rectangle(Location.X, Location.Y, Math.Max(CurrentW, MinimumWidth), fixedSize);
            }
        }

        /// <summary>
        /// Absolute origin of the panel. It moves with the controller, so a node's rectangle is
        /// recomputed on every call.
        /// </summary>
        private Point Location {
            get {
                return new Point(Controller.Location.X + CoordinateOffset.X,
                                 Controller.Location.Y + CoordinateOffset.Y);
            }
        }
#endregion

        /// <summary>
        /// Opening a panel for a node marks that node Expanded; this only has effect if the node
        /// has children.
        /// </summary>
        public TrackPanel(TrackPanelNode parentNode, TrackPanelController controller, bool isRoot = false) {

            this.parentNode = parentNode;
            Controller = controller;
            this.isRoot = isRoot;
            needRecalculatePositions = false;

            if (this.parentNode != null) {
                this.parentNode.Expanded = true;
            }

            if (isRoot) {
                Collapse(); // Expand will be called on hover when user requires it
            } else {
                Expand(); // Always vertical panel (from controller) will be expanded
            }
        }

        public bool Contains(Point point) {
            Rectangle rect = ScreenRect;
            // Grows the hit area by one pixel on each side, so the border line also counts as
            // inside.
            rect.Inflate(1, 1);
            return rect.Contains(point);
        }

        /// <summary>
        /// Changing the width does not cause a layout; nodes read CurrentW directly when they
        /// compute their rectangles.
        /// </summary>
        public int CurrentW {
            get => currentW;
            private set {
                if (value == currentW) {
                    return;
                }

                currentW = value;
            }
        }

        /// <summary>
        /// A width of zero or less means the remembered expandedW. Expanding also highlights the
        /// panel, which is what makes labels appear.
        /// </summary>
        public void Expand(int width = 0) {
            CurrentW = width <= 0 ? expandedW : width;
            IsHighlighted = true;
        }

        public void Collapse() {
            // A non-root panel ignores Collapse, so it keeps its width and highlight.
            if (!isRoot) {
                return;
            }

            CurrentW = COLLAPSED_WIDTH;
            IsHighlighted = false;
        }

        /// <summary>
        /// Undoes the constructor's marking of the parent node as Expanded; it frees no drawing
        /// resources.
        /// </summary>
        public void Dispose() {
            if (parentNode != null) {
                parentNode.Expanded = false;
            }
        }

        /// <summary>
        /// Combines the rectangles of all blinking nodes, each widened and heightened by 2 pixels,
        /// so only the area whose LEDs change needs repainting. With no blinking node it stays
        /// Rectangle.Empty.
        /// </summary>
        public Rectangle DirtyRectangle {
            get {
                Rectangle totalRect = Rectangle.Empty;
                foreach (TrackPanelNode node in nodesInPanel) {
                    if (node.Data.IsBlinking) {
                        Rectangle blinking = node.ScreenRect;
                        totalRect = totalRect.SafeUnion(new Rectangle(blinking.X, blinking.Y, blinking.Width + 2, blinking.Height + 2));
                    }
                }

                return totalRect;
            }
        }

        public void Render(Graphics g) {
            // A non-root panel is invisible until it is highlighted.
            if (!IsHighlighted && !isRoot) {
                return;
            }

            // The row pitch is the measured height of "X" in the track font. It is static, so the
            // first panel to render sets it for all panels and nodes.
            if (LightPitch == 0) {
                LightPitch = (int)g.MeasureString("X", FONT_TRACK).Height;
            }

            // Layout runs here, after LightPitch is known, because node offsets are multiples of
            // it.
            if (needRecalculatePositions) {
                CalculateNodePositions(g);
                needRecalculatePositions = false;
            }

            Rectangle rect = ScreenRect;
            // The clip is changed twice below, and the caller's clip is restored at the end.
            RectangleF origClip = g.ClipBounds;

            Brush backBrush = Controller.CanHaveSequence ? BACK_BRUSH_SEQ : BACK_BRUSH_GEN;
            Pen highPen = Controller.CanHaveSequence ? HIGH_PEN_SEQ : HIGH_PEN_GEN;

            g.ResetClip(); // I don't know why this must be here, but it is crucial to draw the shadow correctly
            using (g.TemporarilySwitchTo(SmoothingMode.None)) {

                // The clip is grown by 6 pixels right and down so the shadow, offset by 3, is not
                // cut off.
                Rectangle clipShadow = new Rectangle(rect.X, rect.Y, rect.Width + 6, rect.Height + 6);
                g.SetClip(clipShadow);
                g.DrawFilledRectangleWithShadow(Pens.Black, backBrush, rect, 3, 0);

                // Draws a lighter line along the inner top and left edges.
                g.DrawLine(highPen, rect.Left + 1, rect.Top + 1, rect.Right - 1, rect.Top + 1);
                g.DrawLine(highPen, rect.Left + 1, rect.Top + 1, rect.Left + 1, rect.Bottom - 1);

                // Clips to the panel so node labels that are wider than the panel are cut at its
                // edge.
                g.SetClip(rect);
                foreach (TrackPanelNode node in nodesInPanel) {
                    node.Render(g);
                }

                if (IsHighlighted && nodesInPanel != null) {
                    // Only the first highlighted node that has children gets the fade, even if
                    // several qualify.
                    TrackPanelNode expandedNode = nodesInPanel.FirstOrDefault(e => e.Data.IsHighlighted && e.HasChildren);
                    if (expandedNode != null) {
                        Rectangle expandedRect = expandedNode.ScreenRect;
                        Rectangle topRect, rightRect, cornerRect;

                        // In a vertical panel the fade covers the columns before and after the
                        // node's column, plus a 10-pixel strip at the bottom of that column. The
                        // horizontal case covers the rows above and below the node, plus a
                        // 10-pixel strip at the node's right end.
                        if (IsVertical) {
                            topRect = new Rectangle(rect.X, rect.Y, expandedRect.X - rect.X + 1, rect.Height);
                            int xx = expandedRect.X + expandedRect.Width + 1;
                            // Starts one pixel past the node's far edge and runs to the panel's
                            // right edge, plus one pixel.
                            rightRect = new Rectangle(xx, rect.Y, rect.Width - (xx - rect.X) + 1, rect.Height);
                            cornerRect = new Rectangle(expandedRect.X + 1, rect.Y + rect.Height - 10, expandedRect.Width,
                                10);
                        } else {
                            topRect = new Rectangle(rect.X, rect.Y, rect.Width, expandedRect.Y - rect.Y + 1);
                            int yy = expandedRect.Y + expandedRect.Height + 1;
                            rightRect = new Rectangle(rect.X, yy, rect.Width, rect.Height - (yy - rect.Y) + 1);
                            cornerRect = new Rectangle(rect.X + rect.Width - 10, expandedRect.Y + 1, 10,
                                expandedRect.Height);
                        }

                        g.FillRectangle(FADE_BRUSH, topRect);
                        g.FillRectangle(FADE_BRUSH, rightRect);
                        g.FillRectangle(FADE_BRUSH, cornerRect);
                    }
                }
            }

            g.SetClip(origClip);
        }

        /// <summary>
        /// Node i is offset by i rows plus half a row from the panel's offset. With LightPitch 13,
        /// node 2 sits 26 + 6 = 32 pixels along the row axis.
        /// </summary>
        private void CalculateNodePositions(Graphics g) {
            int i = 0;
            foreach (TrackPanelNode node in nodesInPanel) {
                node.CoordinateOffset = IsVertical ?
                    new Point((CoordinateOffset.X + (i * LightPitch)) + (LightPitch / 2), CoordinateOffset.Y) :
                    new Point(CoordinateOffset.X, (CoordinateOffset.Y + (i * LightPitch)) + (LightPitch / 2));
                ++i;

                // The group name (DisplayName) is measured when set, otherwise the track name. The
                // width needed is the text plus 12 for the child arrow and 40 of padding.
                SizeF size = g.MeasureString(node.Data.DisplayName ?? node.Data.TrackName, FONT_TRACK);

                // +40: text right side padding (combo + bubble width)
                int textWidth = (int)size.Width + (node.HasChildren ? 12 : 0) + 40;
                // expandedW only grows, so the panel never narrows when a long label is removed.
                if (textWidth > expandedW) {
                    expandedW = textWidth;
                }
            }

            // re-set when expanded
            if (IsHighlighted) {
                // Applies the new expandedW to a panel that is already open. A collapsed root
                // keeps COLLAPSED_WIDTH until it is expanded.
                Expand();
            }
        }

        ///////////////////////////////////////////////////////////////////////
    }

    /// <summary>
    /// A tree node wrapping ITrackPanelNode data. Its position comes from the panel it belongs to,
    /// and it can build its own tooltip balloon.
    /// </summary>
    public class TrackPanelNode : Qualara.Tree.Node<NumId?, ITrackPanelNode>, IBalloonEnabled {
        /// <summary>
        /// Side of the LED icon square in pixels, and the node width used when no panel is set.
        /// </summary>
        public const int DEFAULT_SIZE = 7;

        public TrackPanel TrackPanel { get; set; }

        /// <summary>
        /// A node counts as having children only when the Children collection exists and is not
        /// empty.
        /// </summary>
        public bool HasChildren {
            get => Children != null && Children.Count != 0;
        }

        private bool expanded;
        public bool Expanded {
            // Reads false for a node without children whatever was stored, and the setter ignores
            // changes on such a node.
            get => HasChildren && expanded;
            set {
                if (HasChildren) {
                    expanded = value;
                }
            }
        }

        /// <summary>
        /// Set by TrackPanel.CalculateNodePositions. It is relative to the panel's controller, or
        /// absolute when no panel is set.
        /// </summary>
        public Point CoordinateOffset { get; set; }

        /// <summary>
        /// A horizontal panel gives each node a row CurrentW wide and one pitch high. A vertical
        /// panel gives it a column one pitch wide and CurrentW high.
        /// </summary>
        public Rectangle ScreenRect {
            get {
                if (TrackPanel != null) {
                    if (!TrackPanel.IsVertical) {
                        return new Rectangle(Location.X, Location.Y, TrackPanel.CurrentW, TrackPanel.LightPitch);
                    }

                    return new Rectangle(Location.X, Location.Y, TrackPanel.LightPitch, TrackPanel.CurrentW);
                }

                return new Rectangle(Location.X, Location.Y, DEFAULT_SIZE, TrackPanel.LightPitch);
            }
        }
        private Point Location {
            get {
                // Without a panel there is no controller to add, so the offset is used as the
                // position itself.
                if (TrackPanel == null) {
                    return CoordinateOffset;
                }

                return new Point(TrackPanel.Controller.Location.X + CoordinateOffset.X,
                                                TrackPanel.Controller.Location.Y + CoordinateOffset.Y);
            }
        }

        /// <summary>
        /// The LED square at the node's top-left corner, before the 3-pixel shift that Render
        /// applies.
        /// </summary>
        private Rectangle IconRect {
            get { return new Rectangle(Location.X, Location.Y, DEFAULT_SIZE, DEFAULT_SIZE); }
        }

        public bool Contains(Point point) {
            return ScreenRect.Contains(point);
        }

        public void Render(Graphics g) {
            Rectangle iconRect = IconRect;

            //Corrige o posicionamento da luz
            if (TrackPanel.IsVertical) {
                iconRect.Offset(3, 3);
            } else {
                iconRect.Offset(3, 3);
            }

            // A blinking node takes its brightness from the controller's current Intensity.
            // Otherwise the LED is fully off when unchecked, and fully on when checked or
            // indeterminate.
            float curIntensity = CheckState == CheckState.Unchecked ? 0 : 1;
            TrackPanelUtils.RenderLED(g, iconRect, Data.IsBlinking ? TrackPanel.Controller.Intensity : curIntensity, CheckState);
            // Labels are drawn only while the panel is highlighted. They get the unshifted
            // IconRect as their anchor.
            if (TrackPanel.IsHighlighted) {
                TrackPanelUtils.RenderLabel(g, TrackPanel.IsVertical, Data.DisplayName ?? Data.TrackName, IconRect, TrackPanel, Data.IsHighlighted, CheckState != CheckState.Unchecked, HasChildren);
            }
        }

        /// <summary>
        /// i1 before i2 : -1
        /// i1 after i2 : 1
        /// </summary>
        public static int SortNodeList(TrackPanelNode n1, TrackPanelNode n2) {
            // Top-level nodes sort first. Nodes with parents are grouped by ascending parent id,
            // and SortTwoNodes settles ties within the same parent.
            NumId? parentId_1 = n1.Data.ParentNodeId;
            NumId? parentId_2 = n2.Data.ParentNodeId;

            if (parentId_1 == null) {
                if (parentId_2 == null) {
                    if (n1.Data.OrderNo == 17 && n2.Data.OrderNo == 27) {
                        n1.Data.OrderNo = n1.Data.OrderNo;
                    }

                    return SortTwoNodes(n1, n2);
                }
                return -1;
            }

            if (parentId_2 == null) {
                return 1;
            }

            if (parentId_1 < parentId_2) {
                return -1;
            }

            if (parentId_1 > parentId_2) {
                return 1;
            }

            return SortTwoNodes(n1, n2);
        }

        private static int SortTwoNodes(TrackPanelNode n1, TrackPanelNode n2) {
            ITrackPanelNode nd1 = n1.Data;
            ITrackPanelNode nd2 = n2.Data;

            // Plain tracks come before groups. Within each kind the order is ascending OrderNo,
            // e.g. OrderNo 5 against 12 gives -7.
            if (nd1.IsGroup) {
                if (nd2.IsGroup) {
                    return nd1.OrderNo - nd2.OrderNo;
                }
                return 1;
            }

            if (nd2.IsGroup) {
                return -1;
            }

            return nd1.OrderNo - nd2.OrderNo;
        }


        ///////////////////////////////////////////////////////////////////////

        public Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null) {
            // Nodes with children get no balloon.
            if (HasChildren) return null;

            List<BalloonMessage> messages = new List<BalloonMessage>();

            // The description is shown if present, otherwise the track type label; with neither,
            // the balloon has only the title.
            if (!string.IsNullOrEmpty(Data.Description)) {
                messages.Add(new BalloonMessage(Data.Description, Brushes.Black));
            } else if (!string.IsNullOrEmpty(Data.TrackTypeLabel)) {
                messages.Add(new BalloonMessage(Data.TrackTypeLabel, Brushes.Black));
            }

            // NoShift is set true for this balloon.
            return BalloonExtensions.CreateMultiLineMessageBalloon(mouseLocation,
                new MultiLineMessageBalloonDto {
                    Title = Data.TrackName,
                    Messages = messages,
                    NoShift = true
                }, balloon);
        }

    }

    /// <summary>
    /// Shared helpers for track panels: parsing style settings, drawing labels and cached LEDs, and
    /// building flat node lists.
    /// </summary>
    public static class TrackPanelUtils {
        public static Pen OutPen = new Pen(Color.FromArgb(70, 70, 70));

        public static readonly Color TEXT_BACK_COLOR = Color.FromArgb(100, 100, 100);

        public const int TRIANGLE_SIZE = 3;

        private const int LABEL_OFFSET_Y = 6;

        public static TrackPanelStyle ParseStyle(string styleName) {
            try {
                // A name that does not parse, including null, falls back to the Top style.
                return (TrackPanelStyle)Enum.Parse(typeof(TrackPanelStyle), styleName);
            } catch {
                return TrackPanelStyle.Top;
            }
        }

        public static TrackPanelStyle GetDefaultStyle() {
            // Reads the style name from the application settings, so an unrecognized stored value
            // still yields a usable style.
            return ParseStyle(Properties.Settings.Default.TrackPanelStyle);
        }

        public static TrackLabelPlacementStyle ParseLabelPlacementStyle(string styleName) {
            try {
                return (TrackLabelPlacementStyle)Enum.Parse(typeof(TrackLabelPlacementStyle), styleName);
            } catch {
                return TrackLabelPlacementStyle.None;
            }
        }

        public static TrackLabelPlacementStyle GetDefaultLabelPlacementStyle() {
            return ParseLabelPlacementStyle(Properties.Settings.Default.TrackLabelPlacementStyle);
        }

        public static TrackLabelInfoStyle ParseLabelExtraInfoStyle(string styleName) {
            try {
                return (TrackLabelInfoStyle)Enum.Parse(typeof(TrackLabelInfoStyle), styleName);
            } catch {
                return TrackLabelInfoStyle.None;
            }
        }

        public static TrackLabelInfoStyle GetDefaultLabelInfoStyle() {
            return ParseLabelExtraInfoStyle(Properties.Settings.Default.TrackLabelInfoStyle);
        }

        /// <summary>
        /// Chooses the vertical or horizontal label layout; the two mirror each other along the row
        /// axis.
        /// </summary>
        public static void RenderLabel(this Graphics graphics, bool isVertical, string label, Rectangle screenRectangle, TrackPanel panel, bool isHighlighted, bool isOn, bool hasChildren) {
            if (isVertical) {
                RenderVerticalLabel(graphics, label, screenRectangle, panel, isHighlighted, isOn, hasChildren);
                return;
            }

            RenderHorizontalLabel(graphics, label, screenRectangle, panel, isHighlighted, isOn, hasChildren);
        }

        private static void RenderVerticalLabel(this Graphics graphics, string label, Rectangle screenRectangle, TrackPanel panel, bool isHighlighted, bool isOn, bool hasChildren) {
            if (panel == null) {
                return;
            }

            // The label starts below the LED, past the gap and the small triangle. Its length is
            // what remains of the panel after the LED, the gap and BOTTOM_PADDING.
            int yy = screenRectangle.Bottom + LABEL_OFFSET_Y;
            Rectangle rectLabel = new Rectangle(screenRectangle.X, yy + TRIANGLE_SIZE + 1, TrackPanel.LightPitch,
                panel.ScreenRect.Height - screenRectangle.Height - LABEL_OFFSET_Y - TrackPanel.BOTTOM_PADDING - 1);

            //Free space
            if (isHighlighted) {
                // A highlighted node's label gets a dark blue box, and any other label a grey box.
                graphics.DrawFilledRectangle(OutPen, Brushes.DarkBlue, rectLabel);
            } else {
                using (SolidBrush textBackBrush = new SolidBrush(TEXT_BACK_COLOR)) {
                    graphics.DrawFilledRectangle(OutPen, textBackBrush, rectLabel);
                }
            }

            Brush labelBrush;

            //Nome do nó
            if (isOn) {
                // Text is white when on and highlighted, yellow when on, and wheat-coloured when
                // off.
                labelBrush = isHighlighted ? Brushes.White : Brushes.Yellow;
            } else {
                labelBrush = Brushes.Wheat;
            }
            graphics.DrawVerticalString(label, TrackPanel.FONT_TRACK, labelBrush, rectLabel.X + 1, rectLabel.Y + 1, true);

            //Triangulo indicando subgrupo
            int center = screenRectangle.X + ((screenRectangle.Width + 1) / 2) + (TrackPanelNode.DEFAULT_SIZE / 2);
            // A node with children gets a small arrow pointing from the LED toward the label, and
            // a larger arrow near the far end of the label. A leaf gets a short line stub instead.
            if (hasChildren) {
                graphics.FillTriangle(isHighlighted ? Brushes.White : Brushes.Wheat, new Point(center, yy + TRIANGLE_SIZE), TRIANGLE_SIZE, DockStyle.Bottom);
                graphics.FillTriangle(labelBrush, new Point(rectLabel.X + rectLabel.Width, rectLabel.Y + rectLabel.Height - 9), TRIANGLE_SIZE + 1, DockStyle.Right);
            } else {
                graphics.DrawLine(isHighlighted ? Pens.White : Pens.Wheat, center, yy, center, yy + TRIANGLE_SIZE - 1);
            }
        }

        private static void RenderHorizontalLabel(this Graphics graphics, string label, Rectangle screenRectangle, TrackPanel panel, bool isHighlighted, bool isOn, bool hasChildren) {
            // The label begins to the right of the LED, past the gap and the triangle. Its width
            // is what remains of the panel after the LED, the gap and BOTTOM_PADDING.
            int xx = screenRectangle.Right + LABEL_OFFSET_Y;
            Rectangle rectLabel = new Rectangle(xx + TRIANGLE_SIZE + 1, screenRectangle.Y, panel.ScreenRect.Width - LABEL_OFFSET_Y - screenRectangle.Width - TrackPanel.BOTTOM_PADDING - 1, TrackPanel.LightPitch);

            if (isHighlighted) {
                graphics.DrawFilledRectangle(Pens.Black, Brushes.DarkBlue, rectLabel);
            } else {
                using (SolidBrush textBackBrush = new SolidBrush(TEXT_BACK_COLOR)) {
                    graphics.DrawFilledRectangle(Pens.Black, textBackBrush, rectLabel);
                }
            }

            Brush labelBrush;

            if (isOn) {
                labelBrush = isHighlighted ? Brushes.White : Brushes.Yellow;
            } else {
                labelBrush = Brushes.Wheat;
            }

            graphics.DrawString(label, TrackPanel.FONT_TRACK, labelBrush, rectLabel.X + 1, rectLabel.Y + 1);

            // Vertical middle of the LED row, nudged by half the icon size to line up the arrow or
            // stub with the LED.
            int center = screenRectangle.Y + ((screenRectangle.Height + 1) / 2) + (TrackPanelNode.DEFAULT_SIZE / 2);
            if (hasChildren) {
                graphics.FillTriangle(isHighlighted ? Brushes.White : Brushes.Wheat, new Point(xx + TRIANGLE_SIZE, center), TRIANGLE_SIZE, DockStyle.Right);
                graphics.FillTriangle(labelBrush, new Point(rectLabel.X + rectLabel.Width - 9, rectLabel.Y + rectLabel.Height), TRIANGLE_SIZE + 1, DockStyle.Bottom);
            } else {
                graphics.DrawLine(isHighlighted ? Pens.White : Pens.Wheat, xx, center, xx + TRIANGLE_SIZE - 1, center);
            }
        }

        /// <summary>
        /// One bitmap per check state and brightness level. All entries share one icon size, which
        /// is kept in cachedLedSize.
        /// </summary>
        private static readonly Dictionary<int, Bitmap> cachedLedPhases = new Dictionary<int, Bitmap>();
        private static Size cachedLedSize = Size.Empty;
        /// <summary>
        /// Drawing an LED means looking it up in the cache by state and brightness, and only on a
        /// miss drawing it into a bitmap. The bitmap is then stamped at r's location.
        /// </summary>
        public static void RenderLED(this Graphics g, Rectangle r, float intensity, CheckState isOn) {
            // flush cached LEDs if size has changed
            if (!cachedLedSize.Equals(r.Size)) {
                // A new icon size makes every cached bitmap the wrong size, so the whole cache is
                // dropped.
                cachedLedPhases.Clear();
                cachedLedSize = r.Size;
            }
            // lookup cached LED
            int cacheKey = ((int)isOn << 8) + (int)(intensity * 255f);
            // The check state sits above the low 8 bits and the brightness is scaled to 0..255
            // below it. For example, Checked (1) at intensity 1 gives 256 + 255 = 511. Brightness
            // levels that scale to the same integer share one bitmap.
            if (!cachedLedPhases.TryGetValue(cacheKey, out Bitmap bmp)) {
                // draw LED into a (temporary) bitmap and cache the result
                bmp = new Bitmap(r.Width * 2, r.Height * 2);
                // The bitmap is twice the icon size in each direction, leaving margin around the
                // drawn LED.
                using (Graphics gBmp = Graphics.FromImage(bmp)) {
                    gBmp.RenderLed(new Rectangle(0, 0, r.Width, r.Height), intensity, isOn, true);
                }
                cachedLedPhases[cacheKey] = bmp;
            }
            g.DrawImage(bmp, r.Location);
        }

        /// <summary>
        /// Builds one entry per track that has a bubble, then adds the chain of group ancestors for
        /// it. Groups already added are passed over, so each appears once in the list.
        /// </summary>
        public static IList<TrackPanelNodeInfo> CreateTrackPanelNodeInfoList(IEnumerable<TrackModel> trackModels,
            IDictionary<NumId, GroupInfo> groups,
            IEnumerable<string> checkedTracks) {

            // A null list of names leaves every track unchecked.
            IList<string> checkedTrackList = checkedTracks.CastList<string>();

            var trackPanelInfoList = new List<TrackPanelNodeInfo>();
            var includedGroups = new HashSet<NumId>();
            foreach (TrackModel trackModel in trackModels) {
                // Tracks without a bubble are left out entirely, and their groups are not added on
                // their behalf.
                if (!trackModel.HasBubble) {
                    continue;
                }

                // Track entries get negative ids from a static counter, so they stay distinct from
                // each other across all calls. TrackId falls back to that id when the model has
                // none.
                var nodeId = new NumId(invalidNodeIdIterator--);
                // A track is checked when its name exactly matches one of the checked names.
                var checkState = checkedTrackList != null && checkedTrackList.Any(trackName => trackName.Equals(trackModel.Name)) ? CheckState.Checked : CheckState.Unchecked;

                // A missing OrderNo becomes 999, which sorts the track after lower numbers.
                var trackInfo = new TrackPanelNodeInfo {
                    NodeId = nodeId,
                    TrackId = trackModel.TrackId ?? nodeId,
                    TrackName = trackModel.Name,

                    ParentNodeId = trackModel.TrackInfo.ParentNodeId,
                    OrderNo = trackModel.OrderNo ?? 999,
                    TrackTypeLabel = trackModel.TrackInfo.TrackType,
                    Description = LimitBalloonMessage(HtmlTextConverter.HtmlToPlainText(trackModel.TrackInfo.Description)),
                    CheckState = checkState,
                    IsShownFirst = trackModel.IsShownFirst
                };

                trackPanelInfoList.Add(trackInfo);

                // The shared includedGroups set makes a group that several tracks share appear
                // only once.
                AddGroups(trackPanelInfoList, trackInfo.ParentNodeId, groups, includedGroups);
            }

            return trackPanelInfoList;
        }

        /// <summary>
        /// Keeps only the first line, cut to 200 characters with "..." appended when it is longer.
        /// If more lines follow, a new line with "..." is added. Null or empty text is returned
        /// unchanged.
        /// </summary>
        private static string LimitBalloonMessage(string text) {
            if (string.IsNullOrEmpty(text)) {
                return text;
            }

            var result = new StringBuilder();
            using (StringReader strReader = new StringReader(text)) {
                var line = strReader.ReadLine();
                if (line.Length <= 200) {
                    result.Append(line);
                } else {
                    result.Append(line.Substring(0, 200));
                    result.Append("...");
                }

                if (strReader.ReadLine() != null) {
                    result.AppendLine();
                    result.Append("...");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Walks up from parentNodeId and adds one group entry per ancestor. It stops at a null
        /// parent, at an id that is not in groups, or at a group already added.
        /// </summary>
        private static void AddGroups(ICollection<TrackPanelNodeInfo> listTrackInfo, NumId? parentNodeId, IDictionary<NumId, GroupInfo> groups, HashSet<NumId> includedGroups = null) {
            // Without a target list or any groups there is nothing to add.
            if (listTrackInfo == null || groups == null || groups.Count <= 0) {
                return;
            }

            while (true) {
                if (parentNodeId == null) {
                    break;
                }

                var potentialGroupId = parentNodeId.Value;
                if (!groups.ContainsKey(potentialGroupId)) {
                    break;
                }

                // The caller may pass one set for all tracks, so a group shared by several tracks
                // is added only once. Within one walk, the set also stops cycles in the parent
                // chain.
                if (includedGroups != null && includedGroups.Contains(potentialGroupId)) { //already included
                    break;
                }

                if (includedGroups == null) {
                    includedGroups = new HashSet<NumId>();
                }
                includedGroups.Add(potentialGroupId);

                GroupInfo grpInfo = groups[potentialGroupId];

                // A group entry uses its group id as its node id and IsGroup true, so SortTwoNodes
                // places it after the plain tracks.
                var trackInfo = new TrackPanelNodeInfo {
                    NodeId = potentialGroupId,
                    DisplayName = grpInfo.Name,
                    TrackName = grpInfo.Name,
                    ParentNodeId = grpInfo.ParentNodeId,
                    OrderNo = grpInfo.OrderNo,
                    TrackTypeLabel = grpInfo.TrackType?.ToString(),
                    IsGroup = true,
                    IsShownFirst = grpInfo.IsShownFirst ?? false
                };

                listTrackInfo.Add(trackInfo);

                // Moves one level up, so the next pass adds the group's own parent.
                parentNodeId = grpInfo.ParentNodeId;
            }
        }

        /// <summary>
        /// Kept across calls so ids handed out earlier are never reused; it only counts down.
        /// </summary>
        private static int invalidNodeIdIterator = -1; //must be static
    }

    public static class TrackPanelControllerExtensions {
        /// <summary>
        /// Turns every controller node, groups included, into a GroupInfo. Plain tracks also get a
        /// track-to-map link for mapId, with TrackId falling back to NodeId.
        /// </summary>
        public static IList<GroupInfo> GetGroupInfoList(this ITrackPanelController controller, NumId mapId) {
            IList<ITrackPanelNode> trackPanelNodes = controller.GetNodes();
            var trackGroupList = new List<GroupInfo>();
            foreach (ITrackPanelNode node in trackPanelNodes) {
                var groupInfo = new GroupInfo(node.TrackName, node.NodeId, node.ParentNodeId, node.OrderNo, node.IsShownFirst, node.TrackTypeLabel);
                if (!node.IsGroup) {
                    groupInfo.TrackMapPairs.Add(new TrackMapPair { TrackId = node.TrackId ?? node.NodeId, MapId = mapId });
                }

                trackGroupList.Add(groupInfo);
            }

            return trackGroupList;
        }

        /// <summary>
        /// True when at least one given name is missing from the controller's node names; an empty
        /// name list gives false. Node names are matched exactly, and the list is rescanned for
        /// each name.
        /// </summary>
        public static bool AnyNewTracks(this ITrackPanelController controller, IEnumerable<string> trackNames) {
            IList<ITrackPanelNode> nodes = controller.GetNodes();
            return !trackNames.All(trackName => nodes.Select(n => n.TrackName).Contains(trackName));
        }
    }
}
