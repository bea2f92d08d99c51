/*
 * Disposable controller for a panel of track nodes. Nodes are added in batches and removed by
 * track name, and the removal call returns a count. Visibility and busy state can be set either by
 * NumId or by name. Render draws to a Graphics, each mouse handler returns a bool, and Contains
 * tests a point. Layout follows Style, HeaderWidth and Location, while ScreenRect and
 * RootPanelRect are read-only. Events notify listeners of track state, screen and dirty
 * rectangles, highlight changes and mouse drags.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Db;

namespace Garvanor.Elements.TrackPanels
{
    public interface ITrackPanelController : System.IDisposable
    {
        #region Methods
        bool AddNodes(IEnumerable<ITrackPanelNode> nodes);
        int RemoveNodes(IEnumerable<string> trackNames);
        void SetTrackVisible(NumId trackId, bool visible);
        void SetTrackVisible(string trackName, bool visible);
        void SetTrackBusy(NumId trackId, bool busy);
        void SetTrackBusy(string trackName, bool busy);

        void Render(Graphics g);

        bool MouseMove(MouseEventArgs e);

        bool MouseOut(System.EventArgs e);

        bool MouseUp(MouseEventArgs e);

        bool MouseDown(MouseEventArgs e);

        bool Contains(Point p);

        IList<ITrackPanelNode> GetNodes();
        #endregion

        #region Properties
        ITrackPanelNode HighlightedTrack { get; }

        TrackPanelStyle Style { get; set; }

        int HeaderWidth { get; set; }

        Point Location { get; set; }

        Rectangle ScreenRect { get; }

        Rectangle RootPanelRect { get; }

        /// <summary>
        /// Write-only, so the current interval cannot be read back through this interface.
        /// </summary>
        int DelayTimerInterval { set; }

        bool AnyNodesHighlighted { get; }
        #endregion

        #region Events
        event System.EventHandler<TrackStateChangedEventArgs> TrackStateChanged;
        event System.EventHandler<ScreenRectChangedEventArgs> ScreenRectChanged;
        event System.EventHandler<DirtyRectangleChangedEventArgs> DirtyRectangleChanged;
        event System.EventHandler<HighlightedTrackChangedEventArgs> HighlightedTrackChanged;
        event System.EventHandler<MouseDragEventArgs> MouseDrag;

        #endregion

    }


}
