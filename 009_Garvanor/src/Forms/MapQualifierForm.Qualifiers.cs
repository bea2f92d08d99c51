/*
 * Adds a qualifier list to the map qualifier form and opens the form through a launcher resolved
 * from Hades. AddQualifiers puts the list in the layout's third row, the one that stretches,
 * across both columns, and then starts loading the mapping's qualifiers. Closing the form cancels
 * that load.
 */
using System.Windows.Forms;
using NorveRel.CommonModels;
using Garvanor.Controls;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    public partial class MapQualifierForm
    {
        private MapQualifiersControl mapQualifiersControl;

        public static void ShowForm(IScaffoldMapping mapping, Control parent)
        {
            Hades.Get<MapQualifierFormLauncher>().Show(mapping, parent);
        }

        partial void AddQualifiers(IScaffoldMapping mapping)
        {
            mapQualifiersControl = new MapQualifiersControl { Dock = DockStyle.Fill, Name = "mapQualifiersControl" };
            tableLayoutPanel.Controls.Add(mapQualifiersControl, 0, 2);
            tableLayoutPanel.SetColumnSpan(mapQualifiersControl, 2);
            mapQualifiersControl.LoadQualifiers(mapping.MappingId);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Relies on AddQualifiers having created the control, and stops a load still running
            // once the form is gone.
            mapQualifiersControl.CancelLoadQualifiers();
            base.OnFormClosed(e);
        }
    }
}
