namespace NorveRel.Config
{
    /// <summary>
    /// A feature that the resource config file turns on or off, by default or for a group.
    /// </summary>
    public class FeatureConfig
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
    }
}
