/*
 * Hosts a DbConnControl inside a DevExpress user control. The constructor creates it and docks it
 * to fill, Init passes the task through to it, and each resize copies this control's size onto it.
 */
using System;
using DevExpress.XtraEditors;
using Crs.Func;

namespace LandaNor
{
  public partial class XtraDbConnControl : XtraUserControl
  {
    DbConnControl conn = null;
    public DbConnControl Conn {
      get {
        return conn;
      }
    }

    public XtraDbConnControl()
    {
      InitializeComponent();
      conn = new DbConnControl();
      // The size is copied explicitly as well as docked, and the Resize handler keeps the two in
      // step.
      conn.Width = this.Width;
      conn.Height = this.Height;
      conn.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Controls.Add(conn);
      this.Resize += new EventHandler(XtraDbConnControl_Resize);
    }

    public void Init(Task task) {
      conn.Init(task);
    }


    void XtraDbConnControl_Resize(object sender, EventArgs e) {
      conn.Width = this.Width;
      conn.Height = this.Height;
    }
  }
}
