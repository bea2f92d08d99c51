/*
 * Dialog that edits a SyntenyMatrixDrawControl's axis labels, axis titles and dot color. The
 * constructor loads each axis editor from the draw control's X or Y data. OK writes the edited
 * labels and titles back. A color chosen in the color dialog goes to the draw control at once, so
 * Cancel does not undo it.
 */
using System;
using System.Collections.Generic;
using Garvanor.Controls.SyntenyMatrix;
using System.Windows.Forms;

namespace Garvanor.Controls.SyntenyMatrix
{
    public class SyntenyTrackChangedEventArgs : EventArgs
    {
        public readonly SyntenyTrackSelection Selection;

        public SyntenyTrackChangedEventArgs( SyntenyTrackSelection selection )
        {
            Selection = selection;
        }
    }

	public partial class EditSyntenyMatrixForm: DevExpress.XtraEditors.XtraForm
	{
		private SyntenyMatrixDrawControl drawControl;

		public EditSyntenyMatrixForm(SyntenyMatrixDrawControl drawControl1)
		{
			InitializeComponent();
			drawControl = drawControl1;
			// The horizontal editor holds the X axis and the vertical editor the Y axis, and OK
			// copies back along the same pairing.
			synMatEditMapNameControlH.Init(drawControl.OrigMapNamesX, drawControl.MapLabelsX, drawControl.AxisTitleX);
			synMatEditMapNameControlV.Init(drawControl.OrigMapNamesY, drawControl.MapLabelsY, drawControl.AxisTitleY);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			drawControl.MapLabelsX = synMatEditMapNameControlH.ShownLabels; 
			drawControl.MapLabelsY = synMatEditMapNameControlV.ShownLabels; 
			drawControl.AxisTitleX = synMatEditMapNameControlH.TextBoxTitle.Text;
			drawControl.AxisTitleY = synMatEditMapNameControlV.TextBoxTitle.Text;

			// Setting DialogResult closes a modal dialog. Cancel closes through its own
			// DialogResult and writes no labels or titles.
			this.DialogResult = DialogResult.OK;
		}

		private void buttonColor_Click(object sender, EventArgs e)
		{
			ColorDialog colorDialog = new ColorDialog { Color = drawControl.DotColor };
			// The dialog opens on the current color, and any result but OK leaves that color
			// unchanged.
			if ( colorDialog.ShowDialog() == DialogResult.OK )
			{
				drawControl.DotColor = colorDialog.Color;
			}
		}
	}

	public class EditSyntenyMatrixInfo
	{
		public List<string> MapNamesX;
		public List<string> MapNamesY;
		public string TitleX;
		public string TitleY;
	}
}
