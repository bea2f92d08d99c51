/*
 * Shows a cytoband details form through the singleton form controller, keyed by the cytoband's
 * marker name, with a lambda the base can call to build the form. The two overloads differ only in
 * which form constructor the lambda uses.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using Qualara.Db;
using Garvanor.Controls;

namespace Garvanor.Forms {
public class CytobandDetailsFormLauncher: SingletonFormController<CytobandDetailsForm> {
    public CytobandDetailsFormLauncher()

        : base(customCreate: null, parent: null, customInitForm: null) { }

    public void Show(Cytoband cytoband, string mapSetName, string mapName,
        NumId mapId, [CanBeNull] IMapStage mapStage, bool fromMarkerSearch = false,
        Control formParent = null, FormInitHandler customInitForm = null,
        Point? customLocation = null) {

        // The map stage becomes the controller's parent only while no parent is set and only if it
        // is a Control. Later calls keep that first parent.
        parent = parent ?? mapStage as Control;

        base.Show(cytoband.MarkerName, () => new CytobandDetailsForm(
            cytoband: cytoband,
            mapSetName: mapSetName,
            mapName: mapName,
            mapId: mapId,
            mapStage: mapStage,
            fromMarkerSearch: fromMarkerSearch
        ), customInitForm, formParent, customLocation);
    }

    public void Show(Cytoband cytoband, IMapItem mapItem, [CanBeNull] IMapStage mapStage,
        Control formParent = null, FormInitHandler customInitForm = null, Point? customLocation = null) {

        // Same rule as the other overload: a parent already set is never replaced.
        parent = parent ?? mapStage as Control;

        base.Show(cytoband.MarkerName, () => new CytobandDetailsForm(cytoband, mapItem, mapStage),
            customInitForm, formParent, customLocation);
    }
}

}
