/*
 * Hosts an EditConnSettingsControl inside a DevExpress user control. The constructor creates it
 * and docks it to fill, Init hands the task to it, and each resize copies this control's width and
 * height onto it.
 */
using System;
using DevExpress.XtraEditors;
using Crs.Func;

namespace LandaNor
{
  public partial class XtraEditConnSettingsControl : XtraUserControl
  {
    EditConnSettingsControl conn = null;
    public EditConnSettingsControl Conn {
      get {
        return conn;
      }
    }

    public XtraEditConnSettingsControl()
    {
      InitializeComponent();
      conn = new EditConnSettingsControl();
      conn.Width = this.Width;
      conn.Height = this.Height;
      conn.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Controls.Add(conn);
      this.Resize += new EventHandler(XtraDbConnControl_Resize);
    }

    public void Init(Task task) {
      conn.Init(task);
    }


    /// <summary>
    /// Keeps the hosted settings control the same size as this control whenever this control is
    /// resized.
    /// </summary>
    void XtraDbConnControl_Resize(object sender, EventArgs e) {
      conn.Width = this.Width;
      conn.Height = this.Height;
    }
  }
}
