/*
 * Adapts a WinForms ScrollBar to the double-range wrapper. Its native range is fixed at
 * 0..NativeRange, and values and step sizes go through the base mapping; the constructor's Attach
 * also wires Scroll.
 */
using System.Windows.Forms;

namespace TorleNex.Common
{
    /// <summary>
    /// Wrapper for <see cref="ScrollBar"/>, supporting double ranges for use by the UI.
    /// </summary>
    public class WinFormsScrollBar : AnyScrollBarImpl<ScrollBar>
    {
        public WinFormsScrollBar(ScrollBar control) : base(control)
        {
            Attach();
        }

        /// <summary>
        /// The argument is ignored, so the native bounds stay 0 and NativeRange. A new Minimum or
        /// Maximum only changes the base mapping, so the reported Value moves even though the thumb
        /// doesn't.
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
            // Steps are magnitudes, so no Minimum offset is applied.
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
}
