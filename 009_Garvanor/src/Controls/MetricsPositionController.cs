/*
 * Keeps one selection interval in step between a GeneCompactView and a set of registered position
 * views. A view registers through AddPositionView, which also sets its ParentPositionController to
 * this instance, and only such views may set the selection or forward key presses. A change made
 * through this controller is written to the compact view first, with a flag that mutes its
 * PositionChanged echo, and is then pushed to the registered views, optionally skipping one. A
 * change that starts in the compact view itself arrives through PositionChanged and goes to every
 * registered view.
 */
using System.Windows.Forms;
using Qualara.Common;
using TorleNex.GraphicsDX;
using System;
using System.Collections.Generic;

namespace Garvanor.Controls
{
    public class MetricsPositionController : IMetricsPositionController
    {
        private readonly GeneCompactView _metricsView;

        /// <summary>
        /// A HashSet, so a view is held at most once however often it is added.
        /// </summary>
        private readonly ISet<IMetricsPositionView> _clients = new HashSet<IMetricsPositionView>();
        /// <summary>
        /// True only while SetSelectionOnMetricsAndViews writes the compact view's selection, so
        /// the PositionChanged event raised by that write does not push the same selection to every
        /// view a second time.
        /// </summary>
        private bool _ignoreMetricsSelectionChange;

        /// <summary>
        /// A new array is built on each read, so a caller that changes it alters only its own copy.
        /// </summary>
        public Keys[] NavigationKeys
        {
            get { return new[] { Keys.Left, Keys.Right, Keys.Up, Keys.Down }; }
        }

        public MetricsPositionController(GeneCompactView metricsView)
        {
            _metricsView = metricsView ?? throw new ArgumentNullException(nameof(metricsView));
            _metricsView.PositionChanged += OnMetricsPositionChanged;
        }

        public void AddPositionView(IMetricsPositionView view)
        {
            // Adding a view that is already registered does nothing, and IsClient throws
            // ArgumentNullException for a null view before anything is added.
            if (!IsClient(view))
            {
                _clients.Add(view);
                view.ParentPositionController = this;
            }
        }

        public void RemovePositionView(IMetricsPositionView view)
        {
            // A view counts as registered only if its ParentPositionController still points back
            // here, so a view that was handed to another controller is left in the set.
            if (IsClient(view))
            {
                _clients.Remove(view);
                view.ParentPositionController = null;
            }
        }

        public Interval GetSelection()
        {
            return _metricsView.Selection;
        }

        public void SetSelection(IMetricsPositionView view, Interval nucSelection)
        {
            // A selection from an unregistered view is ignored. The calling view is passed as the
            // view to skip, so it is not sent back the selection it just made.
            if (IsClient(view))
            {
                SetSelectionOnMetricsAndViews(nucSelection, view);
            }
        }

        public void ProcessKeyDownFromPositionView(IMetricsPositionView view, KeyEventArgs e)
        {
            if (!IsClient(view))
                return;

            // Ctrl+Left or Ctrl+Right jumps to the previous or next special position given by the
            // compact view. With Shift, the selection start is kept, so the selection grows;
            // without Shift, the selection collapses to that position.
            if (e.Control)
            {
                if (e.KeyCode == Keys.Right)
                {
                    MoveSelectionToSpecialPos(viewToSkip: null, moveRight: true, keepSelectionStart: e.Shift);
                    e.Handled = true;
                    return;
                }
                if (e.KeyCode == Keys.Left)
                { 
                    MoveSelectionToSpecialPos(viewToSkip: null, moveRight: false, keepSelectionStart: e.Shift);
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // Without Ctrl, Left and Right move by the view's SmallNucStep and Up and Down
                // move by its BigNucStep. A step of zero or less disables that pair of keys, and
                // an unmatched key leaves e.Handled unchanged.
                if (view.SmallNucStep > 0)
                {
                    if (e.KeyCode == Keys.Right)
                    {
                        MoveSelection(viewToSkip: null, nucShift: (int)view.SmallNucStep, keepSelectionStart: e.Shift);
                        e.Handled = true;
                    }
                    else if (e.KeyCode == Keys.Left)
                    {
                        MoveSelection(viewToSkip: null, nucShift: -(int)view.SmallNucStep, keepSelectionStart: e.Shift);
                        e.Handled = true;
                    }
                }
                if (view.BigNucStep > 0)
                {
                    if (e.KeyCode == Keys.Down)
                    {
                        MoveSelection(viewToSkip: null, nucShift: (int)view.BigNucStep, keepSelectionStart: e.Shift);
                        e.Handled = true;
                        return;
                    }
                    if (e.KeyCode == Keys.Up)
                    {
                        MoveSelection(viewToSkip: null, nucShift: -(int)view.BigNucStep, keepSelectionStart: e.Shift);
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        private void SetSelectionOnMetricsAndViews(Interval selection, IMetricsPositionView viewToSkip)
        {
            _ignoreMetricsSelectionChange = true;
            _metricsView.Selection = selection;
            _ignoreMetricsSelectionChange = false;

            // A null viewToSkip means every registered view is updated; otherwise the view that
            // made the change is left out.
            foreach (var client in _clients)
            {
                if (viewToSkip == null || !viewToSkip.Equals(client))
                {
                    client.SetMetricSelection(selection);
                }
            }

        }

        private void OnMetricsPositionChanged(object sender, EventArgs args)
        {
            if (_ignoreMetricsSelectionChange)
                return;
            var selection = _metricsView.Selection;
            // The change came from the compact view, so no view is skipped.
            foreach (var client in _clients)
            {
                client.SetMetricSelection(selection);
            }
        }

        private bool IsClient(IMetricsPositionView view)
        {
            if (view == null)
                throw new ArgumentNullException($"{nameof(IMetricsPositionController)} client is null");

            // Both checks must hold: the view is in the set, and its back reference is this
            // controller.
            return _clients.Contains(view) && view.ParentPositionController.Equals(this);
        }

        private void MoveSelectionToSpecialPos(IMetricsPositionView viewToSkip, bool moveRight, bool keepSelectionStart)
        {
            var newEnd = moveRight ? _metricsView.GetNextSpecialPosition() : _metricsView.GetPreviousSpecialPosition();
            // The End side always moves. Keeping Start gives a range from the old start to the new
            // position, and otherwise both ends are the new position.
            var newStart = keepSelectionStart ? _metricsView.Selection.Start : newEnd;
            SetSelectionOnMetricsAndViews(new Interval(newStart, newEnd), viewToSkip);
        }

        private void MoveSelection(IMetricsPositionView viewToSkip, int nucShift, bool keepSelectionStart)
        {
            var selection = _metricsView.Selection;
            // The shift is negated on the reverse strand, so Right moves toward higher gene
            // coordinates. Example: End 100 and Right with SmallNucStep 3 gives 103 when IsDir is
            // true and 97 when it is false; without Shift the new selection is (103, 103).
            var newEnd = selection.End + (nucShift * (_metricsView.GeneCoords.Span.IsDir ? 1 : -1));
            var newStart = keepSelectionStart ? selection.Start : newEnd;
            SetSelectionOnMetricsAndViews(new Interval(newStart, newEnd), viewToSkip);
        }
    }
}
