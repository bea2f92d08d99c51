using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Forms
{
	/// <summary>
	/// Picks the values of one qualifier filter from the values the qualifier takes, "-- Any --"
	/// first. OK writes the checked values into the filter; "-- Any --", or none checked, stands
	/// alone for any value.
	/// </summary>
	public class QualifierValuesForm : XtraForm
	{
		private readonly QualifierFilter filter;
		private readonly CheckedListBox listValues;

		public QualifierValuesForm(QualifierFilter filter, Func<string, IList<string>> loadValues)
		{
			this.filter = filter ?? throw new ArgumentNullException(nameof(filter));
			Text = "Values of " + filter.Qualifier;
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(320, 400);
			MinimizeBox = MaximizeBox = false;

			listValues = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
			bool any = filter.Values == null || filter.Values.Count == 0 || filter.Values.Contains(QualifierFilter.ANY_VALUE);
			listValues.Items.Add(QualifierFilter.ANY_VALUE, any);
			var values = loadValues?.Invoke(filter.Qualifier) ?? new List<string>();
			foreach (var value in values.Where(v => v != null && v != QualifierFilter.ANY_VALUE).Distinct())
			{
				listValues.Items.Add(value, filter.Values != null && filter.Values.Contains(value));
			}
			// Values already chosen that the list no longer offers stay chosen.
			foreach (var value in (filter.Values ?? new List<string>()).Where(v => v != QualifierFilter.ANY_VALUE && !listValues.Items.Contains(v)))
			{
				listValues.Items.Add(value, true);
			}

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttonOk.Click += (s, e) =>
			{
				var chosen = listValues.CheckedItems.Cast<string>().ToList();
				this.filter.Values = chosen.Count == 0 || chosen.Contains(QualifierFilter.ANY_VALUE)
					? new List<string> { QualifierFilter.ANY_VALUE }
					: chosen;
			};
			buttons.Controls.Add(buttonCancel);
			buttons.Controls.Add(buttonOk);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;

			Controls.Add(listValues);
			Controls.Add(buttons);
		}
	}
}
