/*
 * Fills multi-map export cells with feature display names: the reference feature's own name, or,
 * for a connector, the name of whichever end the reverse flag selects.
 */
namespace NorveRel.MultiMap
{
    public class AnnotMultiMapExportModel : MultiMapExportModel
    {
        public AnnotMultiMapExportModel() : base()
        {

        }

        protected override object ExtractRefCellValue(IVarietyLine referenceLine, ILineFeature feature)
        {
            return feature.DisplayName;
        }

        protected override object ExtractConnectedCellValue(IVarietyLine connectedLine, ILineConnector connector, bool reverse)
        {
            // Throws InvalidCastException for any other connector type.
            FeatureLineConnector flc = (FeatureLineConnector)connector;
            if (reverse)
            {
                return flc.FromFeature.DisplayName;
            }
            else
            {
                return flc.ToFeature.DisplayName;
            }
        }
    }
}
