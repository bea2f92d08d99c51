/*
 * Request and response contracts for reading the largest negative and largest positive values of
 * one quant track. The track is addressed by TrackId, either in the path or in the body.
 */
using System;
using System.Runtime.Serialization;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Request mapping and response mapping classes for web LoadQuantMaxValues service.
    /// </summary>
    [Route("/quant/maxvalues")]
    [Route("/quant/maxvalues/{TrackId}")]
    [DataContract]
    [Api("Loads a max positive and max negative values for a QUANT_TRACK track.")]
    public class LoadQuantMaxValues
    {
        /// <summary>
        /// TrackId is required both in the data contract and in the API description.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [ApiMember(IsRequired = true, Description = "Quant trackId")]
        public NumId TrackId { get; set; }
    }

    [DataContract]
    public class LoadQuantMaxValuesResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The two values come back together as a single Tuple pair instead of two separate
        /// members.
        /// </summary>
        [DataMember(Order = 2)]
        public Tuple<double, double> MaxNegativePositiveValues { get; set; }
    }
}
