/*
 * Stores one service-request performance record.
 */
namespace NorveRel.Session
{
    public interface IPerformanceDao
    {
        void RecordServicePerformance(ServiceRequestPerformance perf);
    }
}
