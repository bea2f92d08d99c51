using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{
	/// <summary>
	/// A label whose text runs up or down its height instead of across, for the title of a vertical
	/// axis. FaceRight turns the text a quarter clockwise, reading top to bottom; otherwise it reads
	/// bottom to top. The text is centred along the label's height.
	/// </summary>
	[Description("A label whose text runs vertically")]
	public class VerticalLabelControl : LabelControl
	{
		private bool faceRight;

		public VerticalLabelControl()
		{
			AutoSize = false;
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		[DefaultValue(false)]
		[Description("True reads top to bottom (turned clockwise); false reads bottom to top.")]
		public bool FaceRight
		{
			get => faceRight;
			set { faceRight = value; Invalidate(); }
		}

		public override string Text
		{
			get => base.Text;
			set { base.Text = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			g.Clear(BackColor);
			var text = Text ?? "";
			var size = g.MeasureString(text, Font);
			var state = g.Save();
			if (faceRight)
			{
				g.TranslateTransform((Width + size.Height) / 2f, (Height - size.Width) / 2f);
				g.RotateTransform(90);
			}
			else
			{
				g.TranslateTransform((Width - size.Height) / 2f, (Height + size.Width) / 2f);
				g.RotateTransform(-90);
			}
			using (var brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
				g.DrawString(text, Font, brush, 0, 0);
			g.Restore(state);
		}
	}
}
