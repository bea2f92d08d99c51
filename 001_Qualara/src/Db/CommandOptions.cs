/*
 * Optional per-command fetch, timeout and LOB fetch sizes, each null when unset.
 */
namespace Qualara.Db {
	public class CommandOptions {
		public int? FetchSize;
		public int? Timeout { get; set; }
		public int? InitialLongFetchSize;
		public const int FETCH_WHOLE_LOB = -1;
		public int? InitialLobFetchSize;

		public CommandOptions() {
		}
	}
}
