using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.Version
{
	/// <summary>
	/// About version may return either version number (non-web case) or a time stamp of the last data source PROCESS_RUN record
	/// </summary>
	public class VersionInfo
	{
		/// <summary>
		/// Version/Application version number for the application
		/// What this is will depend on the targeted application
		/// </summary>
		[CanBeNull]
		public string Version { get; set; }

		/// <summary>
		/// Null when process_run has no rows.
		/// </summary>
		[CanBeNull] 
		public ProcessRun LatestProcessRun { get; set; }

		[CanBeNull]
		public string ApplicationUpdateUrl { get; set; }
	}
}
