/*
 * Configures a map browser control at construction: outside the designer it resolves a session
 * logger, installs Garvanor tree and list models that it disposes along with the control, and
 * applies quality settings when a loader resolves; in every mode, tooltip text is converted from
 * HTML.
 */
using System.ComponentModel;
using Qualara.GUI;
using NorveRel.Session;
using NorveRel.Tree;
using EvtaTo.HtmlTextParser;
using LandaNor;
using Garvanor.IoC;
using Garvanor.Map;

namespace Garvanor.Controls
{
    public class GarvanorMapBrowserControl : MapBrowserControl
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MapStage MapStage { get; set; }

        public GarvanorMapBrowserControl()
        {
            if (!GuiUtils.IsDesignMode(this))
            {
                Logger = Hades.Get<ISessionLogger>(this);
    
                var mapSetTreeModel = new GarvanorMapSetTreeModel(this) {Logger = Logger};
                MapSetTreeModel = mapSetTreeModel;
                MapListModel = new GarvanorMapListModel(this);
                Disposed += (s, e) =>
                {
                    // These casts assume the models were not replaced with other types after
                    // construction.
                    if (MapSetTreeModel != null) ((GarvanorMapSetTreeModel)MapSetTreeModel).Dispose();
                    if (MapListModel != null) ((GarvanorMapListModel)MapListModel).Dispose();
                };

                // Use Hades configured values
                MapSetQualityConfigLoader qualityConfig = Hades.Get<MapSetQualityConfigLoader>();
                if (qualityConfig != null)
                {
                    SetMapSetQualityProperties(qualityConfig.QualityStateImages, qualityConfig.QualifierName);
                }
            }

            // This is set outside the design-mode check, so the designer instance also gets it.
            TooltipTextConverter = HtmlTextConverter.HtmlToDevExpress;
        }
    }
}
