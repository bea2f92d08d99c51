/*
 * Adapts three DevExpress controls to the double-range wrapper. The scroll bar keeps fixed native
 * bounds and wires both ValueChanged and Scroll. The zoom and track bars convert their bounds
 * through ToInternal and don't override Attach, so their AttachScroll is never called and Scroll
 * is never raised for them. Each constructor calls Attach after the base constructor has set the
 * range fields.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{
    /// <summary>
    /// Wrapper for <see cref="ScrollBarBase"/>, supporting double ranges for use by the UI.
    /// </summary>
    public class DevExScrollBar : AnyScrollBarImpl<ScrollBarBase>
    {
        public DevExScrollBar(ScrollBarBase control) : base(control)
        {
            Attach();
        }

        /// <summary>
        /// As in the WinForms wrapper, the argument is ignored; Minimum and Maximum change only the
        /// base mapping.
        /// </summary>
        protected override void SetMinimum(double value)
        {
            Control.Minimum = 0;
        }

        protected override void SetMaximum(double value)
        {
            Control.Maximum = NativeRange;
        }

        public override double Value
        {
            get => FromInternal(Control.Value);
            set => Control.Value = ToInternal(value);
        }

        protected override void SetSmallChange(double value)
        {
            // Steps are magnitudes, so no Minimum offset is applied, as in DevExZoomBar.
            Control.SmallChange = ToInternalMagnitude(value);
        }

        protected override void SetLargeChange(double value)
        {
            Control.LargeChange = ToInternalMagnitude(value);
        }

        protected override void AttachValueChanged(System.EventHandler handler)
        {
            Control.ValueChanged += handler;
        }

        protected override void AttachScroll(ScrollEventHandler handler)
        {
            Control.Scroll += handler;
        }

        protected override void Attach()
        {
            base.Attach();
            AttachScroll(OnScroll);
        }
    }

    /// <summary>
    /// Wrapper for <see cref="ZoomTrackBarControl"/>, supporting double ranges for use by the UI.
    /// </summary>
    public class DevExZoomBar : AnyScrollBarImpl<ZoomTrackBarControl>
    {
        public DevExZoomBar(ZoomTrackBarControl zoomBar, int nativeRange = 1000 * 1000) : base(zoomBar, nativeRange)
        {
            Attach();
        }

        /// <summary>
        /// From the Minimum setter this runs after _minimum is stored, so ToInternal(value) is 0
        /// there. Likewise SetMaximum from the Maximum setter yields NativeRange.
        /// </summary>
        protected override void SetMinimum(double value)
        {
            Control.Properties.Minimum = ToInternal(value);
        }

        protected override void SetMaximum(double value)
        {
            Control.Properties.Maximum = ToInternal(value);
        }

        public override double Value
        {
            get => FromInternal(Control.Value);
            set => Control.Value = ToInternal(value);
        }

        protected override void SetSmallChange(double value)
        {
            Control.Properties.SmallChange = ToInternalMagnitude(value);
        }

        protected override void SetLargeChange(double value)
        {
            Control.Properties.LargeChange = ToInternalMagnitude(value);
        }
        
        protected override void AttachValueChanged(System.EventHandler handler)
        {
            Control.ValueChanged += handler;
        }

        /// <summary>
        /// The base Attach never calls this, because DevExZoomBar doesn't override Attach.
        /// </summary>
        protected override void AttachScroll(ScrollEventHandler handler)
        {
            throw new System.NotImplementedException("The zoom bar does not support the Scroll event");
        }
    }

    /// <summary>
    /// Wrapper for <see cref="TrackBarControl"/>, supporting double ranges for use by the UI.
    /// </summary>
    public class DevExTrackBar : AnyScrollBarImpl<TrackBarControl>
    {
        /// <summary>
        /// Example with the default NativeRange 100 and range 0..100: Attach gives native bounds 0
        /// and 100, and ToInternal is the identity. Value 37 stays native 37, SmallChange 1 stays 1
        /// and LargeChange 10 stays 10.
        /// </summary>
        public DevExTrackBar(TrackBarControl control, int nativeRange = 100) : base(control, nativeRange)
        {
            Attach();
        }

        protected override void SetMinimum(double value)
        {
            Control.Properties.Minimum = ToInternal(value);
        }

        protected override void SetMaximum(double value)
        {
            Control.Properties.Maximum = ToInternal(value);
        }

        public override double Value
        {
            // Value is mapped into the native range, and the step sizes are mapped as magnitudes.
            get => FromInternal(Control.Value);
            set => Control.Value = ToInternal(value);
        }

        protected override void SetSmallChange(double value)
        {
            Control.Properties.SmallChange = ToInternalMagnitude(value);
        }

        protected override void SetLargeChange(double value)
        {
            Control.Properties.LargeChange = ToInternalMagnitude(value);
        }

        protected override void AttachValueChanged(System.EventHandler handler)
        {
            // The track bar reports its value changes through EditValueChanged, and that is what
            // ValueChanged forwards.
            Control.EditValueChanged += handler;
        }

        protected override void AttachScroll(ScrollEventHandler handler)
        {
            throw new System.NotImplementedException("The track bar does not support the Scroll event");
        }
    }
}
