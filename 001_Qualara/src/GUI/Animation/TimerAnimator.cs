/*
 * Animates registered items on a background timer and applies each step on the host's UI thread. A
 * caller uses Prepare to record an item's start state, changes the item, and then calls Animate,
 * which records the end state and activates the item. The timer runs only while some item is
 * active. On each tick, progress for every item comes from one shared stopwatch and is collected
 * into pulse records under the dictionary lock. A single UI delegate then applies the pulses,
 * raises AfterPulse and, when the last animation ends, raises AnimationOver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Qualara.Threading;

namespace Qualara.GUI.Animation {

    public class TimerAnimator : IAnimator, IDisposable {

        /// <summary>
        /// Per-item bookkeeping; this dictionary also serves as the lock object for item and timer
        /// state changes.
        /// </summary>
        private readonly IDictionary<GUI.Animation.IAnimatable, AnimatedItemInfo> items;
        private readonly QualaraTimer timer;
        private readonly ISynchronizeInvoke syncContext;
        /// <summary>
        /// Measures time since the timer was last enabled and is reset when animations stop, so
        /// start times are relative to the current run.
        /// </summary>
        private readonly Stopwatch watch;
        /// <summary>
        /// Set while a posted pulse delegate has not yet finished, so later intermediate pulses are
        /// dropped instead of piling up on the UI thread.
        /// </summary>
        private volatile Boolean handlingEventOnUiThread = false;

        public event EventHandler AfterPulse;
        public event EventHandler AnimationOver;

        public void Prepare(GUI.Animation.IAnimatable item) {
            lock (this.items) {
                AnimatedItemInfo info;
                if (!this.items.TryGetValue(item, out info)) {
                    info = new AnimatedItemInfo(item);
                    this.items[item] = info;
                }
                info.StartState = item.GetAnimationState();
            }
        }

        /// <summary>
        /// Returns false when the item was never prepared. The end state is read from the item now,
        /// so the item must already show its final state.
        /// </summary>
        public Boolean Animate(GUI.Animation.IAnimatable item, GUI.Animation.Animation animation, Boolean resetToStart = true) {
            lock (this.items) {
                AnimatedItemInfo info;
                if (!this.items.TryGetValue(item, out info)) {
                    return false;
                }
                info.EndState = item.GetAnimationState();
                // Object.Equals uses the states' own Equals, so an item whose state did not change
                // is dropped at once and only AnimationOver is raised.
                if (Object.Equals(info.StartState, info.EndState)) {
                    RemoveItem(info);
                    if (AnimationOver != null) {
                        syncContext.OnUiThread(
                            delegate { 
                                if (AnimationOver != null) AnimationOver(this, EventArgs.Empty);
                            }
                        );
                    }
                } else {
                    info.Animation = animation;
                    // An item that is already running keeps its original start time and only takes
                    // the new animation, so its progress is still measured from the first start.
                    if (!info.IsActive) {
                        info.StartTimeMillis = watch.ElapsedMilliseconds;
                        info.IsActive = true;
                        if (resetToStart) {
                            // if the state changes without the animator realizing it, we must restore it to the real initial state
                            syncContext.OnUiThread(
                                delegate {
                                    info.Item.SetAnimationState(info.StartState);
                                }
                            );
                        }
                    }
                }
                CheckTimer();
                return true;
            }
        }

        /// <summary>
        /// Removes the item under the lock, then on the UI thread optionally jumps it to its end
        /// state, disposes both states, and raises AnimationOver; an unknown item is ignored.
        /// </summary>
        public void Stop(GUI.Animation.IAnimatable item, Boolean snapToEnd) {
            AnimatedItemInfo info;
            lock (this.items) {
                if (!this.items.TryGetValue(item, out info)) {
                    return;
                }
                this.items.Remove(info.Item);
                CheckTimer();
            }
            syncContext.OnUiThread(
                delegate {
                    if (snapToEnd) {
                        info.Item.SetAnimationState(info.EndState);
                    }
                    DisposeItemState(info);
                }
            );
            syncContext.OnUiThread(
                delegate { 
                    if (AnimationOver != null) {
                        AnimationOver(this, EventArgs.Empty);
                        Refresh();
                    }
                }
            );
        }

        /// <summary>
        /// Empties the dictionary and stops the timer, then on the UI thread sets each removed item
        /// to its end state if snapToEnd is set; AnimationOver is not raised here.
        /// </summary>
        public void StopAll(Boolean snapToEnd) {
            List<KeyValuePair<GUI.Animation.IAnimatable, AnimatedItemInfo>> itemsToStop;
            lock (this.items) {
                itemsToStop = this.items.ToList();
                this.items.Clear();
                CheckTimer();
                foreach (var kvp in this.items) {
                    DisposeItemState(kvp.Value);
                }
            }
            if (snapToEnd) {
                syncContext.OnUiThread(
                    delegate {
                        foreach (var kvp in itemsToStop) {
                            kvp.Key.SetAnimationState(kvp.Value.EndState);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// States are disposed only when the item was actually in the dictionary, so a second call
        /// does nothing.
        /// </summary>
        private void RemoveItem(AnimatedItemInfo info) {
            if (info == null) {
                return;
            }
            if (!this.items.Remove(info.Item)) {
                return;
            }
            DisposeItemState(info);
        }

        private void DisposeItemState(AnimatedItemInfo info) {
            (info.StartState as IDisposable)?.Dispose();
            (info.EndState as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Starts or stops the timer if needed. If the timer is stopped, returns true.
        /// </summary>
        private Boolean CheckTimer() {
            // Enables the timer and starts the stopwatch for the first active item, and stops,
            // resets and disables both when no active item remains; only the stop case returns
            // true, which timer_Elapsed uses to raise AnimationOver.
            Boolean isAnimating = IsAnimating;
            if (!this.timer.Enabled & isAnimating) {
                this.watch.Start();
                this.timer.Enabled = true;
            } else if (this.timer.Enabled && !isAnimating) {
                this.watch.Stop();
                this.watch.Reset();
                this.timer.Enabled = false;
                return true;
            }
            return false;
        }

        public bool IsAnimating {
            get { lock (this.items) { return items.Values.Any(v => v.IsActive); } }
        }

        public int TimerIntervalMillis {
            get { return (Int32)this.timer.Interval; }
            set { this.timer.Interval = value; }
        }

        public TimerAnimator(ISynchronizeInvoke hostControl) {
            this.items = new Dictionary<IAnimatable, AnimatedItemInfo>();
            this.timer = new QualaraTimer("Animator") { AutoReset = true, Interval = 50 };
            this.timer.Elapsed +=this.timer_Elapsed;
            this.syncContext = hostControl;
            this.watch = new Stopwatch();
        }

        private void timer_Elapsed(Object sender, ElapsedEventArgs e) {
            Int64 currentTimeMillis = this.watch.ElapsedMilliseconds;

            List<AnimationPulseInfo> pulses = new List<AnimationPulseInfo>();

            Boolean toEnd = false;
            Boolean animationOver = false;

            lock (this.items) {
                // Copied with ToList because items are removed from the dictionary inside the loop.
                foreach (AnimatedItemInfo info in this.items.Values.Where(info => info.IsActive).ToList()) {
                    Int64 difference = currentTimeMillis - info.StartTimeMillis;
                    // Progress is elapsed time divided by the duration, with the duration floored
                    // at 1 ms to avoid dividing by zero and the result clamped at 0: 50 ms into a
                    // 200 ms animation gives 0.25.
                    Double value = Math.Max(0, difference / Math.Max((Double)info.Animation.DurationMillis, 1));

                    Double newPosition;
                    Boolean snapToEnd;
                    // Below 1 the easing function shapes the position; at or past 1 the item is
                    // marked to snap to its end state and is removed.
                    if (value < 1) {
                        newPosition = info.Animation.Function == null
                            ? value
                            : info.Animation.Function(value);
                        snapToEnd = false;
                    } else {
                        newPosition = 1;
                        snapToEnd = true;
                    }
                    // The pulse copies both states, so the UI delegate does not depend on info after
                    // it is removed.
                    pulses.Add(new AnimationPulseInfo(info.Item, info.StartState, info.EndState, newPosition, snapToEnd, info.Animation.CustomFunction));
                    if (snapToEnd) {
                        this.items.Remove(info.Item);
                        toEnd = true;
                    }
                }
                // The timer is rechecked only when an item has finished, since only then can the
                // set of active items have shrunk.
                if (toEnd) {
                    animationOver = CheckTimer();
                }
            }
            if (pulses.Count > 0) {
                // A pulse that finishes an item is always posted, even while an earlier delegate
                // is still pending, so final states and disposal are not lost.
                if (toEnd || !handlingEventOnUiThread) {
                    handlingEventOnUiThread = true;
                    syncContext.OnUiThread(
                        delegate {
                            foreach (AnimationPulseInfo pulse in pulses) {
                                // When a custom function is given, it replaces the item's own
                                // start-to-end blending and produces the state object directly.
                                if (!pulse.SnapToEnd) {
                                    if (pulse.CustomFunction == null) {
                                        pulse.Item.SetIntermediateState(pulse.StartState, pulse.EndState, pulse.Position);
                                    } else {
                                        pulse.Item.SetAnimationState(pulse.CustomFunction(pulse.Position));
                                    }
                                } else {
                                    // After the final state is applied, the pulse's copies of both
                                    // states are disposed, because the item's info is already
                                    // gone.
                                    pulse.Item.SetAnimationState(pulse.EndState);
                                    (pulse.StartState as IDisposable)?.Dispose();
                                    (pulse.EndState as IDisposable)?.Dispose();
                                }
                            }
                            AfterPulse?.Invoke(this, EventArgs.Empty);
                            if (animationOver) {
                                AnimationOver?.Invoke(this, EventArgs.Empty);
                            }
                            Refresh();
                            // Cleared last, so the next tick can post again only after this batch
                            // and its refresh are done.
                            handlingEventOnUiThread = false;
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Prefers the host's own refresh; a plain Control is invalidated and repainted at once,
        /// and any other host is left untouched.
        /// </summary>
        private void Refresh() {
            IRefreshCapable obj = this.syncContext as IRefreshCapable;
            if (obj != null) {
                obj.RefreshIfNeeded();
            } else {
                Control ctrl = this.syncContext as Control;
                if (ctrl != null) {
                    ctrl.Invalidate();
                    ctrl.Update();
                }
            }
        }

        public void Dispose() {
            this.timer.Dispose();
        }

        private class AnimatedItemInfo {

            public readonly GUI.Animation.IAnimatable Item;

            public Animation Animation;
            public Int64 StartTimeMillis;
            public Object StartState;
            public Object EndState;
            public Boolean IsActive;

            public AnimatedItemInfo(GUI.Animation.IAnimatable item) {
                this.Item = item;
                this.IsActive = false;
            }
        }
        private struct AnimationPulseInfo {

            public readonly GUI.Animation.IAnimatable Item;
            public readonly Object StartState;
            public readonly Object EndState;
            public readonly Double Position;
            public readonly Boolean SnapToEnd;
            public readonly Func<Double, Object> CustomFunction;

            public AnimationPulseInfo(IAnimatable item, Object startState, Object endState, Double position, Boolean snapToEnd, Func<Double, Object> customHandler) {
                this.Item = item;
                this.StartState = startState;
                this.EndState = endState;
                this.Position = position;
                this.SnapToEnd = snapToEnd;
                this.CustomFunction = customHandler;
            }
        }
    }
}
