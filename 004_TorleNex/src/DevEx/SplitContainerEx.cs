using System;
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The two-panel splitter used across the forms. With SplitterPositionRatio set, the fixed
    /// panel keeps that share of the width (or of the height when not Horizontal) as the control
    /// is resized.
    /// </summary>
    public class SplitContainerEx : SplitContainerControl
    {
        private double? splitterPositionRatio;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double SplitterPositionRatio
        {
            get => splitterPositionRatio ?? 0;
            set
            {
                splitterPositionRatio = value;
                ApplyRatio();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplyRatio();
        }

        private void ApplyRatio()
        {
            if (splitterPositionRatio.HasValue)
                SplitterPosition = (int)Math.Round(splitterPositionRatio.Value * (Horizontal ? Width : Height));
        }
    }
}
