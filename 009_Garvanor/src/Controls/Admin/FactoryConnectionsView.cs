/*
 * Shows a per-thread snapshot of database connections in a grid. On Load it takes a
 * ThreadLocalDbFactory from IoC.Hades and defines the columns: thread id, priority level, thread
 * state, and a stack trace drawn as RTF text. RefreshConnectionStats then replaces the grid rows
 * with the factory's current ConnectionInfo list. Until Load has run, or while Factory is null, a
 * refresh leaves the grid as it was.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Qualara.Db.Factory;
using Qualara.GUI;
using TorleNex.Common;
using DevExpress.XtraEditors;
using Qualara.GUI.QuickSearchGrid;
using TorleNex;

namespace Garvanor.Controls.Admin
{
    [Description("Displays known DB connections.")]
    public class FactoryConnectionsView : XtraUserControl
    {
        private System.ComponentModel.IContainer components;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private DevExpress.XtraEditors.LabelControl labelCount;
        private System.Windows.Forms.TableLayoutPanel layoutMain;

        /// <summary>
        /// Load overwrites this, so a value set earlier does not survive. That includes the null
        /// that SystemHealthView's designer code assigns. RefreshConnectionStats does nothing while
        /// it is null.
        /// </summary>
        public ThreadLocalDbFactory Factory { get; set; }

        public FactoryConnectionsView()
        {
            this.InitializeComponent();
        }

        private void FactoryConnectionsView_Load( object sender, EventArgs e )
        {
            // The factory is resolved each time Load fires, not in the constructor.
            this.Factory = IoC.Hades.Get<ThreadLocalDbFactory>( this );

            FieldList fields = new FieldList
            {
                new FieldInfo( "ThreadId", "Thread Id", typeof( int ), true, null ),
                new FieldInfo( "StackTrace", "Stack Trace", typeof( StackTrace ), true, null )
                    { Widget = FieldInfo.WidgetType.RtfText },
                new FieldInfo( "ThreadPriorityLevel", "Priority Level", typeof( ThreadPriorityLevel ), true, null ),
                new FieldInfo( "ThreadState", "Thread State", typeof( System.Threading.ThreadState ), true, null ),
            };

            // Each row is a ConnectionInfo, and the FieldInfo property names above are expected to
            // name its members.
            grid.DataSource.ItemType = typeof( ConnectionInfo );
            grid.Fields = fields;
        }

        /// <summary>
        /// Swaps in a fresh list from GetConnectionInfo rather than updating rows in place.
        /// SystemHealthView.RefreshAll calls it, and so does the Refresh button there.
        /// </summary>
        public void RefreshConnectionStats()
        {
            if ( this.Factory != null )
                grid.Items = this.Factory.GetConnectionInfo();
        }

        private void grid_CellLinkClicked( object sender, CellLinkClickedEventArgs e )
        {
            if( e.Field.PropertyName == "CreationStackTrace" )
            {
                ConnectionInfo conInfo = e.RowItem as ConnectionInfo;
            }
        }

        /// <summary>
        /// Disposes designer-created components only when called from Dispose(), not from the
        /// finalizer.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( this.components != null ) )
            {
                this.components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelCount = new DevExpress.XtraEditors.LabelControl();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.layoutMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelCount
            // 
            this.labelCount.Location = new System.Drawing.Point(3, 322);
            this.labelCount.Name = "labelCount";
            this.labelCount.Size = new System.Drawing.Size(34, 13);
            this.labelCount.TabIndex = 1;
            this.labelCount.Text = "0 items";
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.grid, 0, 0);
            this.layoutMain.Controls.Add(this.labelCount, 0, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(609, 338);
            this.layoutMain.TabIndex = 2;
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.GridBackColor = System.Drawing.SystemColors.Control;
            this.grid.Location = new System.Drawing.Point(3, 3);
            this.grid.LookAndFeel.UseDefaultLookAndFeel = false;
            this.grid.MaskedFieldNames = null;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.SearchText = "";
            this.grid.Size = new System.Drawing.Size(603, 313);
            this.grid.TabIndex = 0;
            this.grid.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.grid_CellLinkClicked);
            // 
            // FactoryConnectionsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "FactoryConnectionsView";
            this.Size = new System.Drawing.Size(609, 338);
            this.Load += new System.EventHandler(this.FactoryConnectionsView_Load);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
