/*
 * Declares the /search/maps request and response. The request filters maps by map set accession,
 * map name and an optional map set id, with ExactMatch as a flag. The response returns a list of
 * MapGridViewItem rows.
 */
using Qualara.Db;
using EvtaTo.Rest;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Tree;

namespace EvtaTo.Search
{
    [Api("Searches for maps by id of the the type specified by searchBy.")]
    [Route("/search/maps")]
    [DataContract]
    public class SearchMapsRequest
    {
        [DataMember(Order = 1)]
        public string MapSetAccession { get; set; }

        [DataMember(Order = 2)]
        public string MapName { get; set; }

        /// <summary>
        /// Nullable, so an unset map set id can be told apart from one that was given.
        /// </summary>
        [DataMember(Order = 3)]
        public NumId? MapSetId { get; set; }

        /// <summary>
        /// Flag sent with the name and accession filters; false by default.
        /// </summary>
        [DataMember(Order = 4)]
        public bool ExactMatch { get; set; }
    }

    [DataContract]
    public class SearchMapsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public List<MapGridViewItem> Results { get; set; }
    }
}
