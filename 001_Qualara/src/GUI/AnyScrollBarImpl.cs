/*
 * Maps a double range onto an integer native control range, so callers use any Minimum, Maximum
 * and step sizes while the control only sees integers. Property setters store the double values
 * and pass them to abstract Set* hooks; ToInternal and FromInternal do the linear mapping. A
 * subclass constructor must call Attach after this base constructor. SuspendEvents tokens raise a
 * shared counter, and ValueChanged and Scroll are forwarded only while it is zero or less.
 */
using System;
using System.Windows.Forms;
using Qualara.GUI;

namespace TorleNex.Common
{
    /// <summary>
    /// Wrapper for scroll bar controls such as <see cref="DevExpress.XtraEditors.ScrollBarBase"/> and its DevEx implementations.
    /// </summary>
    public abstract class AnyScrollBarImpl<T> : IAnyScrollBar where T : Control
    {
        /// <summary>
        /// Number of integer steps the control spans; the conversions multiply by this and divide
        /// by the double range.
        /// </summary>
        protected readonly int NativeRange;
        protected readonly T Control;

        public Control ParentControl => Control;

        private int suspendCount;
        private double _minimum;
        private double _maximum;
        private double _smallChange;
        private double _largeChange;

        protected abstract void SetMinimum(double value);

        public virtual double Minimum
        {
            get => _minimum;
            set
            {
                _minimum = value;
                SetMinimum(value);
            }
        }

        public bool Visible
        {
            get => Control.Visible;
            set => Control.Visible = value;
        }

        protected abstract void SetMaximum(double value);

        public virtual double Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                SetMaximum(value);
            }
        }

        public abstract double Value { get; set; }

        protected abstract void SetSmallChange(double value);

        public virtual double SmallChange
        {
            get => _smallChange;
            set
            {
                _smallChange = value;
                SetSmallChange(value);
            }
        }

        protected abstract void SetLargeChange(double value);

        public virtual double LargeChange
        {
            get => _largeChange;
            set
            {
                _largeChange = value;
                SetLargeChange(value);
            }
        }

        /// <summary>
        /// Each instance raises suspendCount once, and Dispose lowers it once and then forgets the
        /// parent. Repeated Dispose calls therefore leave the counter balanced, and nested
        /// suspensions stack.
        /// </summary>
        public class SuspendTracker : IDisposable
        {
            private AnyScrollBarImpl<T> parent;

            public SuspendTracker(AnyScrollBarImpl<T> parent)
            {
                this.parent = parent;
                parent.suspendCount++;
            }

            public void Dispose()
            {
                if (parent != null)
                {
                    parent.suspendCount--;
                    parent = null;
                }
            }
        }

        public event EventHandler ValueChanged;
        public event ScrollEventHandler Scroll;

        /// <summary>
        /// Example with the defaults Minimum 0, Maximum 100 and NativeRange 1,000,000:
        /// ToInternal(25) gives 250,000 and FromInternal(250,000) gives 25. The Magnitude variants
        /// skip the Minimum offset, so SmallChange 1 becomes 10,000.
        /// </summary>
        protected int ToInternal(double value) => (int) ((value - Minimum) * NativeRange / (Maximum - Minimum));
        protected int ToInternalMagnitude(double value) => (int)(value * NativeRange / (Maximum - Minimum));
        protected double FromInternal(double value) => value * (Maximum - Minimum) / NativeRange + Minimum;
        protected double FromInternalMagnitude(double value) => value * (Maximum - Minimum) / NativeRange;

        public IDisposable SuspendEvents()
        {
            return new SuspendTracker(this);
        }

        /// <summary>
        /// Control and NativeRange are assigned before Value = 0 because the overriding Value
        /// setter converts through them. The range fields are written directly, so no Set* hook
        /// runs here.
        /// </summary>
        protected AnyScrollBarImpl(T control, int nativeRange = 1000 * 1000)
        {
            Control = control;
            NativeRange = nativeRange;

            _minimum = 0;
            _maximum = 100;
            _smallChange = 1;
            _largeChange = 10;
            Value = 0;
            suspendCount = 0;
        }

        /// <summary>
        /// Sends the native bounds and the current steps to the control, then subscribes
        /// OnValueChanged. Scroll is wired only by subclasses that override this.
        /// </summary>
        protected virtual void Attach()
        {
            SetMinimum(0);
            SetMaximum(NativeRange);
            SetSmallChange(_smallChange);
            SetLargeChange(_largeChange);
            AttachValueChanged(OnValueChanged);
        }

        /// <summary>
        /// Forwards EventArgs.Empty instead of the control's arguments, and drops the event while
        /// any SuspendEvents token is undisposed.
        /// </summary>
        protected virtual void OnValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null && suspendCount <= 0)
            {
                ValueChanged(sender, EventArgs.Empty);
            }
        }

        protected virtual void OnScroll(object sender, ScrollEventArgs e)
        {
            if (Scroll != null && suspendCount <= 0)
            {
                Scroll(sender, e);
            }
        }

        protected abstract void AttachValueChanged(EventHandler handler);
        protected abstract void AttachScroll(ScrollEventHandler handler);
    }
}
