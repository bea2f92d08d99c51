/*
 * Hosts a TransparentSpinnerOverlay and forwards its appearance settings, rotation event and
 * visibility to it, so the spinner shows only while this control is shown. The control itself
 * paints only its Text, centred under the spinner. The overlay is created in the constructor, kept
 * in step with the control's visibility in OnVisibleChanged, and disposed together with the
 * control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A see-through control showing a turning spinner, with its Text below it, while it is visible.
    /// </summary>
    public class TransparentSpinnerControl : TransparentControl
    {
        private readonly TransparentSpinnerOverlay spinner;

        public TransparentSpinnerControl()
        {
            // The overlay is built on this control and centred automatically, matching the
            // DefaultValue of the AutoCenter property.
            spinner = new TransparentSpinnerOverlay(this) {AutoCenter = true};
            spinner.Visible = base.Visible;
        }

        [Browsable(false)]
        public TransparentSpinnerOverlay Spinner => spinner;

        /// <summary>Fires on each turn of the spinner.</summary>
        public event EventHandler SpinnerRotated
        {
            // Handlers are stored on the overlay, so the overlay's rotation raises them, not this
            // control.
            add => spinner.SpinnerRotated += value;
            remove => spinner.SpinnerRotated -= value;
        }

        [DefaultValue(true)]
        public bool AutoCenter
        {
            get => spinner.AutoCenter;
            set => spinner.AutoCenter = value;
        }

        public Color FirstBladeColor
        {
            get => spinner.FirstBladeColor;
            set => spinner.FirstBladeColor = value;
        }

        public Color LastBladeColor
        {
            get => spinner.LastBladeColor;
            set => spinner.LastBladeColor = value;
        }

        public int BladeCount
        {
            get => spinner.BladeCount;
            set => spinner.BladeCount = value;
        }

        public int InnerRadius
        {
            get => spinner.InnerRadius;
            set => spinner.InnerRadius = value;
        }

        public int OuterRadius
        {
            get => spinner.OuterRadius;
            set => spinner.OuterRadius = value;
        }

        public int BladeThickness
        {
            get => spinner.BladeThickness;
            set => spinner.BladeThickness = value;
        }

        public TransparentSpinnerStyle Style
        {
            get => spinner.Style;
            set => spinner.Style = value;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point CenterPoint
        {
            get => spinner.CenterPoint;
            set => spinner.CenterPoint = value;
        }

        public void AutoCenterIfNeeded()
        {
            spinner.AutoCenterIfNeeded();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Keeps the overlay's visibility tied to this control's, so hiding the control also
            // hides the spinner.
            spinner.Visible = Visible;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!spinner.Visible || string.IsNullOrEmpty(Text))
                return;
            var size = e.Graphics.MeasureString(Text, Font);
            var center = spinner.CenterPoint;
            // The text is centred horizontally on the spinner centre, with its top two pixels
            // below the outer radius; with centre (100, 80), OuterRadius 20 and text 40 wide, it
            // is drawn from (80, 102).
            e.Graphics.DrawString(Text, Font, SystemBrushes.ControlText,
                center.X - size.Width / 2, center.Y + spinner.OuterRadius + 2);
        }

        protected override void Dispose(bool disposing)
        {
            // The overlay belongs to this control, so it is disposed here, and only on an explicit
            // Dispose.
            if (disposing)
                spinner.Dispose();
            base.Dispose(disposing);
        }
    }
}
