namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using ServiceStack;
    using System.Runtime.Serialization;

    /// <summary>
    /// Request to get Legacy linked region annotation coordinates
    /// </summary>
    [DataContract]
    public class GetLegacyLinkedAnnotCoords
    {
        /// <summary>
        /// Gets or sets first track id.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId TrackIdX { get; set; }

        /// <summary>
        /// Gets or sets second track id.
        /// </summary>
        [DataMember(Order = 2)]
        public NumId TrackIdY { get; set; }
    }
}
