/*
 * Holds the name of the response header that carries elapsed time.
 */
namespace EvtaTo.Diagnostics
{
    public static class PerformanceUtils
    {
        public const string TIME_ELAPSED_HEADER = "garvanor_time_elapsed";
    }
}
