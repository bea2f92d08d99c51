/*
 * Connects a map set tree control to a GarvanorMapSetTreeModel and lets callers set map type
 * filters at any time. The constructor sets the tooltip and external-data display options. If a
 * MapSetQualityConfigLoader can be got from Hades, it also applies that loader's quality state
 * images and qualifier name. Model creation waits for the Load event. FilterMaps holds filters on
 * the control until a Garvanor model exists, and PopulateTree copies any held non-null filters
 * onto the model before the base class builds the tree.
 */
#region Using

using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Session;
using NorveRel.Tree;
using EvtaTo.HtmlTextParser;
using LandaNor;
using Garvanor.IoC;
using Garvanor.Map;

#endregion

namespace Garvanor.Controls
{
    ///<summary>
    /// Map Set tree control that connects with Garvanor databases
    ///</summary>
    public class GarvanorMapSetTreeControl : MapSetTreeWithQualityControl
    {
        /// <summary>
        /// Filters held by FilterMaps while Model is not a GarvanorMapSetTreeModel. A null value
        /// means nothing is held, so PopulateTree leaves the model's matching filter untouched.
        /// </summary>
        private ICollection<MapType> includedMapTypes;
        private ICollection<MapType> excludedMapTypes;

        public GarvanorMapSetTreeControl()
        {
            TooltipTextConverter = HtmlTextConverter.HtmlToDevExpress;
            ShowExternalDataNode = false;

            // The model is created on Load rather than here because it needs this control as its
            // parent.
            Load += GarvanorMapSetTreeControl_Load;

            MapSetQualityConfigLoader qualityConfigLoader = Hades.Get<MapSetQualityConfigLoader>(this);

            // With no loader, the quality properties stay as the base class left them.
            if (qualityConfigLoader != null)
            {
                SetMapSetQualityProperties(qualityConfigLoader.QualityStateImages, qualityConfigLoader.QualifierName);
            }
        }

        /// <summary>
        /// Left in for designer compatibility; GarvanorMapSetTreeModel requires the parent control, which the
        /// designer does not initialize itself
        /// </summary>
        private void GarvanorMapSetTreeControl_Load(object sender, EventArgs e)
        {
            // A model assigned before Load, for example by a caller, is kept rather than replaced.
            if (Model == null)
            {
                Model = new GarvanorMapSetTreeModel(this);
            }

            // Ties the model's cleanup to this control's lifetime: it unsubscribes from
            // recently-used changes and cancels any pending track count.
            Disposed += (s, e2) =>
            {
                ((GarvanorMapSetTreeModel) Model)?.Dispose();
            };

            // Looked up again without the control argument, so the quality settings are applied a
            // second time once the control has loaded.
            MapSetQualityConfigLoader qualityConfigLoader = Hades.Get<MapSetQualityConfigLoader>();

            if (qualityConfigLoader != null)
            {
                SetMapSetQualityProperties(qualityConfigLoader.QualityStateImages, qualityConfigLoader.QualifierName);
            }
        }

        /// <summary>
        /// Before a Garvanor model exists, the filters are stored on the control and applied by
        /// PopulateTree. After that, they go straight to the model.
        /// </summary>
        public void FilterMaps(ICollection<MapType> includedMapTypes = null, ICollection<MapType> excludedMapTypes = null)
        {
            GarvanorMapSetTreeModel newModel = Model as GarvanorMapSetTreeModel;

            if (newModel == null)
            {
                this.includedMapTypes = includedMapTypes;
                this.excludedMapTypes = excludedMapTypes;
            }
            else
            {
                newModel.IncludedMapTypes = includedMapTypes;
                newModel.ExcludedMapTypes = excludedMapTypes;
                // Clearing the held copies stops a later PopulateTree from overwriting these
                // values with older ones.
                this.includedMapTypes = null;
                this.excludedMapTypes = null;
            }
        }

        public override void PopulateTree(bool force = false)
        {
            GarvanorMapSetTreeModel newModel = Model as GarvanorMapSetTreeModel;

            if (newModel != null)
            {
                // Only non-null held filters are copied, so a held null never clears a filter
                // already set on the model.
                if (includedMapTypes != null)
                {
                    newModel.IncludedMapTypes = includedMapTypes;
                }

                if (excludedMapTypes != null)
                {
                    newModel.ExcludedMapTypes = excludedMapTypes;
                }
            }

            base.PopulateTree(force);
        }
    }
}
