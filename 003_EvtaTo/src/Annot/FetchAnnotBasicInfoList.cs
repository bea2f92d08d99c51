/*
 * Request and response contracts for listing the annotations of one map and group. MapId and
 * GroupId come either from the path on the longer route or from the body or query string on the
 * shorter one. The response holds each annotation as an AnnotProperties, whose protobuf tags are
 * set in AnnotProto.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Annot;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
    [Api("Fetches list of annotations grouped by map_id and group_id.")]
    [Route("/annot/annotbasicinfolist")]
    [Route("/annot/annotbasicinfolist/{MapId}/{GroupId}")]
    [DataContract]
    public class FetchAnnotBasicInfoList
    {
        [DataMember(Order = 1)]
        public NumId MapId { get; set; }

        [DataMember(Order = 2)]
        public NumId GroupId { get; set; }
	}
	
	
	[DataContract]
	public class FetchAnnotBasicInfoListResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		
		[DataMember(Order = 2)]
		public IList<AnnotProperties> Results { get; set; }
	}
}
