using System;
using System.Collections.Generic;

using NorveRel.CommonModels;


namespace NorveRel.Match
{
    /// <summary>
    /// Interface for objects returned from a match request.
    /// </summary>
    public interface IMapMatchResult : ICloneable
    {
        /// <summary>
        /// The map set information that was matched against.  If no map set was found,
        /// this property will be null.
        /// </summary>
        MapSetItem MapSet { get; set; }

        /// <summary>
        /// The list of matches.
        /// </summary>
        IList<MapMatch> Matches { get; }

        /// <summary>
        /// Whether or not the match was successful.
        /// </summary>
        bool Success { get; }
    }
}
