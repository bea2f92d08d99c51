using System.Drawing;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.Blast;
using Garvanor.Blast;

namespace Garvanor.Forms.BlastRun
{
	public class BlastResultsFormExLauncher : SingletonFormController<BlastResultsFormEx>
	{
		public BlastResultsFormExLauncher() 
			: base()
		{
		}

		/// <summary>
		/// Pops up a window containing blast results.
		/// </summary>
		public Form ShowRealTimeBlast(ShowBlastResultsFormExArgs args)
		{
			// Every call reuses the single window keyed by SINGLETON_KEY; the factory runs only
			// when no window exists, while the populate callback runs on each call.
			return base.Show(
				SINGLETON_KEY,
				() => new BlastResultsFormEx { IsHorizontal = args.IsHorizontal },
				(f, newForm) =>
				{
					// Repopulating on every call means an already open window is overwritten with
					// this run's results rather than a second window being opened.
					f.PopulateRealTimeBlast(
						args.BlastResultData,
						args.BlastResultMeta,
						args.BlastFilePath,
						args.SubjectSeqNameParser,
						args.ResultsFromFriendlyFile);

					// Without a custom size, a reused window keeps whatever size it last had.
					if (args.CustomSize != null)
					{
						f.Size = args.CustomSize.Value;
					}
				},
				args.ParentForm,
				args.CustomLocation);
		}
		
		/// <summary>
		/// Pops up a window containing blast results.
		/// </summary>
		public void ShowRealTimeBlast(BlastDetailsModel blastData, NumId selectedHspId, Control parentForm = null, Point? customLocation = null, bool isHorizontal = true, bool generateFriendlyFile = true)
		{
			// Same singleton key as the other overload, so both overloads share and overwrite the
			// same window.
			base.Show(
				SINGLETON_KEY,
				() => new BlastResultsFormEx { IsHorizontal = isHorizontal },
				(f, newForm) =>
				{
					// IsHorizontal is set only when the window is created; a reused window keeps
					// its original orientation even if isHorizontal differs.
					f.PopulateRealTimeBlast(blastData, selectedHspId, generateFriendlyFile);
				},
				parentForm,
				customLocation);
		}
    }

	/// <summary>
	/// All fields are readonly, so the constructor is the only way to set them; a default instance
	/// has null data, a null path and IsHorizontal false.
	/// </summary>
	public struct ShowBlastResultsFormExArgs
	{
		public readonly BlastResultData BlastResultData;
		public readonly BlastResultMeta BlastResultMeta;
		public readonly string BlastFilePath;
		public readonly Control ParentForm;
		public readonly Point? CustomLocation;
		public readonly Size? CustomSize;
		public readonly bool IsHorizontal;
		public readonly SubjectSeqNameParserBase SubjectSeqNameParser;
		public readonly bool ResultsFromFriendlyFile;

		public ShowBlastResultsFormExArgs(BlastResultData blastResultData, BlastResultMeta blastResultMeta, string blastFilePath,
		                                  SubjectSeqNameParserBase parser = null, bool resultsFromFriendlyFile = false,
		                                  Control parentForm = null, bool isHorizontal = true, Point? customLocation = null,
		                                  Size? customSize = null)
		{
			this.BlastResultData = blastResultData;
			this.BlastResultMeta = blastResultMeta;
			this.BlastFilePath = blastFilePath;
			this.ParentForm = parentForm;
			this.CustomLocation = customLocation;
			this.CustomSize = customSize;
			this.IsHorizontal = isHorizontal;
			this.SubjectSeqNameParser = parser;
			this.ResultsFromFriendlyFile = resultsFromFriendlyFile;
		}
	}
}
