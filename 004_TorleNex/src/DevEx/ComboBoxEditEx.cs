/*
 * A DevExpress combo box that saves its selected index as state and restores it only when the
 * index is within range. It also exposes its item list and builds a typed enum wrapper around
 * itself.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq.Expressions;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Qualara.GUI;
using TorleNex.Common;

namespace TorleNex.DevEx
{
    [ToolboxItem(true)]
    public class ComboBoxEditEx : ComboBoxEdit, ISavedStateProvider
    {
        private System.ComponentModel.IContainer components;

        public ComboBoxEditEx()
            : base()
        {
            InitializeComponent();
        }

        #region Public Methods
        public bool CollectControlState(out object state)
        {
            state = SelectedIndex;
            return false;
        }

        public void RestoreControlState(object state)
        {
            // A state that is not an int, or an index that is out of range, is ignored silently.
            // For example, index 5 with three items leaves the selection unchanged.
            try
            {
                int stateInt = (int)state;
                if (Properties.Items != null && Properties.Items.Count > stateInt && stateInt >= 0)
                    SelectedIndex = stateInt;
            }
            catch { }
        }
        #endregion

        public ComboBoxItemCollection Items
        {
            get { return Properties.Items; }
        }

        public IAnyEnumComboBox<T> EnumBox<T>()
        {
            // Each call creates a new wrapper over this same combo box.
            return new DeExEnumComboBox<T>(this);
        }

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
