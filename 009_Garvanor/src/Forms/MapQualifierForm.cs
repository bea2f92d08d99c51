using NorveRel.CommonModels;

namespace Garvanor.Forms
{
    /// <summary>
    /// Shows the scaffold map that a scaffold track places: its name and its span on the track.
    /// </summary>
    public partial class MapQualifierForm : DevExpress.XtraEditors.XtraForm
    {
        public MapQualifierForm(ScaffoldMapping mapping)
        {
            InitializeComponent();
            Text = mapping.Name;
            textEditName.Text = mapping.Name;
            textEditLocation.Text = mapping.Start + " - " + mapping.End;
        }
    }
}
