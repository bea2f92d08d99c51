using System.Drawing;
using System.Windows.Forms;
using NorveRel.CommonModels;
using Qualara.Common;
using Garvanor.Controls;

namespace Garvanor.Forms
{
	/// <summary>
	/// A small window beside the map stage that shows how the hits of a blast result spread over
	/// the visible part of the subject.
	/// </summary>
	public class BlastDistributionForm : Form
	{
		private readonly BlastDistributionControl distributionControl;
		private readonly Label labelHspInfo;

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
			labelHspInfo = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 36 };
			Controls.Add(distributionControl);
			Controls.Add(labelHspInfo);
			distributionControl.SetVisibleRegion(visibleRegion);
		}

		/// <summary>
		/// Shows where the selected hit lies, on the query and the subject; none clears it.
		/// </summary>
		public void SetHspInfo(BlastResult blastResult)
		{
			labelHspInfo.Text = blastResult == null ? string.Empty :
				string.Format("{0} {1}-{2} on {3} {4}-{5} ({6})", blastResult.QueryName, blastResult.QueryStartAsString, blastResult.QueryEndAsString,
					blastResult.SubjectName, blastResult.SubjectStartAsString, blastResult.SubjectEndAsString, blastResult.Strand);
		}
	}
}
