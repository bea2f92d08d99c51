/*
 * Scrolls a given control with the mouse wheel while the pointer is over it, even though focus is
 * elsewhere. The constructor hooks focus events on leaf descendants to keep one shared flag.
 * PreFilterMessage, run by the message loop once this is added as a filter, checks that flag, the
 * control's type and the cursor position. It then replays the wheel message into the control's
 * non-public WndProc by reflection.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Qualara.GUI
{
	public class ScrollMessageFilter : IMessageFilter
	{
		private const int WM_MOUSEWHEEL = 522;

		private readonly Control m_control;

		/// <summary>
		/// True while a hooked leaf has focus; one flag serves them all, so the latest GotFocus or
		/// LostFocus decides.
		/// </summary>
		private bool controlHasFocus = false;

		/// <summary>The control's own message handler, which the redirected wheel message goes to
		/// (user32's GetCursorPos and SendMessage are not there under Mono).</summary>
		private static readonly System.Reflection.MethodInfo WndProc = typeof(Control).GetMethod("WndProc",
			System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

		public ScrollMessageFilter(Control control)
		{
			this.m_control = control;
			this.AddFocusEvent(control);
		}

		/// <summary>
		/// Only controls without children get handlers; containers are recursed into instead.
		/// </summary>
		private void AddFocusEvent(Control parentControl)
		{
			foreach (Control control in parentControl.Controls)
			{
				if (control.Controls.Count == 0)
				{
					control.GotFocus += new EventHandler(this.control_GotFocus);
					control.LostFocus += new EventHandler(this.control_LostFocus);
				}
				else
				{
					this.AddFocusEvent(control);
				}
			}
		}

		private void control_GotFocus(object sender, EventArgs e)
		{
			this.controlHasFocus = true;
		}

		private void control_LostFocus(object sender, EventArgs e)
		{
			this.controlHasFocus = false;
		}

		public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_MOUSEWHEEL && m_control.CanFocus && !controlHasFocus &&
                (m_control is System.Windows.Forms.ScrollableControl ||
                m_control is System.Windows.Forms.DataGridView ||
                m_control is System.Windows.Forms.TreeView ||
                m_control is System.Windows.Forms.RichTextBox))
            {
                Rectangle rect = m_control.RectangleToScreen(m_control.ClientRectangle);

                Point p = Control.MousePosition;

                // The comparisons are strict, so edge pixels are excluded: with X 100 and Width
                // 50, only 101 to 149 qualify.
                if (p.X > rect.X && p.X < (rect.X + rect.Width) && p.Y > rect.Y && p.Y < (rect.Y + rect.Height))
                {
                    try
                    {
                        // Keeps only the low 32 bits, which hold the key flags and wheel delta,
                        // before narrowing to int.
                        long wParam = (m.WParam.ToInt64() & 0xFFFFFFFFL);
                        WndProc.Invoke(m_control, new object[] { Message.Create(m_control.Handle, m.Msg, new IntPtr((int)wParam), m.LParam) });
                    }
                    catch (OverflowException e)
                    {
                        Console.WriteLine(e.StackTrace);
                        Console.WriteLine("Overflow exception occured: {0}, {1}", m.WParam, m.LParam);
                    }
                    // Returning true stops the original message from being dispatched.
                    return true;
                }
            }
            return false;
        }
	}
}
