/*
 * Shows a map-set tree in which each node can carry a quality state image.
 * SetMapSetQualityProperties turns quality display on only when both an image collection and a
 * qualifier name are given. It then stores the qualifier, passes it to the current model and
 * repopulates the tree. The Model setter copies the stored qualifier into any model assigned
 * later. While quality is shown, nodes with no map set get int.MaxValue as their Quality before
 * the tree is populated.
 */
using DevExpress.Utils;

using Qualara.Collections.Generic;
using NorveRel.Tree;
using NorveRel.CommonModels;

namespace LandaNor
{
    public class MapSetTreeWithQualityControl : MapSetTreeControl
    {
        private bool showQuality;
        private string qualityQualifier;

        public override IMapSetTreeModel Model
        {
            get { return base.Model; }
            set
            {
                if (value != null)
                {
                    // The qualifier is set before the base setter runs, so the model already
                    // carries it when the base receives it.
                    value.MapSetQualityQualifier = qualityQualifier;
                }
                base.Model = value;
            }
        }

        public void SetMapSetQualityProperties(ImageCollection qualityStateImages, string qualifierName)
        {
            // Both parts are required: an image collection with an empty name turns quality off
            // and clears all three settings below.
            showQuality = qualityStateImages != null && !string.IsNullOrEmpty(qualifierName);
            if (showQuality)
            {
                qualityQualifier = qualifierName;
                NodeStateImages = qualityStateImages;
                // Names the node field "Quality", which BeforePopulatingWithNewNodes fills for
                // nodes without a map set.
                ImageIndexFieldName = "Quality";
            }
            else
            {
                qualityQualifier = null;
                NodeStateImages = null;
                ImageIndexFieldName = null;
            }
            if (Model != null) { Model.MapSetQualityQualifier = qualityQualifier; }
            PopulateTree(showQuality);
        }

        protected override void BeforePopulatingWithNewNodes(ObservableList<MapSetTreeNode> nodes, ObservableList<string> externalItems)
        {
            base.BeforePopulatingWithNewNodes(nodes, externalItems);
            if (showQuality)
            {
                nodes.ForEach(n =>
                {
                    // Nodes that have a map set keep their existing Quality value.
                    if (n.MapSet == null) { n.Quality = int.MaxValue; }
                });
            }
        }
    }
}
