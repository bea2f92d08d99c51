using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.CommonModels;

namespace Garvanor.Forms.Search
{
	/// <summary>
	/// The popup of a list selection control: lists the items by label with the given values
	/// picked (or the default value when none is), and OK hands back the values picked.
	/// </summary>
	public class SearchOptionBrowseForm : XtraForm
	{
		private readonly ListBox listBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
		private readonly ICollection<object> initialValues;
		private readonly object defaultValue;

		public SearchOptionBrowseForm(string title, IList<IDropdownItem> allItems, ICollection<object> selectedValues, object defaultValue)
		{
			this.initialValues = selectedValues;
			this.defaultValue = defaultValue;
			Text = title;
			Size = new System.Drawing.Size(360, 420);
			StartPosition = FormStartPosition.CenterParent;
			listBox.DisplayMember = nameof(IDropdownItem.Label);
			listBox.Items.AddRange(allItems.Cast<object>().ToArray());
			listBox.DoubleClick += (s, e) =>
			{
				if (listBox.SelectionMode == SelectionMode.One && listBox.SelectedItem != null)
				{
					DialogResult = DialogResult.OK;
				}
			};
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var buttonCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttonOk = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(buttonCancel);
			buttons.Controls.Add(buttonOk);
			Controls.Add(listBox);
			Controls.Add(buttons);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		/// <summary>One, or several items at a time (the default).</summary>
		public SelectionMode SelectionMode
		{
			get { return listBox.SelectionMode; }
			set { listBox.SelectionMode = value; }
		}

		/// <summary>The values of the items picked, in list order.</summary>
		public ICollection GetSelectedValues()
		{
			return listBox.SelectedItems.Cast<IDropdownItem>().Select(item => item.Value).ToList();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Picked once the selection mode is final, so a single-choice list keeps one value.
			var values = initialValues != null && initialValues.Count > 0 ? initialValues : new[] { defaultValue };
			for (var i = 0; i < listBox.Items.Count; i++)
			{
				if (values.Contains(((IDropdownItem) listBox.Items[i]).Value))
				{
					listBox.SetSelected(i, true);
					if (listBox.SelectionMode == SelectionMode.One) break;
				}
			}
		}
	}
}
