/*
 * Callback that merges a pivot and a payload into an output row.
 */
namespace Qualara.Db
{
    public delegate void PayloadAggregator<TOutputRow, TPivot, TPayload>(TOutputRow outputRow, TPivot pivot, TPayload payload);
}
