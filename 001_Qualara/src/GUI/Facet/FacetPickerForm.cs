/*
 * Shows a FacetFilterModel's items in a checked list and sends the user's checks back to the
 * model. The list is rebuilt from the model whenever the model is set or raises ItemsChanged. The
 * updating flag keeps checks set during a rebuild from being sent back, and a user's check reaches
 * the model later through BeginInvoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI.Facet
{
    /// <summary>
    /// Lists the items of a facet filter model; checking an item picks it for display.
    /// </summary>
    public class FacetPickerForm : Form
    {
        private readonly CheckedListBox listItems;
        private FacetFilterModel model;
        private bool updating;

        public FacetPickerForm()
        {
            listItems = new CheckedListBox {Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false};
            listItems.ItemCheck += listItems_ItemCheck;
            Controls.Add(listItems);
            Text = "Choose Filters";
            ClientSize = new Size(240, 320);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
        }

        public FacetFilterModel Model
        {
            get => model;
            set
            {
                // Unsubscribes from the old model first, so only the current model's changes
                // refill the list.
                if (model != null)
                    model.ItemsChanged -= model_ItemsChanged;
                model = value;
                if (model != null)
                    model.ItemsChanged += model_ItemsChanged;
                FillList();
            }
        }

        private void FillList()
        {
            // Mutes the ItemCheck handler during the rebuild, so checks raised by filling the list
            // never reach the model. The finally clears the flag on every path, including the
            // early return when there is no model.
            updating = true;
            try
            {
                listItems.Items.Clear();
                if (model == null)
                    return;
                foreach (var item in model.Items)
                    listItems.Items.Add(item, model.IsPicked(item));
            }
            finally
            {
                updating = false;
            }
        }

        private void model_ItemsChanged(object sender, EventArgs e)
        {
            FillList();
        }

        private void listItems_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (updating || model == null)
                return;
            // The model's items must be FacetListItem objects, or this cast throws. The item is
            // taken now, before the deferred call, because a refill can change what sits at
            // e.Index.
            var item = (FacetListItem) listItems.Items[e.Index];
            // The list is refilled by the model's change event once the check has been applied.
            BeginInvoke(new Action(() =>
            {
                // NewValue is the state about to be applied, since ItemCheck is raised before the
                // change. BeginInvoke needs the form's window handle, and runs this after the
                // handler returns.
                if (e.NewValue == CheckState.Checked)
                    model.Pick(item);
                else
                    model.Unpick(item);
            }));
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the subscription, so a longer-lived model neither keeps the form reachable nor
            // refills a disposed list.
            if (disposing && model != null)
                model.ItemsChanged -= model_ItemsChanged;
            base.Dispose(disposing);
        }
    }
}
