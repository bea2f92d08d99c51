using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using DevExpress.XtraEditors.Controls;

namespace Garvanor.Forms
{
    /// <summary>
    /// Lists the QTLs of one or more maps, checked when shown on the stage. OK shows only the
    /// checked QTLs, marks the stage filtered when any is left unchecked, and relevels it.
    /// </summary>
    public partial class QtlFilterForm : DevExpress.XtraEditors.XtraForm
    {
        private readonly IShowHideQtl qtlStage;
        private readonly IEnumerable<NumId> shownOutOfList = new NumId[0];

        public QtlFilterForm(IEnumerable<QtlMappingModel> qtls, IShowHideQtl qtlStage, string mapName, MapSetItem mapSetItem)
            : this(new Dictionary<string, IEnumerable<QtlMappingModel>> { { mapName ?? string.Empty, qtls } }, qtlStage, mapSetItem)
        {
        }

        /// <summary>
        /// One item a QTL and map: a QTL mapped twice on a map is listed once.
        /// </summary>
        public QtlFilterForm(IDictionary<string, IEnumerable<QtlMappingModel>> qtlsByMapName, IShowHideQtl qtlStage, MapSetItem mapSetItem)
        {
            InitializeComponent();
            this.qtlStage = qtlStage;
            if (mapSetItem?.DisplayName != null)
                Text += " - " + mapSetItem.DisplayName;

            bool manyMaps = qtlsByMapName.Count > 1;
            foreach (var map in qtlsByMapName)
            {
                foreach (var qtl in map.Value.Select(m => m.Qtl).GroupBy(q => q.QtlId).Select(g => g.First())
                    .OrderBy(q => q.TraitName).ThenBy(q => q.QtlName))
                {
                    string description = (manyMaps ? map.Key + ": " : string.Empty) + qtl.QtlName + " (" + qtl.TraitName + ")";
                    checkedListBoxQtls.Items.Add(new CheckedListBoxItem(qtl, description,
                        qtlStage.IsQtlVisible(qtl) ? CheckState.Checked : CheckState.Unchecked));
                }
            }
        }

        private void buttonCheckAll_Click(object sender, EventArgs e)
        {
            checkedListBoxQtls.CheckAll();
        }

        private void buttonUncheckAll_Click(object sender, EventArgs e)
        {
            checkedListBoxQtls.UnCheckAll();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            var items = checkedListBoxQtls.Items;
            qtlStage.ShowOnlyTheseQtls(items.Where(i => i.CheckState == CheckState.Checked).Select(i => ((QtlModel)i.Value).QtlId).Concat(shownOutOfList).ToList());
            qtlStage.IsFiltered = items.Any(i => i.CheckState != CheckState.Checked);
            qtlStage.Relevel();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
