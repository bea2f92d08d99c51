/*
 * Shows one cytoband's fields and its map's names in text boxes; the public constructors pass a
 * bias of 1 when the map's distance unit is bp, else 0.
 */
using NorveRel.CommonModels;

namespace Garvanor.Forms
{
    /// <summary>
    /// Shows one chromosome band: its name, band, stain, organism, map and location in bp.
    /// </summary>
    public partial class CytobandDetailsForm : DevExpress.XtraEditors.XtraForm
    {
        private CytobandDetailsForm(Cytoband cytoband, string mapSetName, string mapName, int bias = 0)
        {
            InitializeComponent();
            Text = "Cytoband " + cytoband.MarkerName;
            textEditName.Text = cytoband.Name;
            textEditBand.Text = cytoband.MarkerName;
            textEditStain.Text = cytoband.GieStain.ToString();
            textEditOrganism.Text = cytoband.OrganismName;
            textEditMap.Text = mapSetName + " / " + mapName;
            // The bias shifts both ends alike: a start of 999 with bias 1 shows as "1,000",
            // grouped by the current culture.
            textEditLocation.Text = (cytoband.Start + bias).ToString("N0") + " - " + (cytoband.End + bias).ToString("N0") + " bp";
        }
    }
}
