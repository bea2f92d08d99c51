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
            // A bp scaffold's model is zero-based and shown one-based, as its balloon shows it.
            var shift = mapping is ScaffoldBpMapping ? 1 : 0;
            textEditLocation.Text = (mapping.GetIntStart() + shift) + " - " + (mapping.GetIntEnd() + shift);
            AddQualifiers(mapping);
        }

        /// <summary>The mapping's qualifier table, below its name and span.</summary>
        partial void AddQualifiers(IScaffoldMapping mapping);
    }
}
