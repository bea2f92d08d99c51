/*
 * Declares the /search/gdna endpoint. The request carries one NumId. The response returns a single
 * Interval together with the ResponseStatus that every IApiResponse carries.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Search
{
    [Api("Fetches light-weight gdna interval.")]
    [Route("/search/gdna")]
    [DataContract]
    public class FetchGdnaIntervalRequest
    {
        /// <summary>
        /// Id of the genome DNA record whose interval is looked up.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId GdnaId { get; set; }
    }

    [DataContract]
    public class FetchGdnaIntervalResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public Interval Results { get; set; }
    }
}
