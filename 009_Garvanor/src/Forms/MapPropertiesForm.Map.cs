using Qualara;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.DataStore;
using Garvanor.IoC;
using Garvanor.Tracks;

namespace Garvanor.Forms
{
    public partial class MapPropertiesForm
    {
        public PropertyStore PropertyStore { get; set; }

        public MapPropertiesForm(MapModel mapModel) : this(mapModel, null)
        {
        }

        /// <summary>
        /// Loads the map's properties off the UI thread and shows them once they arrive, the row
        /// of the given track focused.
        /// </summary>
        public MapPropertiesForm(MapModel mapModel, NumId? trackId) : this(trackId)
        {
            if (GuiUtils.IsDesignMode(this) || mapModel == null)
                return;
            PropertyStore = Hades.Get<PropertyStore>();
            Load += (s, e) => this.SingleTaskAsync(id => PropertyStore.LoadMapProperties(id),
                (id, info) => { if (info != null) ShowProperties(info, mapModel); }, mapModel.MapId);
        }
    }
}
