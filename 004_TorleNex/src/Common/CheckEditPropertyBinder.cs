/*
 * Adapts the DevExpress CheckEdit to BaseCheckBoxPropertyBinder by mapping its four abstract hooks
 * directly onto the control's CheckState property and CheckStateChanged event. The base class can
 * then read, write and watch the three-state value through these hooks without knowing the control
 * type.
 */
using System;
using System.Windows.Forms;
using Qualara.GUI;

namespace TorleNex.Common
{
    /// <summary>
    /// Binds DevExpress.XtraEditors.CheckEdit.
    /// </summary>
    public class CheckEditPropertyBinder : BaseCheckBoxPropertyBinder<DevExpress.XtraEditors.CheckEdit>
    {
        /// <summary>
        /// Creates a CheckEditPropertyBinder instance.
        /// </summary>
        public CheckEditPropertyBinder()
        {
        }


#region BaseCheckboxPropertyBinder<CheckEdit> abstract override

        protected override void SetCheckState(DevExpress.XtraEditors.CheckEdit control, CheckState state)
        {
            control.CheckState = state;
        }

        protected override CheckState GetCheckState(DevExpress.XtraEditors.CheckEdit control)
        {
            return control.CheckState;
        }
        
        protected override void AttachCheckStateChanged(DevExpress.XtraEditors.CheckEdit control, EventHandler handler)
        {
            control.CheckStateChanged += handler;
        }

        /// <summary>
        /// Removal only takes effect for a delegate that compares equal to the one attached, so
        /// callers must pass the same handler they attached.
        /// </summary>
        protected override void DetachCheckStateChanged(DevExpress.XtraEditors.CheckEdit control, EventHandler handler)
        {
            control.CheckStateChanged -= handler;
        }
        #endregion
    }
}
