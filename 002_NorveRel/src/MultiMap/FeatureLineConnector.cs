/*
 * Two value types give a single link between positions on two lines. Each also acts as a plot
 * point, with X as the "from" coordinate and Y as the "to" coordinate. LineConnector holds bare
 * coordinates and reports no features. FeatureLineConnector keeps both features and takes its
 * coordinates from their centers. Flip returns a new connector with the two sides swapped.
 */
using Qualara.Statistics.Clustering;

namespace NorveRel.MultiMap
{
    public struct LineConnector : ILineConnector, IPlotPoint
    {
        public readonly double FromUnits;
        public readonly double ToUnits;


        public LineConnector(double fromUnits, double toUnits)
        {
            FromUnits = fromUnits;
            ToUnits = toUnits;
        }

        public double FromCoordUnits
        {
            get { return FromUnits; }
        }

        public double ToCoordUnits
        {
            get { return ToUnits; }
        }

        public ILineFeature FromFeature
        {
            // A bare-coordinate connector has no features on either side, so callers must handle
            // null from FromFeature and ToFeature.
            get { return null; }
        }

        public ILineFeature ToFeature
        {
            get { return null; }
        }

        public double X { get { return FromCoordUnits; } }

        public double Y { get { return ToCoordUnits; } }

        public ILineConnector Flip()
        {
            return new LineConnector(ToUnits, FromUnits);
        }


    }

    public struct FeatureLineConnector : ILineConnector, IPlotPoint
    {
        public FeatureLineConnector(ILineFeature fromFeature, ILineFeature toFeature)
        {
            FromFeature = fromFeature;
            ToFeature = toFeature;
            // The centers are read once, here, and stored in the get-only properties.
            FromCoordUnits = fromFeature.GetCenter();
            ToCoordUnits = toFeature.GetCenter();
        }

        public double FromCoordUnits { get; }

        public double ToCoordUnits { get; }

        public ILineFeature FromFeature { get; }

        public ILineFeature ToFeature { get; }

        public double X { get { return FromCoordUnits; } }

        public double Y { get { return ToCoordUnits; } }

        public ILineConnector Flip()
        {
            // Flipping goes back through the constructor, so both centers are read again from the
            // swapped features.
            return new FeatureLineConnector(ToFeature, FromFeature);
        }
    }
}
