/*
 * Carries the settings of a genbank export: a track's identifiers, name and method, and a map and
 * map-set with a region of that map. The ExportFileOptions property passes them both ways: reading
 * it builds a GenbankExportFileOptions from six private fields, and writing it copies those six
 * values back into the fields.
 */
using System.ComponentModel;
using Qualara.Db;
using NorveRel.Export;
using DevExpress.XtraEditors;

namespace LandaNor.ExportEngine.UI.Controls
{
    [Description("Displays controls to set options for exporting in genbank format.")]
    public partial class GenbankExportFileOptionsControl : XtraUserControl
    {
        private NumId TrackId;
        private string TrackName;
        private string TrackMethod;
        private NumId MapId;
        private NumId MapSetId;
        private Qualara.Common.IntervalD MapRegion;


        public GenbankExportFileOptionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected file export options.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Description("The selected file export options.")]
        public ExportFileOptions ExportFileOptions
        {
            get
            {
                // Each read builds a new options object from the fields as they stand.
                var options = new GenbankExportFileOptions();
                options.TrackId = this.TrackId;
                options.TrackName = this.TrackName;
                options.TrackMethod = this.TrackMethod;
                options.MapId = this.MapId;
                options.MapSetId = this.MapSetId;
                options.MapRegion = this.MapRegion;
                return options;
            }

            set
            {
                // The `as` cast yields null both for null and for any other ExportFileOptions
                // type, so both cases go to ClearControls and then return before any field is
                // copied.
                var options = value as GenbankExportFileOptions;
                if (options == null)
                {
                    ClearControls();
                    return;
                }
                this.TrackId = options.TrackId;
                this.TrackName = options.TrackName;
                this.TrackMethod = options.TrackMethod;
                this.MapId = options.MapId;
                this.MapSetId = options.MapSetId;
                this.MapRegion = options.MapRegion;
            }
        }

        private void ClearControls()
        {
        }
    }
}
