using System.Drawing;
using System.Windows.Forms;
using NorveRel.CommonModels;
using Qualara.Common;

namespace Garvanor.Controls
{
	/// <summary>
	/// A small window beside the map stage that shows how the hits of a blast result spread over
	/// the visible part of the subject.
	/// </summary>
	public class BlastDistributionForm : Form
	{
		private readonly BlastDistributionControl distributionControl;

		public BlastDistributionForm(BlastResult blastResult, Interval visibleRegion, bool isInverted)
		{
			Text = "Blast Distribution";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(260, 400);
			distributionControl = new BlastDistributionControl
			{
				Dock = DockStyle.Fill,
				FirstSelectedBlastRes = blastResult,
				ToInvertSubj = isInverted
			};
			Controls.Add(distributionControl);
			distributionControl.SetVisibleRegion(visibleRegion);
		}
	}
}
