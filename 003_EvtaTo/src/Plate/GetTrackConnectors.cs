using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Plate;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Plate {
    /// <summary>
    /// Defines a request for <see cref="GetTrackConnectorsResponse"/>
    /// </summary>
    [Api("Retrieves a list of ribbon-style connectors between two tracks.")]
    [Route("/link/ribbons")]
    [Route("/link/ribbons/{FromMapId}/{ToMapId}")]
    [DataContract]
    public class GetTrackConnectors {
        /// <summary>
        /// The from mapset ID
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId FromMapId { get; set; }

        /// <summary>
        /// The to mapset ID
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public NumId ToMapId { get; set; }
    }

    /// <summary>
    /// Both classes map "/link/ribbons".
    /// </summary>
    [Api("Loads all ribbons on a synteny track in a compressed format.")]
    [Route("/link/ribbons")]
    [Route("/link/ribbons/{TrackId}")]
    [DataContract]
    public class LoadSyntenyTrack : IReturn<System.IO.Stream> {
        /// <summary>
        /// Either TrackId or MapId may be given; both are optional.
        /// </summary>
        [DataMember(Order=1, IsRequired=false)]
        public NumId TrackId { get; set; }

        [DataMember(Order=2, IsRequired=false)]
        public NumId MapId { get; set; }
    }
}
