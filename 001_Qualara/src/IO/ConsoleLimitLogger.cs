namespace Qualara.IO
{
	/// <summary>
	/// Log this number of messages to the console.  Keep track of
	/// the total number of errors encountered.
	/// If -1, log all messages.
	/// </summary>
	public class ConsoleLimitLogger : IErrorLogger
	{
        const int MAX_PRINTS_COUNT = 100; // log only this number of errors to the console

		/// <summary>
		/// Counts every error, including those that are no longer printed.
		/// </summary>
		public int Count { get; private set; }
		private int maxPrintsCount {get;set;}
		private string logPrefix  {get; set;}

        public ConsoleLimitLogger(string logPrefix = "Error", int maxPrintsCount = MAX_PRINTS_COUNT)
        {
	        this.logPrefix = logPrefix;
            this.maxPrintsCount = maxPrintsCount;
        }

		public void LogError(string message, System.Exception error = null)
		{
			Count++;
			// A limit of zero or less prints everything. Each line is padded to 79 characters,
			// presumably to overwrite progress text on the console.
			if (Count <= maxPrintsCount || maxPrintsCount <= 0)
				System.Console.WriteLine(
					((logPrefix ?? "") + "(" + Count + "):" + message + (error?.ToString() ?? ""))
						.PadRight(79));
		}
	}
}
