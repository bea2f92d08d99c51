using JetBrains.Annotations;

namespace NorveRel.Match
{
    /// <summary>
    /// Append accepts a null oldResponse, and the overrides used in Append come from the request.
    /// </summary>
    public interface IMapMatcherBase
    {
        /// <summary>
        /// Find matching mappings for a given map match request.
        /// </summary>
        IMapMatchResult FindMatches(IMapMatchRequest request);

        /// <summary>
        /// Append a new response to a older one.
        /// </summary>
        /// <param name="oldResponse">The original response.</param>
        /// <param name="request">The request (it contains overrides).</param>
        /// <param name="newResponse">The new response</param>
        IMapMatchResult Append([CanBeNull] IMapMatchResult oldResponse, 
                               IMapMatchRequest request, 
                               IMapMatchResult newResponse);
    }
}
