using System;
using System.Collections.Generic;

using NorveRel.CommonModels;


namespace NorveRel.Match
{
    /// <summary>
    /// Interface for objects returned from a match request.
    /// </summary>
    public partial interface IMapMatchResult : ICloneable
    {
    }
}
