/*
 * Starts, logs and ends PerformanceTracker instances for named operations that carry user text.
 */
namespace Qualara.Common
{
    public interface IPerformanceTrackerFactory
    {
        void BeginLog(PerformanceTracker tracker);
        PerformanceTracker BeginTrack(string operation, object userText);
        void EndTrack(PerformanceTracker tracker);
    }
}
