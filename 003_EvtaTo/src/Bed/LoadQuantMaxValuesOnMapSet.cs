/*
 * Request contract for the max negative and positive lookup across a whole map set, with the track
 * given by name rather than by id. Only the base route is declared, so both members come from the
 * body or the query string.
 */
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Request mapping class for web LoadQuantMaxValuesOnMapSet service.
    /// </summary>
    [Route("/quant/maxvaluesonmapset")]
    [DataContract]
    [Api("Loads a max positive and max negative values for a QUANT_TRACK track on whole MapSet.")]
    public class LoadQuantMaxValuesOnMapSet
    {
        [DataMember(Order = 1, IsRequired = true)]
        [ApiMember(IsRequired = true, Description = "MapSet Id")]
        public NumId MapSetId { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        [ApiMember(IsRequired = true, Description = "Quant track name")]
        public string TrackName { get; set; }
    }
}
