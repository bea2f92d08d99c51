namespace Garvanor.Controls
{
    partial class GenericTraitBrowser
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && ( components != null ))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
            this.layoutRightPanel = new System.Windows.Forms.TableLayoutPanel();
            this.groupControlHistory = new DevExpress.XtraEditors.GroupControl();
            this.traitBrowser = new Garvanor.Controls.QTL.TraitBrowser();
            this.traitTermDetailControl = new Garvanor.Controls.TraitTermDetailControl();
            this.navigationControl = new TorleNex.Common.NavigationControl();
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainer ) ).BeginInit();
            this.splitContainer.SuspendLayout();
            this.layoutRightPanel.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.groupControlHistory ) ).BeginInit();
            this.groupControlHistory.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point( 0, 0 );
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panel1.Controls.Add( this.traitBrowser );
            this.splitContainer.Panel1.Text = "Panel1";
            this.splitContainer.Panel2.Controls.Add( this.layoutRightPanel );
            this.splitContainer.Size = new System.Drawing.Size( 960, 517 );
            this.splitContainer.SplitterPosition = 265;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.Text = "splitContainerControl1";
            // 
            // layoutRightPanel
            // 
            this.layoutRightPanel.ColumnCount = 1;
            this.layoutRightPanel.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
            this.layoutRightPanel.Controls.Add( this.traitTermDetailControl, 0, 1 );
            this.layoutRightPanel.Controls.Add( this.groupControlHistory, 0, 0 );
            this.layoutRightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutRightPanel.Location = new System.Drawing.Point( 0, 0 );
            this.layoutRightPanel.Name = "layoutRightPanel";
            this.layoutRightPanel.RowCount = 2;
            this.layoutRightPanel.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            this.layoutRightPanel.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
            this.layoutRightPanel.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
            this.layoutRightPanel.Size = new System.Drawing.Size( 690, 517 );
            this.layoutRightPanel.TabIndex = 1;
            // 
            // groupControlHistory
            // 
            this.groupControlHistory.Controls.Add( this.navigationControl );
            this.groupControlHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlHistory.Location = new System.Drawing.Point( 3, 3 );
            this.groupControlHistory.Name = "groupControlHistory";
            this.groupControlHistory.Size = new System.Drawing.Size( 684, 58 );
            this.groupControlHistory.TabIndex = 2;
            this.groupControlHistory.Text = "Trait History";
            // 
            // traitBrowser
            // 
            this.traitBrowser.AllowRecursiveNodeChecking = true;
            this.traitBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.traitBrowser.Location = new System.Drawing.Point( 0, 0 );
            this.traitBrowser.Margin = new System.Windows.Forms.Padding( 0 );
            this.traitBrowser.Name = "traitBrowser";
            this.traitBrowser.SearchEnabled = false;
            this.traitBrowser.SearchText = "";
            this.traitBrowser.Size = new System.Drawing.Size( 265, 517 );
            this.traitBrowser.TabIndex = 0;
            this.traitBrowser.SelectionChanged += new System.EventHandler( this.traitBrowser_SelectionChanged );
            // 
            // traitTermDetailControl
            // 
            this.traitTermDetailControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.traitTermDetailControl.Location = new System.Drawing.Point( 3, 67 );
            this.traitTermDetailControl.Name = "traitTermDetailControl";
            this.traitTermDetailControl.Size = new System.Drawing.Size( 684, 447 );
            this.traitTermDetailControl.TabIndex = 0;
            this.traitTermDetailControl.RelatedTraitTermClicked += new System.EventHandler<Garvanor.Controls.RelatedTraitTermLinkClickedEventArgs>( this.traitTermDetailControl_RelatedTraitTermClicked );
            // 
            // navigationControl
            // 
            this.navigationControl.Controller = null;
            this.navigationControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.navigationControl.Location = new System.Drawing.Point( 2, 21 );
            this.navigationControl.Name = "navigationControl";
            this.navigationControl.Size = new System.Drawing.Size( 680, 35 );
            this.navigationControl.TabIndex = 2;
            this.navigationControl.OnButtonClick += new System.EventHandler( this.navigationControl_OnButtonClick );
            // 
            // GenericTraitBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.splitContainer );
            this.Name = "GenericTraitBrowser";
            this.Size = new System.Drawing.Size( 960, 517 );
            this.Load += new System.EventHandler( this.GenericTraitBrowser_Load );
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainer ) ).EndInit();
            this.splitContainer.ResumeLayout( false );
            this.layoutRightPanel.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.groupControlHistory ) ).EndInit();
            this.groupControlHistory.ResumeLayout( false );
            this.ResumeLayout( false );
        }

        #endregion

        private DevExpress.XtraEditors.SplitContainerControl splitContainer;
        private QTL.TraitBrowser traitBrowser;
        private TraitTermDetailControl traitTermDetailControl;
        private System.Windows.Forms.TableLayoutPanel layoutRightPanel;
        private DevExpress.XtraEditors.GroupControl groupControlHistory;
        private TorleNex.Common.NavigationControl navigationControl;
    }
}
