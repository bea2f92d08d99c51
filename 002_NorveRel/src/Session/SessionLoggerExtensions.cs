/*
 * Lets callers pass any object as performance user text, converting it with ToString and keeping
 * null as null.
 */
namespace NorveRel.Session
{
	public static class SessionLoggerExtensions
	{
		public static Qualara.Common.PerformanceTracker TrackPerformance(this ISessionLogger logger, string operation, object userText)
		{
			return logger.TrackPerformance(operation, userText == null ? null : userText.ToString());
		}
	}
}
