using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.Db;
using LandaNor;
using Garvanor.Controls;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Forms.Search
{
	/// <summary>
	/// The popup of a map set selection control: the map set tree of the control's model, less the
	/// excluded map types, with the given map sets picked; OK hands back the map sets picked.
	/// </summary>
	public class SearchOptionBrowseMapSetForm : XtraForm
	{
		private readonly GarvanorMapSetTreeModel model;
		private readonly MapSetTreeControl tree = new MapSetTreeControl { Dock = DockStyle.Fill };
		private readonly SimpleButton buttonOk = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK };
		private bool allowAny = true;

		public SearchOptionBrowseMapSetForm(GarvanorMapSetTreeModel model, string title, Collection<MapType> excludeMapTypes)
		{
			this.model = model;
			model.ExcludedMapTypes = excludeMapTypes;
			Text = title;
			Size = new System.Drawing.Size(480, 560);
			StartPosition = FormStartPosition.CenterParent;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var buttonCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttons.Controls.Add(buttonCancel);
			buttons.Controls.Add(buttonOk);
			Controls.Add(tree);
			Controls.Add(buttons);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
			model.MapSetSelected += model_MapSetSelected;
		}

		public bool MultiSelect
		{
			get { return tree.MultiSelect; }
			set { tree.MultiSelect = value; }
		}

		public bool ShowCheckboxes
		{
			get { return tree.ShowCheckboxes; }
			set { tree.ShowCheckboxes = value; }
		}

		/// <summary>If false, OK needs at least one map set picked.</summary>
		public bool AllowAny
		{
			get { return allowAny; }
			set
			{
				allowAny = value;
				UpdateOkButton();
			}
		}

		/// <summary>The ids of the map sets picked; never null.</summary>
		public ICollection<NumId> SelectedMapSetIds
		{
			get { return model.SelectedMapSetIds?.ToList() ?? new List<NumId>(); }
			set { model.SelectedMapSetIds = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The tree is filled once the picked ids and the excluded types are set.
			tree.Model = model;
			UpdateOkButton();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The model outlives the popup, so it lets go of this form.
			model.MapSetSelected -= model_MapSetSelected;
			base.OnFormClosed(e);
		}

		private void model_MapSetSelected(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void UpdateOkButton()
		{
			buttonOk.Enabled = allowAny || SelectedMapSetIds.Count > 0;
		}
	}
}
