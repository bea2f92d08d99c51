/*
 * Builds a checklist of qualifier filters. It clones the saved filters, merges their qualifiers
 * with those returned by loadQualifiers, and checks an entry only when a saved filter exists for
 * it. Double-clicking an entry, or pressing Values, hands the selected filter and the loadValues
 * callback to QualifierValuesForm; when that dialog returns OK, the entry becomes checked. OK
 * copies the checked entries into NewQualifierFilters, which stays null if the dialog is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Forms
{
	/// <summary>
	/// Picks the qualifiers to filter on from all those known, and the values of each. The
	/// qualifiers already filtered on start checked, with their values; OK gives the checked ones
	/// in NewQualifierFilters.
	/// </summary>
	public class GeneticMapFilterQualifierForm : XtraForm
	{
		private readonly CheckedListBox listQualifiers;
		/// <summary>
		/// Holds the Clone() results of the saved filters, keyed by qualifier. When a qualifier is
		/// saved twice, the later filter replaces the earlier one.
		/// </summary>
		private readonly Dictionary<string, QualifierFilter> filtersByQualifier = new Dictionary<string, QualifierFilter>();
		private readonly Func<string, IList<string>> loadValues;

		public ICollection<QualifierFilter> NewQualifierFilters { get; private set; }

		public GeneticMapFilterQualifierForm(ICollection<QualifierFilter> savedFilters, Func<IDictionary<string, string>> loadQualifiers,
			Func<string, IList<string>> loadValues, string title)
		{
			this.loadValues = loadValues;
			Text = title;
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(380, 460);
			MinimizeBox = MaximizeBox = false;

			// A null collection counts as no saved filters. Null entries and entries without a
			// qualifier are skipped.
			foreach (var saved in savedFilters ?? new QualifierFilter[0])
			{
				if (saved?.Qualifier != null) filtersByQualifier[saved.Qualifier] = (QualifierFilter)saved.Clone();
			}

			listQualifiers = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
			var known = loadQualifiers?.Invoke() ?? new Dictionary<string, string>();
			// Known qualifiers come first, then saved ones that are not known, and Distinct keeps
			// each qualifier once. For example, known {a, b} and saved {b, c} give a, b, c, with
			// only b and c checked.
			foreach (var qualifier in known.Keys.Concat(filtersByQualifier.Keys).Distinct())
			{
				if (!filtersByQualifier.TryGetValue(qualifier, out var filter))
				{
					filter = new QualifierFilter(qualifier, null);
				}
				// A known qualifier's definition overwrites QualifierText, even on a saved filter.
				// A qualifier that is only saved keeps its own text.
				if (known.TryGetValue(qualifier, out var definition)) filter.QualifierText = definition;
				listQualifiers.Items.Add(filter, filtersByQualifier.ContainsKey(qualifier));
			}
			listQualifiers.DoubleClick += (s, e) => EditValues();

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var buttonValues = new Button { Text = "Values...", AutoSize = true };
			// The list of checked entries is taken once, at the click.
			buttonOk.Click += (s, e) => NewQualifierFilters = listQualifiers.CheckedItems.Cast<QualifierFilter>().ToList();
			buttonValues.Click += (s, e) => EditValues();
			buttons.Controls.Add(buttonCancel);
			buttons.Controls.Add(buttonOk);
			buttons.Controls.Add(buttonValues);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;

			Controls.Add(listQualifiers);
			Controls.Add(buttons);
		}

		/// <summary>Edits the values of the selected qualifier, which becomes checked.</summary>
		private void EditValues()
		{
			// With nothing selected, both triggers do nothing.
			if (!(listQualifiers.SelectedItem is QualifierFilter filter)) return;
			using (var form = new QualifierValuesForm(filter, loadValues))
			{
				if (form.ShowDialog(this) != DialogResult.OK) return;
			}
			// The entry is checked only after OK. Refresh repaints the list so the edited entry's
			// text is redrawn.
			listQualifiers.SetItemChecked(listQualifiers.SelectedIndex, true);
			listQualifiers.Refresh();
		}
	}
}
