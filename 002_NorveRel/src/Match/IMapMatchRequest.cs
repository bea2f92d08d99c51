using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Qualara.Db;

using NorveRel.CommonModels;


namespace NorveRel.Match
{
    /// <summary>
    /// Interface for objects used to submit a map match request.  The information included
    /// in the request includes the map set that the external contigs are getting matched to,
    /// the external contigs getting matched, and a set of override rules.
    /// </summary>
    public interface IMapMatchRequest : ICloneable,
                                                IEquatable<MapMatchRequest>
    {
        /// <summary>
        /// Gets the name and length of each external contig that is being matched.
        /// </summary>
        [NotNull]
        IList<ExternalMapInfo> ExternalContigs { get; }

        /// <summary>
        ///  Gets the id of the map set being matched to.
        /// </summary>
        NumId MapSetId { get; }

        /// <summary>
        ///  Gets the accession No. of the map set being matched to.
        /// </summary>
        string MapSetAccession { get; }

        /// <summary>
        /// Gets the set of overrides, if any, that should be used when submitting a
        /// match request.  This property will be set to null if there are no
        /// any overrides given.
        /// </summary>
        [CanBeNull]
        ICollection<MapMatchOverride> Overrides { get; }
    }
}
