using NorveRel.CommonModels;

namespace Garvanor.Forms
{
    /// <summary>
    /// Shows the scaffold map that a scaffold track places: its name and its span on the track.
    /// </summary>
    public partial class MapQualifierForm : DevExpress.XtraEditors.XtraForm
    {
        public MapQualifierForm(IScaffoldMapping mapping)
        {
            InitializeComponent();
            Text = mapping.Name;
            textEditName.Text = mapping.Name;
            textEditLocation.Text = mapping.GetIntStart() + " - " + mapping.GetIntEnd();
            AddQualifiers(mapping);
        }

        /// <summary>The mapping's qualifier table, below its name and span.</summary>
        partial void AddQualifiers(IScaffoldMapping mapping);
    }
}
