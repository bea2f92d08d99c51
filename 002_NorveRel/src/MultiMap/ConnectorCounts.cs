namespace NorveRel.MultiMap
{
    /// <summary>
    /// How many features the reference (X) and the other (Y) side hold, and how many of each are
    /// connected to the other side.
    /// </summary>
    public struct ConnectorCounts
    {
        public static readonly ConnectorCounts EMPTY = new ConnectorCounts(0, 0, 0, 0);

        public readonly int RefFeatureCount;
        public readonly int ToFeatureCount;
        public readonly int RefConnectorCount;
        public readonly int ToConnectorCount;

        public ConnectorCounts(int refFeatureCount, int toFeatureCount, int refConnectorCount, int toConnectorCount)
        {
            RefFeatureCount = refFeatureCount;
            ToFeatureCount = toFeatureCount;
            RefConnectorCount = refConnectorCount;
            ToConnectorCount = toConnectorCount;
        }

        /// <summary>
        /// True when neither side holds a feature.
        /// </summary>
        public bool IsEmpty => RefFeatureCount == 0 && ToFeatureCount == 0;
    }
}
