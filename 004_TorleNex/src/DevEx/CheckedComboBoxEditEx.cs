/*
 * A multi-select checked drop-down that wraps each data item in an ItemWrapper. DevExpress
 * displays "Item.<member>" and uses the wrapper itself as each entry's value, so the checked
 * entries can be mapped back to the original objects. Checked items given before DataSource is set
 * are held in checkedItemsCollection, then applied and cleared when DataSource is assigned. The
 * edit value is not kept in sync with the checked items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace TorleNex.DevEx
{
    [ToolboxItem(true)]
    [Description("Drop down list that allows multiple selection and provides GetCheckedItems and SetCheckedItems methods." +
        "SetCheckedItems may be called before setting the DataSource." +
        "WARNING: Do not use Properties.DataSource or Properties.ValueMember")]
    public class CheckedComboBoxEditEx : CheckedComboBoxEdit
    {
        /// <summary>
        /// ThisWrapper returns the struct itself so ValueMember can bind each list entry's Value to
        /// the whole wrapper, which the methods below cast back to reach Item.
        /// </summary>
        private struct ItemWrapper
        {
            public object Item { get; set; }
            public ItemWrapper ThisWrapper { get { return this; } }
        }

        #region Private Fields
        private System.Collections.ICollection dataSource;
        /// <summary>
        /// Pending checked set, used only while dataSource is null; CompleteCheckedItems resets it
        /// to null once it has been applied.
        /// </summary>
        private System.Collections.ICollection checkedItemsCollection;
        #endregion

        #region Constructor
        public CheckedComboBoxEditEx()
            : base()
        {
            Properties.SynchronizeEditValueWithCheckedItems = false;
            Properties.AllowMultiSelect = true;
        }
        #endregion

        #region Public Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.ICollection DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // A null value throws from OfType. After rewrapping, any pending checked items are
                // applied; with none pending, SetCheckedItems(null) does nothing.
                Properties.DataSource = value.OfType<object>().Select(i => new ItemWrapper { Item = i }).ToList();
                SetCheckedItems(checkedItemsCollection);
            }
        }
        [Description("Sets display member used in drop down list (eg Name)")]
        [DefaultValue(null)]
        public string DisplayMember
        {
            get
            {
                string val = Properties.DisplayMember;
                // Strips the wrapper prefix: "Item.Name" has a dot at index 4, so Substring(5)
                // gives "Name"; plain "Item" gives an empty string.
                return val.StartsWith("Item") ? val.Substring(val.Length > 4 && val[4] == '.' ? 5 : 4) : val;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // The "Item." prefix makes the binding read the property of the wrapped
                    // object. ValueMember is forced to ThisWrapper so the unwrapping casts below
                    // hold.
                    Properties.DisplayMember = "Item." + value;
                    if (Properties.ValueMember == null || !Properties.ValueMember.StartsWith("ThisWrapper"))
                        Properties.ValueMember = "ThisWrapper";
                }
                else
                    Properties.DisplayMember = "Item";
            }
        }
        #endregion

        #region Public Methods
        public System.Collections.ICollection GetCheckedItems()
        {
            // Before DataSource is set, this returns the pending collection unchanged, which may
            // be null.
            if (dataSource == null)
                return checkedItemsCollection;
            return Properties.Items.OfType<CheckedListBoxItem>().
                Where(i => i.CheckState == CheckState.Checked).
                Select(i => i.Value).
                OfType<ItemWrapper>().
                Select(w => w.Item).
                ToList();
        }

        public ICollection<T> GetCheckedItems<T>()
        {
            if (dataSource == null)
                return (checkedItemsCollection?.OfType<T>() ?? Enumerable.Empty<T>()).ToList();
            return Properties.Items.OfType<CheckedListBoxItem>().
                Where(i => i.CheckState == CheckState.Checked).
                Select(i => i.Value).
                OfType<ItemWrapper>().
                Select(w => w.Item).
                OfType<T>().
                ToList();
        }

        public void SetCheckedItems(System.Collections.ICollection checkedItems)
        {
            // Returns early for null input, leaving the current checks as they are, or when no
            // data source exists yet, in which case the input is stored as pending.
            if (!BeginCheckingItems(checkedItems))
                return;
            foreach (CheckedListBoxItem item in Properties.Items)
                item.CheckState = checkedItems != null && checkedItems.OfType<object>().Contains(((ItemWrapper)item.Value).Item) ? CheckState.Checked : CheckState.Unchecked;
            CompleteCheckedItems();
        }
        public void SetCheckedItems<T>(ICollection<T> checkedItems)
        {
            if (!BeginCheckingItems(checkedItems))
                return;
            foreach (CheckedListBoxItem item in Properties.Items)
                item.CheckState = checkedItems.Contains((T)((ItemWrapper)item.Value).Item) ? CheckState.Checked : CheckState.Unchecked;
            CompleteCheckedItems();
        }

        private bool BeginCheckingItems<T>(IEnumerable<T> checkedItems)
        {
            if (checkedItems == null)
                return false;
            if (dataSource == null)
            {
                // ToArray takes a snapshot, so later changes to the caller's collection do not
                // affect the pending set.
                checkedItemsCollection = checkedItems.ToArray();
                return false;
            }
            else
                Properties.GetItems();
            return true;
        }

        private bool BeginCheckingItems(System.Collections.ICollection checkedItems)
        {
            if (checkedItems == null)
                return false;
            if (dataSource == null)
            {
                checkedItemsCollection = checkedItems;
                return false;
            }
            else
                Properties.GetItems();
            return true;
        }

        private void CompleteCheckedItems()
        {
            Refresh();
            // Clearing the pending set stops a later DataSource assignment from re-applying stale
            // checks.
            checkedItemsCollection = null;
        }
        #endregion
    }
}
