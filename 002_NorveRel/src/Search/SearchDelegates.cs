/*
 * Delegate types for running a search query, with an optional cancellable task, into a list, and
 * for validating a query.
 */
using System.Collections;
using Qualara.Threading;

namespace NorveRel.Search
{
    public delegate IList SearchDelegate(SearchQuery query, ICancellableTask status = null);

    public delegate bool ValidateDelegate(SearchQuery query);
}
