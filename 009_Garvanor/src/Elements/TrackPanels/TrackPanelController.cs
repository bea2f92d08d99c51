/*
 * Keeps a tree of track nodes and shows it as a root panel plus nested pop-out panels, turning
 * mouse input into highlighting, check-state (visibility) changes and dragging. Nodes are held in
 * one sorted master list, and the Tree is rebuilt from that list on each add. A click sets check
 * state through the tree. Each leaf's state is then compared with a snapshot taken at the last
 * notification, and the differences are collected as pending visibility changes. These go out
 * through TrackStateChanged at once, or after the delay timer ticks when a click checks a parent
 * node. Per-track busy counters drive blinking, which parents take from their children, and while
 * anything blinks a sine pulse updates Intensity and asks for repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Tree;
using LandaNor.Balloon;
using BalloonContainer = LandaNor.Balloon.BalloonContainer;

namespace Garvanor.Elements.TrackPanels {
    public class TrackPanelController : ITrackPanelController, IDisposable {
        public event EventHandler<TrackStateChangedEventArgs> TrackStateChanged;
        public event EventHandler<ScreenRectChangedEventArgs> ScreenRectChanged;
        public event EventHandler<DirtyRectangleChangedEventArgs> DirtyRectangleChanged;
        public event EventHandler<HighlightedTrackChangedEventArgs> HighlightedTrackChanged;
        public event EventHandler<MouseDragEventArgs> MouseDrag;

        /// <summary>
        /// The running sine animation, or null while nothing blinks; only EnablePulsing creates or
        /// disposes it.
        /// </summary>
        private Pulse pulse;
        /// <summary>
        /// Busy counter per track name. It is not cleared by RemoveNodes, so a track that is added
        /// again picks up its earlier blinking state in AddNodes.
        /// </summary>
        private readonly QualaraDictionary<string, int> pulseCounts;
        private readonly Pulsar pulsar;

        public ITrackPanelNode HighlightedTrack {
            get {
                // A highlighted leaf node wins; a highlighted parent is returned only when no
                // highlighted leaf exists, and null when nothing is highlighted.
                if (listHighlightedNodes != null && listHighlightedNodes.Count > 0) {
                    // Prefer a highlighted track node, otherwise take the first highlighted node
                    foreach (var trackNode in listHighlightedNodes.Where(node => node.HasChildren == false)) {
                        return trackNode.Data;
                    }

                    return listHighlightedNodes.First().Data;
                }
                return null;
            }
        }

        public TrackPanelStyle Style {
            get { return style; }
            set {
                style = value;
                ExpandRootPanel();
            }
        }

        public int HeaderWidth {
            get { return headerWidth; }
            set {
                headerWidth = value;
                ExpandRootPanel();
            }
        }

        public Point Location { get; set; }

        /// <summary>
        /// Union of every panel's rectangle, each grown by InflateForShadow, so it includes the
        /// shadow; empty when there are no panels.
        /// </summary>
        public Rectangle ScreenRect {
            get {
                var screenRect = Rectangle.Empty;
                if (listTrackPanels == null || listTrackPanels.Count <= 0) return screenRect;

                foreach (var panel in listTrackPanels) {
                    screenRect = screenRect.SafeUnion(InflateForShadow(panel.ScreenRect));
                }
                return screenRect;
            }
        }

        public Rectangle RootPanelRect {
            get {
                // Unlike ScreenRect, this is the root panel alone and is not grown for the shadow.
                return listTrackPanels != null && listTrackPanels.Count > 0 ? listTrackPanels[0].ScreenRect : Rectangle.Empty;
            }
        }

        public int DelayTimerInterval {
            set {
                // Zero or negative values are ignored. A positive value replaces the timer (the
                // old one is unhooked and disposed); the new timer is not started here,
                // CheckAndChangeTrackStates starts it when a delay is needed.
                if (value > 0) {
                    if (timerDelay != null) {
                        DisposeTimer();
                    }
                    timerDelay = new Timer { Interval = value };
                    timerDelay.Tick += TimerDelay_Tick;
                }
            }
        }

        public bool AnyNodesHighlighted {
            get { return listHighlightedNodes.Count > 0; }
        }

        public bool CanHaveSequence { get; private set; }
        /// <summary>
        /// Pulse brightness in the range 0 to 1, written by OnPulse and reset to 1 when the pulse
        /// completes.
        /// </summary>
        public float Intensity { get; private set; }

        private readonly object syncRoot = new object();
        /// <summary>
        /// Sentinel for "no node": SetCheckState refuses it, and CheckAndChangeTrackStates skips
        /// re-highlighting for it.
        /// </summary>
        private readonly NumId INVALID_NODE_ID = new NumId(-99999);
        private int headerWidth;
        private TrackPanelStyle style;
        private bool bMouseDown;
        private bool bMouseDownAndMove;
        private Point oldMousePoint;
        /// <summary>
        /// Bounds captured before a change, so ScreenRectChanged can report both the old and the
        /// new rectangle.
        /// </summary>
        private Rectangle oldScreenRect;
        private Tree<NumId?, ITrackPanelNode> trackTree;
        /// <summary>
        /// Sorted by TrackPanelNode.SortNodeList; the root panel and every sub-panel are given this
        /// same list.
        /// </summary>
        private readonly IList<TrackPanelNode> listNodes; // NOTE: master list
        /// <summary>
        /// Check state of every node at the last notification, add or remove; a leaf counts as
        /// changed only when it differs from this baseline.
        /// </summary>
        private IList<NodeState> listNodeStateCopy;
        /// <summary>
        /// Index 0 is the root panel, created in the constructor; the removal loops stop above it,
        /// so it is never removed. Higher indexes are hover sub-panels in nesting order, so the
        /// last one is drawn on top and hit tests walk from the end.
        /// </summary>
        private readonly IList<TrackPanel> listTrackPanels;
        private readonly HashSet<TrackPanelNode> listHighlightedNodes;
        /// <summary>
        /// Leaf that was just made visible by a click on it; FireTrackStateChangedEvent announces
        /// it as highlighted after TrackStateChanged.
        /// </summary>
        private TrackPanelNode reHighlightedNode;
        private const int DEFAULT_DELAY_MS = 700;
        private const int SUB_PANEL_OFFSET = 36;
        /// <summary>
        /// MouseOut moves the pointer to this point so that no panel or node contains it.
        /// </summary>
        private const int INVALID_COORDINATE = -9999;
        private readonly BalloonContainer.BalloonHostHelper balloonHelper;
        private Timer timerDelay;
        /// <summary>
        /// Visibility changes not yet reported; it is set to null on each firing and created again
        /// on demand.
        /// </summary>
        private IList<TrackVisibilityInfo> changedTracks;

        public TrackPanelController(BalloonContainer.BalloonHostHelper balloonHelper, bool canHaveSequence) {
            this.balloonHelper = balloonHelper;
            CanHaveSequence = canHaveSequence;
            listNodes = new List<TrackPanelNode>();
            listNodeStateCopy = new List<NodeState>();
            listHighlightedNodes = new HashSet<TrackPanelNode>();
            listTrackPanels = new List<TrackPanel> { new TrackPanel(null, this, true) };
            style = TrackPanelStyle.Left;
            // The default 700 ms timer only delays TrackStateChanged after parent clicks; it is
            // created stopped.
            timerDelay = new Timer { Interval = DEFAULT_DELAY_MS };
            timerDelay.Tick += TimerDelay_Tick;
            pulsar = new Pulsar();
            pulseCounts = new QualaraDictionary<string, int>();
        }

        public void Dispose() {
            DisposeTimer();
            if (pulse != null) {
                pulse.Dispose();
                pulse = null;
            }
        }

        public bool AddNodes(IEnumerable<ITrackPanelNode> nodes) {
            nodes = QualaraUtil.CastList<ITrackPanelNode>(nodes);
            if (nodes == null || !nodes.Any()) return false;
            // Stopping the timer does not fire the pending changes; they stay in changedTracks
            // until the next notification.
            if (timerDelay.Enabled) timerDelay.Stop();
            oldScreenRect = ScreenRect;
            
            lock (syncRoot) {
                var nAdded = 0;
                var anyBlinking = false;

                foreach (var info in nodes) {
                    if (info == null) continue;
                    // A node counts as a duplicate when the track name matches and both have a
                    // TrackId or both lack one; for example a named node with an id and one with
                    // the same name but no id are both kept.
                    if (listNodes.Any(n => n.Data.TrackName.Equals(info.TrackName) && !n.Data.TrackId.HasValue == !info.TrackId.HasValue)) continue;
                    
                    var node = new TrackPanelNode { Data = (TrackPanelNodeInfo) info, CheckState = info.CheckState};
                    int count;
                    // A track that was marked busy before it was added starts blinking at once if
                    // its counter is above zero.
                    if (pulseCounts.TryGetValue(info.TrackName, out count)) {
                        var blinking = count > 0;
                        node.Data.IsBlinking = blinking;
                        anyBlinking |= blinking;
                    }
                    listNodes.Add(node);
                    nAdded++;
                }
                if (nAdded <= 0) return false;
                
                listNodes.Sort(TrackPanelNode.SortNodeList);
                // The tree is rebuilt from the whole list rather than extended, keyed by NodeId
                // and linked by ParentNodeId.
                trackTree = new Tree<NumId?, ITrackPanelNode>(n => n.NodeId, n => n.ParentNodeId, null) { RecursiveChecking = true};
                trackTree.AddNodes(listNodes);
                // Parent blink flags are recomputed from their leaves before deciding whether the
                // pulse must run.
                UpdateTreePulseStates();
                EnablePulsing(anyBlinking || listNodes.Any(n => n.Data.IsBlinking));
                listTrackPanels[0].Nodes = listNodes;
                // Resets the baseline, so newly added nodes are not reported as visibility
                // changes.
                MakeCheckStateCopy();
            }
            DirtyRectangleChanged?.Invoke(this, new DirtyRectangleChangedEventArgs(ScreenRect));
            ScreenRectChanged?.Invoke(this, new ScreenRectChangedEventArgs(oldScreenRect, ScreenRect));
            return true;
        }

        /// <summary>
        /// Returns how many nodes were removed, including emptied ancestors. Names that are not
        /// found, or that name a node with children, are skipped.
        /// </summary>
        public int RemoveNodes(IEnumerable<string> trackNames) {
            oldScreenRect = ScreenRect;
            var nRemoved = 0;
            lock (syncRoot) {
                foreach (var trackName in trackNames) {
                    // Try to find and remove the node; then walk up and remove each parent node that ends without any children
                    var targetNode = listNodes.Where(n => n.Data.TrackName.Equals(trackName)).FirstOrDefault();
                    if (targetNode == null || targetNode.HasChildren) continue;
                    var parentId = targetNode.Data.ParentNodeId;
                    if (trackTree.TryRemoveNode(targetNode.Data)) {
                        listNodes.Remove(targetNode);
                        nRemoved++;
                    }
                    // Climbs while ancestors report no children: removing leaf A, the only child
                    // of G, also removes G and then G's parent if it is now empty, giving a count
                    // of 2 or more; it stops at the first ancestor that still has children.
                    while (parentId.HasValue) {
                        var id = parentId.Value;
                        targetNode = listNodes.Where(n => n.Data.NodeId == id).FirstOrDefault();
                        if (targetNode == null || targetNode.HasChildren) break;
                        parentId = targetNode.Data.ParentNodeId;
                        if (trackTree.TryRemoveNode(targetNode.Data)) {
                            listNodes.Remove(targetNode);
                            nRemoved++;
                        }
                    }
                }
                if (nRemoved > 0) {
                    listTrackPanels[0].Nodes = listNodes;
                    // Removing a blinking leaf can clear its parents' blinking, so the states are
                    // recomputed before the pulse is re-evaluated.
                    var anyBlinking = UpdateTreePulseStates();
                    EnablePulsing(anyBlinking || listNodes.Any(n => n.Data.IsBlinking));
                    MakeCheckStateCopy();
                }
            }
            if (nRemoved > 0) {
                DirtyRectangleChanged?.Invoke(this, new DirtyRectangleChangedEventArgs(ScreenRect));
                ScreenRectChanged?.Invoke(this, new ScreenRectChangedEventArgs(oldScreenRect, ScreenRect));
            }
            return nRemoved;
        }
        
        /// <summary>
        /// Only nodes that carry a TrackId are searched, and the first match is used; an unknown id
        /// does nothing.
        /// </summary>
        public void SetTrackVisible(NumId trackId, bool visible) {
            var nodeId = INVALID_NODE_ID;
            foreach (var node in listNodes) {
                if (!node.Data.TrackId.HasValue) continue;
                if (node.Data.TrackId != trackId) continue;
                nodeId = node.Data.NodeId;
                break;
            }
            if (nodeId == INVALID_NODE_ID) return;
            if (!SetCheckState(nodeId, visible ? CheckState.Checked : CheckState.Unchecked, false)) return;
            // No delay is requested, so the change is reported at once, and any changes still
            // waiting on the delay timer go out in the same event.
            CheckAndChangeTrackStates(INVALID_NODE_ID);
        }
        
        public void SetTrackVisible(string trackName, bool visible) {
            if (string.IsNullOrEmpty(trackName)) return;
            var nodeId = INVALID_NODE_ID;
            foreach (var node in listNodes) {
                // Matches the first node with this exact track name, whether it is a leaf or a
                // parent.
                if (!trackName.Equals(node.Data.TrackName)) continue;
                nodeId = node.Data.NodeId;
                break;
            }
            if (nodeId == INVALID_NODE_ID) return;
            if (!SetCheckState(nodeId, visible ? CheckState.Checked : CheckState.Unchecked, false)) return;
            CheckAndChangeTrackStates(INVALID_NODE_ID);
        }

        public void SetTrackBusy(NumId trackId, bool busy) {
            // Counters are keyed by track name, so the id is mapped to the first matching node's
            // name; ids with no node are ignored.
            foreach (var n in listNodes) {
                if (!n.Data.TrackId.HasValue) continue;
                if (n.Data.TrackId != trackId) continue;
                SetTrackBusy(n.Data.TrackName, busy);
                return;
            }
        }

        /// <summary>
        /// Busy calls are counted: busy, busy, then not busy leaves the count at 1 and the track
        /// still blinking; a not-busy call at 0 stays at 0.
        /// </summary>
        public void SetTrackBusy(string trackName, bool busy) {
            if (string.IsNullOrEmpty(trackName)) return;
            lock (syncRoot) {
                var count = pulseCounts[trackName];
                if (busy) {
                    count++;
                }
                else if ((count = count - 1) < 0) {
                    count = 0;
                }
                pulseCounts[trackName] = count;
                var blinking = count > 0;
                var node = listNodes.FirstOrDefault(n => trackName.Equals(n.Data.TrackName));
                // The counter is stored even when the track has no node yet. Only a leaf whose
                // blinking state actually flips updates parents, the pulse and the repaint area.
                if (node == null || node.HasChildren || node.Data.IsBlinking == blinking) return;
                node.Data.IsBlinking = blinking;
                ToggleParentPulsing(node.Parent);
                EnablePulsing(blinking || listNodes.Any(n => n.Data.IsBlinking));
                DirtyRectangleChanged?.Invoke(this, new DirtyRectangleChangedEventArgs(node.ScreenRect));
            }
        }

        // NOTE: Propagates any updates to parent nodes
        private void ToggleParentPulsing(Node<NumId?, ITrackPanelNode> parent) {
            // A parent blinks when any of its children blinks. The climb stops at the first
            // ancestor whose state does not change, since every ancestor above it already matches.
            if (parent == null) return;
            var blinking = parent.Children.Any(c => c.Data.IsBlinking);
            if (parent.Data.IsBlinking == blinking) return;
            parent.Data.IsBlinking = blinking;
            ToggleParentPulsing(parent.Parent);
        }

        // NOTE: Recursively updates blink state: no children -> leave the current (track) state alone (this may have been set to blinking in the past), with children: compute the state depending on the child states (all non-blinking -> non-blinking)
        private bool UpdateTreePulseStates(ICollection<Node<NumId?, ITrackPanelNode>> nodes = null) {
            // Called without an argument, it starts from the tree's root nodes. It returns whether
            // anything in the given nodes blinks: leaves keep their own flag, and each parent is
            // set to the OR of its children's result.
            if (nodes == null) {
                nodes = trackTree.RootNodes;
            }
            var blinking = false;
            foreach (var node in nodes) {
                if (node.Children == null || node.Children.Count == 0) {
                    // node's blink state stays to its track state
                    blinking = blinking || node.Data.IsBlinking;
                } else {
                    var b = UpdateTreePulseStates(node.Children);
                    node.Data.IsBlinking = b;
                    blinking |= b;
                }
            }
            return blinking;
        }

        public void Render(Graphics g) {
            // Panels are drawn in list order, so deeper sub-panels are painted over the panels
            // they came from.
            foreach (var panel in listTrackPanels) {
                panel.Render(g);
            }
        }

        /// <summary>
        /// Returns true when something changed and handlers were told. While the button is down it
        /// moves the whole control; otherwise it updates hover expansion and highlighting.
        /// </summary>
        public bool MouseMove(MouseEventArgs e) {
            var point = e.Location;
            oldScreenRect = ScreenRect;
            if (bMouseDown) {
                // A press with no movement is not a drag, so MouseUp can still treat it as a
                // click.
                if (point.Equals(oldMousePoint)) return false;

                bMouseDownAndMove = true;
                // Moves Location by the pointer movement: Location (100,50), previous point
                // (10,10) and new point (15,8) give (105,48).
                var deltaX = Location.X + point.X - oldMousePoint.X;
                var deltaY = Location.Y + point.Y - oldMousePoint.Y;
                Location = new Point(deltaX, deltaY);

                MouseDrag?.Invoke(this, new MouseDragEventArgs(oldMousePoint, point, MouseButtons.Left));
                ScreenRectChanged?.Invoke(this, new ScreenRectChangedEventArgs(oldScreenRect, ScreenRect));

                // Stored after the events, so the next drag step is measured from this point.
                oldMousePoint = point;
                UpdateBalloon(point);
                return true;
            }

            var dirtyScreenRect = GetUiChanges(point);
            // No expansion, collapse or highlight change means nothing to repaint.
            if (dirtyScreenRect.IsEmpty) return false;
            DirtyRectangleChanged?.Invoke(this, new DirtyRectangleChangedEventArgs(InflateForShadow(dirtyScreenRect)));
            ScreenRectChanged?.Invoke(this, new ScreenRectChangedEventArgs(oldScreenRect, ScreenRect));
            return true;
        }

        public bool MouseOut(EventArgs e) {
            // Feeds a move far outside every panel into MouseMove, which closes sub-panels,
            // collapses the root and removes highlights.
            return MouseMove(new MouseEventArgs(MouseButtons.None, 0, INVALID_COORDINATE, INVALID_COORDINATE, 0));
        }

        public bool MouseUp(MouseEventArgs e) {
            bMouseDown = false;
            // Releasing after a drag is not a click, so the check state is left alone.
            if (bMouseDownAndMove) {
                bMouseDownAndMove = false;
                return false;
            }

            var point = e.Location;
            var nodeUsedForCheck = INVALID_NODE_ID; // NOTE: we take the clicked parent node, not necessarily the track node, and recursively affect the children
            var checkState = CheckState.Checked;
            var setHighlight = timerDelay.Enabled;
            // Hit-tests from the topmost sub-panel down and stops at the first panel under the
            // point, even when no node there is hit.
            for (var i = listTrackPanels.Count - 1; i >= 0; i--) {
                if (!listTrackPanels[i].Contains(point)) continue;
                foreach (var node in listTrackPanels[i].Nodes) {
                    if (!node.Contains(point)) continue;
                    // Toggles: a checked node becomes unchecked, and any other state (unchecked or
                    // indeterminate) becomes checked.
                    if (node.CheckState == CheckState.Checked) checkState = CheckState.Unchecked;
                    nodeUsedForCheck = node.Data.NodeId;
                    // The notification is delayed when the timer is already running, or when a
                    // parent node is being checked, so further clicks can be gathered into one
                    // event.
                    if (node.HasChildren && checkState == CheckState.Checked) setHighlight = true;
                    break;
                }
                break;
            }

            // Clicks that hit no node leave the id as the sentinel, so SetCheckState returns false
            // and nothing is reported.
            if (!SetCheckState(nodeUsedForCheck, checkState, false)) return false;
            return CheckAndChangeTrackStates(nodeUsedForCheck, setHighlight);
        }

        public bool MouseDown(MouseEventArgs e) {
            // The press is only taken when it lands inside the shadow-inflated bounds; otherwise
            // the caller's handling continues.
            if (!ScreenRect.Contains(e.Location)) return false;
            oldMousePoint = e.Location;
            bMouseDown = true;
            return true;
        }

        public bool Contains(Point point) {
            return listTrackPanels != null && listTrackPanels.Any(panel => panel.Contains(point));
        }
        
        public IList<ITrackPanelNode> GetNodes() {
            // The list is new, but the node data objects in it are the controller's own.
            return listNodes.Select(n => n.Data).ToList();
        }

        /// <summary>
        /// Returns the union of every area that needs repainting after hover expansion, collapse
        /// and highlight changes at the point.
        /// </summary>
        private Rectangle GetUiChanges(Point point) {
            var dirtyRect = Rectangle.Empty;
            var isMouseOnNode = false;
            for (var i = listTrackPanels.Count - 1; i >= 0; i--) {
                if (!listTrackPanels[i].Contains(point)) continue;
                // Hovering over the collapsed root expands it.
                if (i == 0 && listTrackPanels[0].IsHighlighted == false) {
                    listTrackPanels[i].Expand(0);
                    dirtyRect = dirtyRect.SafeUnion(listTrackPanels[i].ScreenRect);
                }

                isMouseOnNode = true;

                // On the node with highlight set
                if (listHighlightedNodes.Any(highlightNode => highlightNode.CheckState == CheckState.Checked && highlightNode.Contains(point))) break;

                var collapsed = false;
                // Closes every sub-panel deeper than the one under the pointer, adding their areas
                // to the repaint region first.
                if (listTrackPanels.Count - 1 > i) {
                    for (var j = listTrackPanels.Count - 1; j > i; j--) {
                        dirtyRect = dirtyRect.SafeUnion(listTrackPanels[j].ScreenRect);
                        listTrackPanels[j].Dispose();
                        listTrackPanels.RemoveAt(j);
                        collapsed = true;
                    }
                }

                if (collapsed) {
                    dirtyRect = dirtyRect.SafeUnion(listTrackPanels[i].ScreenRect);
                }

                // Removes highlights from nodes that are not under the pointer and not expanded,
                // so the chain of parents that opened the visible sub-panels stays lit.
                dirtyRect = DeHighlightNodes(point, dirtyRect);

                foreach (var node in listTrackPanels[i].Nodes) {
                    if (node.Contains(point)) {
                        if (node.HasChildren) {
                            // In Top style the sub-panel opens to the right of the node and 36
                            // pixels down; otherwise 36 pixels right and just below it. For a node
                            // at (10,0) sized 80×20, Left style gives (46,21) and Top style gives
                            // (91,36).
                            var isVertical = style == TrackPanelStyle.Top;
                            var panel = new TrackPanel(node, this, false) {
                                CoordinateOffset = isVertical
                                                       ? new Point(node.CoordinateOffset.X + node.ScreenRect.Width + 1, node.CoordinateOffset.Y + SUB_PANEL_OFFSET)
                                                       : new Point(node.CoordinateOffset.X + SUB_PANEL_OFFSET, node.CoordinateOffset.Y + node.ScreenRect.Height + 1),
                                IsVertical = isVertical,
                                Nodes = listNodes
                            };
                            panel.Expand(0);
                            listTrackPanels.Add(panel);
                            dirtyRect = dirtyRect.SafeUnion(panel.ScreenRect);
                            dirtyRect = dirtyRect.SafeUnion(listTrackPanels[i].ScreenRect);
                        } else {
                            dirtyRect = dirtyRect.SafeUnion(node.ScreenRect);
                        }

                        // Both leaves and parents are highlighted, which raises
                        // HighlightedTrackChanged.
                        HighlightNode(node, true);
                        break;
                    }
                }
                break;
            }

            // The pointer is outside every panel: close all sub-panels, collapse the root and
            // clear the remaining highlight.
            if (!isMouseOnNode) {
                if (listTrackPanels.Count > 1) {
                    for (var j = listTrackPanels.Count - 1; j > 0; j--) {
                        dirtyRect = dirtyRect.SafeUnion(listTrackPanels[j].ScreenRect);
                        listTrackPanels[j].Dispose();
                        listTrackPanels.RemoveAt(j);
                    }
                    dirtyRect = DeHighlightNodes(point, dirtyRect);
                }

                if (listTrackPanels[0].IsHighlighted) {
                    dirtyRect = dirtyRect.SafeUnion(listTrackPanels[0].ScreenRect);
                    listTrackPanels[0].Collapse();
                }

                if (HighlightedTrack != null) {
                    var deHighlightedRect = DeHighlightNode(HighlightedTrack);
                    dirtyRect = dirtyRect.SafeUnion(deHighlightedRect);
                }
            }

            UpdateBalloon(point);

            return dirtyRect;
        }

        private void EnablePulsing(bool enabled) {
            if (enabled) {
                if (pulse != null) return;
                // Does nothing if a pulse is already running; stopping is equally a no-op when
                // none runs, so callers may call this on every change.
                pulse = pulsar.StartSine(OnPulse, 200, 1200, (s, e) => Intensity = 1);
            }
            else {
                if (pulse == null) return;
                pulse.Pulsar.Stop(pulse);
                pulse.Dispose();
                pulse = null;
            }
        }

        private void OnPulse(object amplitude) {
            var amp = (double) amplitude;
            // Maps the amplitude onto 0..1 and clamps it: -1 gives 0, 0 gives 0.5 and 1 gives 1.
            Intensity = Math.Max(0, Math.Min(1, (float)(0.5 + 0.5 * amp)));
            var rect = Rectangle.Empty;
            foreach (var panel in listTrackPanels) {
                // Only the panels' own dirty areas are repainted on each pulse step, not the whole
                // control.
                rect = rect.SafeUnion(panel.DirtyRectangle);
            }
            DirtyRectangleChanged?.Invoke(this, new DirtyRectangleChangedEventArgs(rect));
        }

        /// <summary>
        /// Compares every leaf with the baseline and updates the pending list: a new difference is
        /// added and a leaf that returns to its baseline state is dropped. It then reports at once,
        /// or starts the delay timer when a delay is asked for and some pending track becomes
        /// visible. It always returns true.
        /// </summary>
        private bool CheckAndChangeTrackStates(NumId nodeIdToBeHighlighted, bool isDelayNeeded = false) {
            var setTimer = false;
            var anyStateChanges = false;
            lock (syncRoot) {
                if (changedTracks == null) {
                    changedTracks = new List<TrackVisibilityInfo>();
                }
                foreach (var node in listNodes) {
                    // Parent nodes are skipped; only leaves (tracks) are reported.
                    if (node.HasChildren) continue;

                    var nodeId = node.Data.NodeId;
                    var orgState = listNodeStateCopy.FirstOrDefault(n => n.NodeId == nodeId);
                    var item = changedTracks.FirstOrDefault(t => t.NodeId == nodeId);

                    if (item == null) {
                        // A leaf with no baseline entry always counts as changed.
                        if (orgState == null || node.CheckState != orgState.CheckState) {
                            var state = new TrackVisibilityInfo(nodeId) {
                                TrackId = node.Data.TrackId,
                                TrackName = node.Data.TrackName,
                                NewVisibility = node.CheckState == CheckState.Checked
                            };
                            changedTracks.Add(state);
                            anyStateChanges = true;
                        }
                    }
                    else {
                        // Toggling a leaf twice before the event fires cancels the change, so
                        // nothing is reported for it.
                        if (node.CheckState == orgState.CheckState) {
                            changedTracks.Remove(item);
                            node.Data.IsBlinking = false;
                            anyStateChanges = true;
                        }
                    }
                }
                if (changedTracks.Count > 0) {
                    if (isDelayNeeded) {
                        // The delay applies only when some pending change makes a track visible;
                        // changes that only hide tracks are reported at once.
                        if (changedTracks.Any(t => t.NewVisibility)) {
                            if (!timerDelay.Enabled) {
                                timerDelay.Start();
                            }
                            setTimer = true;
                        }
                    }
                }
            }
            // Cleared on every call, so only the click that made the pending change can request
            // the re-highlight.
            reHighlightedNode = null;
            if (anyStateChanges) {
                DirtyRectangleChanged?.Invoke(this, new DirtyRectangleChangedEventArgs(ScreenRect));
                if (nodeIdToBeHighlighted != INVALID_NODE_ID) {
                    foreach (var item in changedTracks) {
                        // Only a clicked leaf that is now pending as visible is re-highlighted.
                        if (!item.NewVisibility || item.NodeId != nodeIdToBeHighlighted) continue;
                        reHighlightedNode = listNodes.FirstOrDefault(n => n.Data.NodeId == nodeIdToBeHighlighted);
                        break;
                    }
                }
            }

            // When the timer was started, TimerDelay_Tick fires the event later with every change
            // gathered up to then.
            if (!setTimer) {
                FireTrackStateChangedEvent();
            }
            return true;
        }

        private void TimerDelay_Tick(object sender, EventArgs e) {
            FireTrackStateChangedEvent();
        }

        /// <summary>
        /// Sends all pending changes in one event and makes the current check states the new
        /// baseline. Returns early with nothing pending, which also covers a tick after an earlier
        /// call has already flushed.
        /// </summary>
        private void FireTrackStateChangedEvent() {
            if (timerDelay.Enabled) {
                timerDelay.Stop();
            }

            IList<TrackVisibilityInfo> items = null;
            lock (syncRoot) {
                if (changedTracks == null || changedTracks.Count <= 0) return;
                // The list is copied and detached under the lock, so handlers get a fixed list
                // while new changes start a fresh one.
                items = changedTracks.ToList();
                changedTracks = null;
            }

            // Without a new baseline, the changes just reported would be found again by the next
            // comparison.
            MakeCheckStateCopy();

            TrackStateChanged?.Invoke(this, new TrackStateChangedEventArgs(items));

            // Raised after TrackStateChanged, with no previous track, so listeners see the
            // now-visible track as highlighted.
            if (reHighlightedNode != null) {
                HighlightedTrackChanged?.Invoke(this, new HighlightedTrackChangedEventArgs(null, reHighlightedNode.Data));
                reHighlightedNode = null;
            }
        }

        /// <summary>
        /// Extends the rectangle right and down for the shadow: (10,10,100,20) becomes
        /// (10,10,103,26).
        /// </summary>
        private Rectangle InflateForShadow(Rectangle rect) {
            return new Rectangle(rect.X, rect.Y, rect.Width + 3, rect.Height + 6);
        }

        private Rectangle DeHighlightNodes(Point point, Rectangle dirtyRect) {
            var newRect = dirtyRect;
            // Iterates a copy because HighlightNode removes items from the set.
            foreach (var tempNode in listHighlightedNodes.ToList()) {
                if (tempNode.Contains(point) || tempNode.Expanded) continue;
                HighlightNode(tempNode, false);
                newRect = newRect.SafeUnion(tempNode.ScreenRect);
            }
            return newRect;
        }
        
        /// <summary>
        /// Un-highlights only the first highlighted node with the same track name and returns its
        /// area, or an empty rectangle when none matched.
        /// </summary>
        private Rectangle DeHighlightNode(ITrackPanelNode info) {
            var newRect = Rectangle.Empty;
            foreach (var tempNode in listHighlightedNodes.ToList()) {
                if (!tempNode.Data.TrackName.Equals(info.TrackName)) continue;
                HighlightNode(tempNode, false);
                newRect = tempNode.ScreenRect;
                break;
            }
            return newRect;
        }

        private void HighlightNode(TrackPanelNode node, bool highlight) {
            if (node == null) return;
            node.Data.IsHighlighted = highlight;
            if (highlight) {
                listHighlightedNodes.Add(node);
                HighlightedTrackChanged?.Invoke(this, new HighlightedTrackChangedEventArgs(null, node.Data));
            }
            else {
                // Any un-highlight clears the balloon; the next UpdateBalloon with a point
                // rebuilds it from the nodes still highlighted.
                UpdateBalloon(null);
                listHighlightedNodes.Remove(node);
                HighlightedTrackChanged?.Invoke(this, new HighlightedTrackChangedEventArgs(node.Data, null));
            }
        }

        private void UpdateBalloon(Point? point) {
            // A null point removes the balloon.
            if (balloonHelper == null) return;
            if (point == null) {
                balloonHelper.Balloon = null;
                return;
            }
            // Each node gets the balloon left by the previous one, so the result comes from the
            // last node in the set's enumeration order.
            foreach (var node in listHighlightedNodes) {
                balloonHelper.Balloon = node.CreateBalloon(point.Value, balloonHelper.Balloon);
            }
        }

        /// <summary>
        /// Sets orientation and minimum width from Style and HeaderWidth. The header width is
        /// enforced only in Top style, and only when the root is narrower than it; in all other
        /// cases the minimum is reset to 0.
        /// </summary>
        private void ExpandRootPanel() {
            if (listTrackPanels == null || listTrackPanels.Count <= 0) return;
            var rootPanel = listTrackPanels[0];
            rootPanel.MinimumWidth = 0;
            if (style == TrackPanelStyle.Top && headerWidth > 0) {
                if (rootPanel.ScreenRect.Width < headerWidth) {
                    rootPanel.MinimumWidth = headerWidth;
                }
            }
            rootPanel.IsVertical = style == TrackPanelStyle.Top;
            rootPanel.Nodes = listNodes;
        }

        /// <summary>
        /// Returns false only for the sentinel id. The tree applies the new state and the loop
        /// copies each node's resulting state into its data.
        /// </summary>
        private bool SetCheckState(NumId nodeId, CheckState newCheckState, bool bUpdateBlinking = true) {
            if (nodeId == INVALID_NODE_ID) return false;
            trackTree.SetCheckedState(nodeId, newCheckState);
            foreach (var node in listNodes) {
                node.Data.CheckState = node.CheckState;
                // When enabled, every node's blinking flag is set from the new state, not only the
                // nodes that changed.
                if (bUpdateBlinking) {
                    node.Data.IsBlinking = newCheckState == CheckState.Checked;
                }
            }
            return true;
        }

        private void MakeCheckStateCopy() {
            // A new list replaces the old baseline, so entries for removed nodes do not remain.
            listNodeStateCopy = new List<NodeState>();
            foreach (var node in listNodes) {
                listNodeStateCopy.Add(new NodeState { NodeId = node.Data.NodeId, CheckState = node.CheckState});
            }
        }

        private void DisposeTimer() {
            if (timerDelay != null) {
                if (timerDelay.Enabled) {
                    timerDelay.Stop();
                }
                // Unhooking before disposal keeps a replaced timer from calling TimerDelay_Tick
                // again.
                timerDelay.Tick -= TimerDelay_Tick;
                timerDelay.Dispose();
            }
        }
    }
}
