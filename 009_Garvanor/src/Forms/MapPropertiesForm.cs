/*
 * Fills the map properties dialog from a MapPropertiesInfo and the map model currently shown.
 * Before any field is set, the track descriptions are given the names and element counts from the
 * map model. The tracks then fill the grid in OrderNo order, and the row of the track given to the
 * constructor gets the focus.
 */
using System.Linq;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Plate;

namespace Garvanor.Forms
{
    /// <summary>
    /// Shows a map's properties and the descriptions of its tracks, the given track's row focused.
    /// </summary>
    public partial class MapPropertiesForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// The track whose row gets the focus in ShowProperties; null leaves the grid's default
        /// focus.
        /// </summary>
        private readonly NumId? trackId;

        private MapPropertiesForm(NumId? trackId)
        {
            InitializeComponent();
            this.trackId = trackId;
        }

        private void ShowProperties(MapPropertiesInfo info, global::Garvanor.Tracks.MapModel mapModel)
        {
            // the database gives the tracks' descriptions; their names and element counts are the shown map's
            lock (mapModel.SyncRoot)
                foreach (var model in mapModel.TrackModels.Where(m => m.TrackId != null && info.TrackDescriptions.ContainsKey(m.TrackId.Value)))
                {
                    // The dictionary values are objects and are changed in place, so the grid
                    // later shows these names and counts. Tracks with no TrackId, or missing from
                    // info, keep their database values.
                    info.TrackDescriptions[model.TrackId.Value].Name = model.Name;
                    info.TrackDescriptions[model.TrackId.Value].ElementCount = model.ElementCount;
                }
            Text = "Map Properties - " + info.MapName;
            textEditMapSet.Text = info.MapSetName;
            textEditMap.Text = info.MapName;
            textEditAccession.Text = info.Accession;
            textEditRange.Text = ModelUtils.GetLocationText(info.MapStart, info.MapEnd, Maps.ToString(info.DistanceUnit));
            // A null date leaves the box empty; otherwise it uses the current culture's short date
            // pattern.
            textEditUpdated.Text = info.DateUpdated != null ? string.Format("{0:d}", info.DateUpdated.Value) : "";
            memoEditDescription.Text = info.MapDescription;

            var tracks = info.TrackDescriptions.Values.OrderBy(t => t.OrderNo).ToList();
            gridTracks.DataSource = tracks;
            // FindIndex returns -1 when trackId is null or the track is not listed, and then the
            // focus is left alone. The index is taken from the sorted list, so it matches the row
            // order given to the grid.
            int trackRow = tracks.FindIndex(t => trackId != null && t.TrackId == trackId);
            if (trackRow >= 0)
                gridViewTracks.FocusedRowHandle = trackRow;
        }
    }
}
