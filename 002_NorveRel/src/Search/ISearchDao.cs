using Qualara.Db;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.QtlModels;
using NorveRel.Tree;

namespace NorveRel.Search
{
    /// <summary>
    /// Represents a hit from a search procedure
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public interface IHit
    {
        /// <summary>
        /// Gets the id of the object hit by the search
        /// </summary>
        NumId Id { get; }

        /// <summary>
        /// Gets the left nucleotide of the location on the map where the object was hit
        /// </summary>
        double Left { get; }

        /// <summary>
        /// Gets the right nucleotide of the location on the map where the object was hit
        /// </summary>
        double Right { get; }
    }
    
    /// <summary>
    /// This is the interface of annotation search dao
    /// </summary>
    public interface ISearchDao: IDao
    {
        /// <summary>
        /// Executes the search.
        /// </summary>
        /// <param name="query">The search parameters.</param>
        /// <param name="status">(Optional) The search status for long running searches.</param>
        /// <param name="maxHits">(Optional) The maximum number of hits to return</param>
        /// <param name="stopOnNoResults">if set to <c>true</c> [stop on no results].</param>
        SearchResult ExecuteSearch(SearchQuery query, ICancellableTask status = null, int maxHits = 10000, bool stopOnNoResults = true);

        /// <summary>
        /// Returns if this search query requires a map set ID to be set.
        /// </summary>
        bool RequiresMapSetId(SearchQuery query);

        /// <summary>
        /// Searchs are complete immediately?
        /// </summary>
        bool IsFast { get; }
    }
}
