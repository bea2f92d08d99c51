/*
 * A DevExpress check box that saves its checked flag as a boxed bool and restores it by casting
 * back.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.GUI;

namespace TorleNex.DevEx
{
    [ToolboxItem(true)]
    public class CheckBoxEx : CheckEdit, ISavedStateProvider
    {
        private System.ComponentModel.IContainer components;

        public CheckBoxEx()
            : base()
        {
            InitializeComponent();
        }

        #region Public Methods
        public bool CollectControlState(out object state)
        {
            state = Checked;
            // Always returns false along with the state.
            return false;
        }

        public void RestoreControlState(object state)
        {
            // A state that is not a bool throws InvalidCastException, and a null state throws
            // NullReferenceException.
            Checked = (bool)state;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
