/*
 * Health page that stacks a Refresh button above two group boxes, which share the remaining height
 * 50/50. The top box holds FactoryConnectionsView and the bottom one holds QueueErrorsView. The
 * queue view fills itself on its own Load. The connections grid stays empty until RefreshAll runs,
 * normally through the button.
 */
using System;
using System.ComponentModel;

namespace Garvanor.Controls.Admin
{
    [Description("Displays various health diagnostics")]
    public class SystemHealthView : DevExpress.XtraEditors.XtraUserControl
    {
        private System.ComponentModel.IContainer components;

        private QueueErrorsView queueErrorsView;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.GroupControl groupErrors;
        private DevExpress.XtraEditors.GroupControl groupFactory;
        private FactoryConnectionsView factoryView;
        private DevExpress.XtraEditors.SimpleButton buttonRefresh;

        public SystemHealthView()
        {
            InitializeComponent();
        }

        #region Event Handling

        private void buttonRefresh_Click( object sender, EventArgs e )
        {
            RefreshAll();
        }

        #endregion

        /// <summary>
        /// Reloads both child views, queue errors first, then connection stats. The two calls share
        /// no state, so their order does not matter.
        /// </summary>
        public void RefreshAll()
        {
            this.queueErrorsView.RefreshErrors();
            this.factoryView.RefreshConnectionStats();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( this.components != null ) )
            {
                this.components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.queueErrorsView = new Garvanor.Controls.Admin.QueueErrorsView();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.groupErrors = new DevExpress.XtraEditors.GroupControl();
            this.groupFactory = new DevExpress.XtraEditors.GroupControl();
            this.factoryView = new Garvanor.Controls.Admin.FactoryConnectionsView();
            this.buttonRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupErrors)).BeginInit();
            this.groupErrors.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupFactory)).BeginInit();
            this.groupFactory.SuspendLayout();
            this.SuspendLayout();
            // 
            // queueErrorsView
            // 
            this.queueErrorsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.queueErrorsView.Location = new System.Drawing.Point(2, 21);
            this.queueErrorsView.Name = "queueErrorsView";
            this.queueErrorsView.Size = new System.Drawing.Size(620, 287);
            this.queueErrorsView.TabIndex = 0;
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 2;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.groupErrors, 0, 2);
            this.layoutMain.Controls.Add(this.groupFactory, 0, 1);
            this.layoutMain.Controls.Add(this.buttonRefresh, 0, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 3;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.Size = new System.Drawing.Size(630, 660);
            this.layoutMain.TabIndex = 1;
            // 
            // groupErrors
            // 
            this.layoutMain.SetColumnSpan(this.groupErrors, 2);
            this.groupErrors.Controls.Add(this.queueErrorsView);
            this.groupErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupErrors.Location = new System.Drawing.Point(3, 347);
            this.groupErrors.Name = "groupErrors";
            this.groupErrors.Size = new System.Drawing.Size(624, 310);
            this.groupErrors.TabIndex = 1;
            this.groupErrors.Text = "Queue Errors";
            // 
            // groupFactory
            // 
            this.layoutMain.SetColumnSpan(this.groupFactory, 2);
            this.groupFactory.Controls.Add(this.factoryView);
            this.groupFactory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupFactory.Location = new System.Drawing.Point(3, 32);
            this.groupFactory.Name = "groupFactory";
            this.groupFactory.Size = new System.Drawing.Size(624, 309);
            this.groupFactory.TabIndex = 2;
            this.groupFactory.Text = "Factory Connections";
            // 
            // factoryView
            // 
            this.factoryView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.factoryView.Factory = null;
            this.factoryView.Location = new System.Drawing.Point(2, 21);
            this.factoryView.LookAndFeel.UseDefaultLookAndFeel = false;
            this.factoryView.Name = "factoryView";
            this.factoryView.Size = new System.Drawing.Size(620, 286);
            this.factoryView.TabIndex = 0;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(3, 3);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
            this.buttonRefresh.TabIndex = 3;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // SystemHealthView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "SystemHealthView";
            this.Size = new System.Drawing.Size(630, 660);
            this.layoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupErrors)).EndInit();
            this.groupErrors.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupFactory)).EndInit();
            this.groupFactory.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
