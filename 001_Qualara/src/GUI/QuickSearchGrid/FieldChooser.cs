/*
 * A checked list box that mirrors a FieldList. Each field whose property name is not masked
 * becomes one item, showing its caption and checked when the field is visible. The control
 * subscribes to the list's events: FieldsChanged rebuilds all items, and FieldVisibilityChanged
 * resyncs only the checks. Checking an item writes back to the matching field's Visible property.
 * Item i always means the i-th unmasked field in list order, and every handler recomputes that
 * mapping the same way. Saving and restoring state is handed on to the field list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Qualara.Collections.Generic;
using Qualara.Db;

namespace Qualara.GUI.QuickSearchGrid
{
    public class FieldChooser : CheckedListBox, ISavedStateProvider
    {
        public FieldChooser()
        {
            ItemCheck += this_ItemCheck;
            Fields = new FieldList();
            // One click toggles the check, instead of first selecting the item.
            CheckOnClick = true;
        }

        private FieldList fields;

        [Description("The set of all available fields")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FieldList Fields
        {
            get { return fields; }
            // Moves both event subscriptions from the old list to the new one, so only the current
            // list drives the items. It then rebuilds at once; assigning null leaves the box
            // empty.
            set
            {
                if (fields == value) return;
                if (fields != null)
                {
                    fields.FieldsChanged -= RebuildItems;
                    fields.FieldVisibilityChanged -= UpdateItemChecked;
                }
                fields = value;
                if (fields != null)
                {
                    fields.FieldsChanged += RebuildItems;
                    fields.FieldVisibilityChanged += UpdateItemChecked;
                }
                RebuildItems(fields, null);
            }
        }

        private IList<string> maskedFields;

        [Description("Fields on this list will never be shown in the listbox")]
        public IList<string> MaskedFields
        {
            get { return maskedFields; }
            // Changes are tracked only when the list is an IObservableList. A plain IList is read
            // at each rebuild, so edits to it appear only when something else triggers a rebuild.
            // Every assignment to a new list forces a full rebuild.
            set
            {
                if (maskedFields == value) return;
                IObservableList oldMaskedFields = maskedFields as IObservableList;
                if (oldMaskedFields != null)
                    oldMaskedFields.ListChanged -= OnMaskedFieldsChanged;
                maskedFields = value;
                IObservableList newMaskedFields = maskedFields as IObservableList;
                if (newMaskedFields != null)
                    newMaskedFields.ListChanged += OnMaskedFieldsChanged;

                OnMaskedFieldsChanged(this, new ListChangedEventArgs(ListChangedType.Reset, 0));
            }
        }

        private void RebuildItems(FieldList sender, EventArgs e)
        {
            // Ignores events raised by a list that is no longer assigned. BeginUpdate and
            // EndUpdate hold back repainting while the items are cleared and re-added.
            if (sender != fields) return;
            BeginUpdate();
            Items.Clear();
            if (fields != null)
            {
                var myFields = fields.Where(f => !IsMasked(f.PropertyName));
                foreach (var field in myFields)
                {
                    Items.Add(field.Caption, field.Visible);
                }
            }
            EndUpdate();
        }

        private bool IsMasked(string fieldName)
        {
            return maskedFields != null && maskedFields.Contains(fieldName);
        }

        /// <summary>
        /// Uses a separate item index that advances only for unmasked fields; for example, fields
        /// A, B (masked) and C map to items 0 and 1. Only items whose check differs from the field
        /// are changed.
        /// </summary>
        private void UpdateItemChecked(FieldList sender, FieldInfo field)
        {
            if (sender != fields) return;
            int index = 0;
            for (int i = 0; i < sender.Count; i++)
            {
                var fieldInfo = sender[i];
                if (IsMasked(fieldInfo.PropertyName)) continue;
                bool value = fieldInfo.Visible;
                if (GetItemChecked(index) != value)
                    SetItemChecked(index, value);
                index++;
            }
        }

        /// <summary>
        /// Finds the field by counting unmasked fields up to the item index, and returns if there
        /// is none. Visible is written only when it differs, which stops the resulting visibility
        /// event from cycling back through UpdateItemChecked.
        /// </summary>
        private void this_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (fields == null) return;
            var field = fields.Where(f => !IsMasked(f.PropertyName)).ElementAtOrDefault(e.Index);
            if (field == null) return;
            bool value = e.NewValue == CheckState.Checked;
            if (field.Visible != value)
                field.Visible = value;
        }

        /// <summary>
        /// Returns the widest caption, measured in the control's font over all Fields including
        /// masked ones, with 1 passed as the fallback. It adds the checkbox glyph width and 10
        /// pixels of padding.
        /// </summary>
        public int GetOptimalWidth()
        {
            using (Graphics g = CreateGraphics())
            {
                var width = Fields.MaxOrDefault(
                    field => g.MeasureString(field.Caption, Font).Width, 
                    1);
                var checkboxSize = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedHot);
                return (int) (checkboxSize.Width + width + COLUMN_PADDING);
            }
        }

        private const int COLUMN_PADDING = 10;

        #region State saving

        /// <summary>
        /// Fills state from the field list when one is set, but reports false in either case.
        /// </summary>
        public bool CollectControlState(out object state)
        {
            if (fields != null)
                fields.CollectControlState(out state);
            else
                state = null;
            return false;
        }

        public void RestoreControlState(object state)
        {
            if (fields != null)
                fields.RestoreControlState(state);
        }

        #endregion

        protected virtual void OnMaskedFieldsChanged(object sender, ListChangedEventArgs e)
        {
            RebuildItems(Fields, e);
        }
    }
}
