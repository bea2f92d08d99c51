/*
 * Connects the enum combo logic to a DevExpress ComboBoxEdit, mapping selection, items and edit
 * value onto the editor and its Properties.Items. The field is set before InitComboBox because
 * that call reads the items and subscribes to their changes.
 */
using DevExpress.XtraEditors;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.GUI;

namespace TorleNex.Common
{
    /// <summary>
    /// A wrapper for <see cref="ComboBoxEdit"/>, supporting Enum types and generics for use in the user interface.
    /// </summary>
    public class DeExEnumComboBox<T> : AnyEnumComboBoxImpl<T>
    {
        private readonly ComboBoxEdit comboBox;

        public DeExEnumComboBox(ComboBoxEdit comboBox)
        {
            this.comboBox = comboBox;
            InitComboBox();
        }

        #region Control interface

        protected override int ControlSelectedIndex
        {
            get => comboBox.SelectedIndex;
            set => comboBox.SelectedIndex = value;
        }

        protected override IList<object> ControlItems
        {
            // Returns a new list on each call, so changes to the returned list don't reach the
            // editor; use the setter or ControlRemoveItemAt instead.
            get => comboBox.Properties.Items.Cast<object>().ToList();
            set
            {
                // The clear and the adds are batched between BeginUpdate and EndUpdate, and a null
                // list leaves the editor empty.
                comboBox.Properties.BeginUpdate();
                comboBox.Properties.Items.Clear();
                if (value != null)
                {
                    foreach (var item in value)
                    {
                        comboBox.Properties.Items.Add(item);
                    }
                }
                comboBox.Properties.EndUpdate();
            }
        }

        protected override object ControlEditValue
        {
            get => comboBox.EditValue;
            set => comboBox.EditValue = value;
        }

        protected override void ControlAttachCollectionChanged(System.Action action)
        {
            // This fires on every change, and CollectEnumValues rebuilds its map each time.
            comboBox.Properties.Items.CollectionChanged += (s, e) => action();
        }

        /// <summary>
        /// Always reports success; RemoveItem checks the index range before calling this.
        /// </summary>
        protected override bool ControlRemoveItemAt(int index)
        {
            comboBox.Properties.Items.RemoveAt(index);
            return true;
        }

        #endregion
    }
}
