using System;
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The two-panel splitter used across the forms. Setting SplitterPositionRatio gives the fixed
    /// panel that share of the width (or of the height when not Horizontal); with
    /// AdjustSplitterOnResize on, the panel keeps that share as the control is resized.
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

        [DefaultValue(false)]
        public bool AdjustSplitterOnResize { get; set; }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (AdjustSplitterOnResize)
                ApplyRatio();
        }

        private void ApplyRatio()
        {
            if (splitterPositionRatio.HasValue)
                SplitterPosition = (int)Math.Round(splitterPositionRatio.Value * (Horizontal ? Width : Height));
        }
    }
}
