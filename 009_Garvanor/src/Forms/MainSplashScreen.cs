using System;
using DevExpress.XtraSplashScreen;
using Qualara.Threading;

namespace Garvanor.Forms
{
	/// <summary>
	/// The splash form shown while Program.Main starts: it shows the version and the progress
	/// steps that Main sends to it.
	/// </summary>
	public partial class MainSplashScreen : SplashScreen
	{
		public enum SplashScreenCommand
		{
			SHOW_VERSION,
			SET_PROGRESS
		}

		public MainSplashScreen()
		{
			InitializeComponent();
		}

		/// <summary>
		/// SHOW_VERSION takes the version text; SET_PROGRESS takes a ProgressInfo whose UserObject
		/// is the step's message.
		/// </summary>
		public override void ProcessCommand(Enum cmd, object arg)
		{
			base.ProcessCommand(cmd, arg);
			if (!(cmd is SplashScreenCommand command))
				return;
			switch (command)
			{
				case SplashScreenCommand.SHOW_VERSION:
					labelVersion.Text = "Version " + arg;
					break;
				case SplashScreenCommand.SET_PROGRESS:
					if (arg is ProgressInfo info)
					{
						progressBar.Position = info.ProgressPercentage;
						labelStatus.Text = info.UserObject as string ?? string.Empty;
					}
					break;
			}
		}
	}
}
