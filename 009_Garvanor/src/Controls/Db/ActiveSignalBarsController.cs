/*
 * Draws a signal-strength bar indicator on a WinForms control, based on the latency of the active
 * connections. A provider supplies the connection list and raises a latency event. On that event
 * the controller re-reads the list, updates the tool tip through an optional handler, and asks the
 * host to repaint on the UI thread. When the parent control is disposed, the controller unhooks
 * itself and drops its handlers and its provider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Config;
using DevExpress.XtraBars;
using JetBrains.Annotations;

namespace Garvanor.Controls.Db
{
    public class ActiveSignalBarsController
    {
        /// <summary>
        /// Ordered from slowest to fastest. A threshold's index plus one is the bar count it
        /// grants, so four thresholds give up to four bars.
        /// </summary>
        public static readonly int[] DEFAULT_LATENCY_THRESHOLDS = {1000, 500, 250, 100};

        private IConnectionStatusProvider _connectionStatusProvider;

        /// <summary>
        /// Always sorted in descending order, so GetBars can scan from the smallest threshold
        /// upward. Its length is the total number of bars drawn.
        /// </summary>
        private int[] latencyThresholds;

        private readonly bool designMode;

        public Control Parent { get; private set; }

        public IList<ConnectionStatus> ConnectionStatus { get; set; }

        public IConnectionStatusProvider ConnectionStatusProvider
        {
            get { return _connectionStatusProvider; }
            set
            {
                // The controller detaches from the old provider before attaching to the new one,
                // so a replaced provider no longer triggers refreshes. Assigning null leaves
                // ConnectionStatus unchanged.
                if (_connectionStatusProvider != null)
                {
                    _connectionStatusProvider.ActiveLatencyChanged -= provider_LatencyChanged;
                }

                _connectionStatusProvider = value;

                if (_connectionStatusProvider != null)
                {
                    ConnectionStatus = ConnectionStatusProvider.ActiveConnections;
                    _connectionStatusProvider.ActiveLatencyChanged += provider_LatencyChanged;
                    Refresh();
                }
            }
        }

        // The Parent.Bounds will include any control border, which we generally don't want. So provide
        // an option for specifying the inner bounding rectangle to use for the render.
        //
        public Rectangle ScreenRect { get; set; }

        public IList<int> LatencyThresholds
        {
            // Returns a copy, so callers cannot reorder the internal array.
            get { return latencyThresholds.ToList(); }
            // Null restores the defaults. Any other list is sorted in descending order, so {100,
            // 1000, 250} becomes {1000, 250, 100} and gives three bars in total.
            set { latencyThresholds = value?.OrderByDescending(i => i).ToArray() ?? DEFAULT_LATENCY_THRESHOLDS; }
        }

        /// <summary>
        /// When set, this handler is called instead of Parent.Refresh.
        /// </summary>
        public Action RefreshControlHandler { get; set; }

        [CanBeNull]
        public Action<string> SetToolTipHandler { get; set; }

        public ActiveSignalBarsController([NotNull] Control parent)
        {
            Parent = parent;
            parent.Disposed += parent_Disposed;

            // Cached once at construction. In design mode, Render draws empty bars whatever the
            // connection list holds.
            designMode = GuiUtils.IsDesignMode(Parent);

            ConnectionStatus = null;

            latencyThresholds = DEFAULT_LATENCY_THRESHOLDS;

            ScreenRect = parent.Bounds;
        }

        public void Refresh()
        {
            // Runs on the parent's UI thread. After the parent is disposed, Parent is null and the
            // call does nothing.
            Parent?.UIThread(() =>
            {
                SetToolTip();
                if (RefreshControlHandler != null)
                {
                    RefreshControlHandler();
                }
                else
                {
                    Parent?.Refresh();
                }
            });
        }

        private void SetToolTip()
        {
            if (Parent == null || SetToolTipHandler == null) return;

            string toolTip;
            var connList = ConnectionStatus;
            // Otherwise the tool tip has one line per connection.
            if (ConnectionStatus == null || ConnectionStatus.Count == 0)
            {
                toolTip = "No active connections";
            }
            else
            {
                var sb = new StringBuilder();
                foreach (var conn in connList)
                {
                    sb.AppendLine(conn.ToUserReadableString());
                }

                toolTip = sb.ToString();
            }

            SetToolTipHandler(toolTip);
        }

        private void parent_Disposed(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                Parent.Paint -= parent_Paint;
                Parent.Disposed -= parent_Disposed;
                Parent = null;
            }

            RefreshControlHandler = null;
            SetToolTipHandler = null;
            // Goes through the property setter, which also unsubscribes from the provider's
            // latency event.
            ConnectionStatusProvider = null;
        }

        public virtual void Render(Graphics g, Rectangle screenRect)
        {
            int bars;
            bool warning;

            // Read once into a local, so the null check and GetBars work on the same list even if
            // the provider event reassigns the property meanwhile.
            var connList = ConnectionStatus;

            if (designMode)
            {
                bars = 0;
                warning = false;
            }
            else if(connList == null)
            {
                // With no list outside design mode, nothing is drawn. An empty list still draws
                // the frame with zero bars.
                return;
            }
            else
            {
                bars = GetBars(connList, out warning);
            }

            g.RenderSignalBars(screenRect, latencyThresholds.Length, bars, 2, warning);
        }

        private void parent_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            // An empty ScreenRect falls back to the parent's full bounds.
            Render(g, ScreenRect.IsEmpty ? Parent.Bounds : ScreenRect);
        }

        // 'latencyMillis' is allowed to be null (meaning 'not connected'), so no control connection (zero bars).
        //
        public static int GetBars(long? latencyMillis, IList<int> latencyThresholds = null)
        {
            if (!latencyMillis.HasValue) return 0;

            latencyThresholds = latencyThresholds ?? DEFAULT_LATENCY_THRESHOLDS;
            for (var i = latencyThresholds.Count - 1; i >= 0; i--)
            {
                // With the defaults, 80 ms passes the check at i=3 and gives 4 bars, 300 ms first
                // passes at i=1 and gives 2, and 900 ms gives 1.
                if (latencyMillis < latencyThresholds[i]) return (i + 1);
            }

            return 1; // At least show 1 bar if connected, but latency > 1 second.
        }

        /// <param name="warning">whether or not the current conn is considered problematic, despite having latency</param>
        private int GetBars(IList<ConnectionStatus> connList, out bool warning)
        {
            if (connList == null || connList.Count == 0)
            {
                warning = false;
                return 0;
            }

            // Only the first connection's latency decides the bar count, while the warning flag
            // considers every connection.
            var latencyMillis = connList.First().LatencyMillis;
            warning = connList.Any(c => c.Warning != null);

            return GetBars(latencyMillis, this.latencyThresholds);
        }

        private void provider_LatencyChanged(object sender, EventArgs e)
        {
            if (ConnectionStatusProvider == null) return;

            ConnectionStatus = ConnectionStatusProvider.ActiveConnections;
            Refresh();
        }

        /// <summary>
        /// Binds the controller to a DevExpress bar item: repaints refresh the item and the tool
        /// tip text goes into its Hint.
        /// </summary>
        public static ActiveSignalBarsController Attach(Control parent, BarItem item)
        {
            return new ActiveSignalBarsController(parent)
            {
                RefreshControlHandler = item.Refresh,
                SetToolTipHandler = t => item.Hint = t,
            };
        }
    }
}
