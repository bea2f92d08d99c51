using System.Windows.Forms;
using Qualara.Db;
using NorveRel.CommonModels;
using Garvanor.Controls;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    public partial class CytobandDetailsForm
    {
        public CytobandDetailsForm(Cytoband cytoband, string mapSetName, string mapName,
            NumId mapId, IMapStage mapStage, bool fromMarkerSearch)
            : this(cytoband, mapSetName, mapName)
        {
        }

        public CytobandDetailsForm(Cytoband cytoband, IMapItem mapItem, IMapStage mapStage)
            : this(cytoband, mapItem.MapSetName, mapItem.MapName, Maps.DistanceUnitFromDbString(mapItem.DistanceUnit) == Maps.DistanceUnitTypes.BP_DU ? 1 : 0)
        {
        }

        /// <summary>The band of a map shown on the stage; one window a marker name.</summary>
        public static void ShowForm(Cytoband cytoband, IMapItem mapItem, Garvanor.Controls.MapStage mapStage, Control parent)
        {
            Hades.Get<CytobandDetailsFormLauncher>().Show(cytoband, mapItem, mapStage, parent);
        }

        /// <summary>
        /// A band found by the marker search, whose map may not be shown; docked to the main
        /// window when asked.
        /// </summary>
        public static void ShowForm(Cytoband cytoband, string mapSetName, string mapName, NumId mapId,
            IMapStage mapStage, bool mustDockToMainForm, Control parent)
        {
            Hades.Get<CytobandDetailsFormLauncher>().Show(cytoband, mapSetName, mapName, mapId, mapStage,
                fromMarkerSearch: true, formParent: mustDockToMainForm ? MainForm.MainFormInstance ?? parent : parent);
        }
    }
}
