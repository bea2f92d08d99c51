/*
 * Lists the errors held by a QualaraTaskQueue in a grid, with a read-only stack-trace pane below
 * it. Load builds the columns and, outside design mode, takes the queue from IoC.Hades and fills
 * the grid. Selecting a row shows that error's exception stack trace. Delete removes the error
 * from the queue by OrderNo, and the link column opens a detail dialog. RefreshErrors is the one
 * path that reloads the grid and count label; the Queue setter, Delete and SystemHealthView all
 * call it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;

using TorleNex;
using DevExpress.XtraEditors;
using TorleNex.ErrorMessageController;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Common;

namespace Garvanor.Controls.Admin
{
    [Description("Displays the errors for a QualaraTaskQueue.")]
    public class QueueErrorsView : XtraUserControl
    {
        #region Members

        /// <summary>
        /// Column definitions: created empty in the constructor and filled once during Load.
        /// </summary>
        private readonly FieldList fields;
        private QualaraTaskQueue queue;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.LabelControl labelErrors;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerMain;
        private DevExpress.XtraEditors.MemoEdit textBoxStackTrace;

        #endregion

        #region Properties

        /// <summary>
        /// Assigning a different instance reloads the grid at once, while assigning the same one
        /// does nothing. The designer never serializes it.
        /// </summary>
        [Description("The queue whose errors we are monitoring.")]
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public QualaraTaskQueue Queue
        {
            get { return this.queue; }
            set
            {
                if ( this.queue != value )
                {
                    this.queue = value;
                    RefreshErrors();
                }
            }
        }

        #endregion

        public QueueErrorsView()
        {
            InitializeComponent();

            this.fields = new FieldList();
        }

        #region Event Handling

        private void QueueErrorsView_Load( object sender, EventArgs e )
        {
            this.fields.Add( new FieldInfo( "OrderNo", "#", typeof( long ), true, null ) );
            this.fields.Add( new FieldInfo( "ArgsType.Name", "Args Type", typeof( string ), true, null ) );
            this.fields.Add( new FieldInfo( "ArgsString", "Args", typeof( string ), true, null ) );
            this.fields.Add( new FieldInfo( "ExceptionType.Name", "Exception", typeof( string ), true, null ) );
            // Marked as a link so that clicking this cell raises grid_CellLinkClicked. Its header
            // reads Stack Trace although it shows ErrorMessage.
            this.fields.Add( new FieldInfo( "ErrorMessage", "Stack Trace", typeof( string ), true, null ) { IsLink = true } );

            this.grid.DataSource.ItemType = typeof( ErrorInfo );
            this.grid.Fields = fields;

            if( !GuiUtils.IsDesignMode( this ) )
            {
                // This writes the field directly and so skips the setter's comparison, which is
                // why RefreshErrors is called explicitly. In design mode the queue stays null and
                // nothing is loaded.
                this.queue = IoC.Hades.Get<QualaraTaskQueue>();
                RefreshErrors();
            }
        }

        /// <summary>
        /// Returns the first selected item. The designer sets MultiSelect to false, so there is at
        /// most one. The result is null when nothing is selected or the item is not an ErrorInfo.
        /// </summary>
        private ErrorInfo GetSelectedError()
        {
            System.Collections.IList selectedErrors = grid.SelectedItems;
            if( selectedErrors.Count > 0 )
                return selectedErrors[0] as ErrorInfo;

            return null;
        }

        private void grid_SelectionChanged( object sender, EventArgs e )
        {
            ErrorInfo sel = this.GetSelectedError();
            // The pane is cleared when there is no selection or the error carries no Exception.
            this.textBoxStackTrace.Text = ( sel == null || sel.Exception == null ) ? "" : sel.Exception.StackTrace;
        }

        private void grid_DelKeyPressed( object sender, EventArgs e )
        {
            if( this.queue == null )
                return;

            // Deletes need both a queue and a selected error; otherwise the key press is ignored.
            ErrorInfo sel = this.GetSelectedError();
            if( sel == null )
                return;

            // The error is removed by its order number, then the whole list is reloaded so the
            // grid and count match the queue.
            this.queue.RemoveError( sel.OrderNo );
            this.RefreshErrors();
        }

        private void grid_CellLinkClicked( object sender, CellLinkClickedEventArgs e )
        {
            // Builds a dialog for just the clicked error. The hard cast throws if the row is not
            // an ErrorInfo. Its columns weight Message 5 against 1 for each other field. The using
            // block disposes the dialog after the modal call returns.
            using( ErrorMessageForm dlg = new ErrorMessageForm
            {
                ShowAdvancedCheckbox = true,
                DisplaySingleErrorInGrid = false,
                ErrorMessages = new List<IErrorMessage> { (ErrorInfo)e.RowItem },
                Fields = new List<FieldInfo>
                {
                    new FieldInfo("OrderNo", "Order Number", typeof(long), true, new FieldWeight(1)),
                    new FieldInfo("Message", "Message", typeof(string), true, new FieldWeight(5)),
                    new FieldInfo("ExceptionType", "Exception Type", typeof(Type), true, new FieldWeight(1)),
                    new FieldInfo("ArgsType", "Argument Type", typeof(Type), true, new FieldWeight(1)),
                    new FieldInfo("ArgsString", "Argument", typeof(string), true, new FieldWeight(1)),
                    new FieldInfo("Description", "Description", typeof(string), true, new FieldWeight(1))
                },
                ShowHideAndCloseButton = false
            })
            {
                dlg.ShowDialog( this );
            }
        }

        #endregion

        public void RefreshErrors()
        {
            IList<ErrorInfo> errors;
            // A null queue gives an empty list, so the grid is cleared and the label reads "0
            // Errors". Three queued errors would read "3 Errors".
            if( this.queue == null )
                errors = new List<ErrorInfo>();
            else
                errors = queue.GetTaskErrors();

            this.grid.Items = errors;
            this.labelErrors.Text = string.Format( "{0} Errors", errors.Count );
        }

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
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.labelErrors = new DevExpress.XtraEditors.LabelControl();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.splitContainerMain = new DevExpress.XtraEditors.SplitContainerControl();
            this.textBoxStackTrace = new DevExpress.XtraEditors.MemoEdit();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStackTrace.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.labelErrors, 0, 1);
            this.layoutMain.Controls.Add(this.grid, 0, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Margin = new System.Windows.Forms.Padding(0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(719, 288);
            this.layoutMain.TabIndex = 0;
            // 
            // labelErrors
            // 
            this.labelErrors.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelErrors.Location = new System.Drawing.Point(3, 262);
            this.labelErrors.LookAndFeel.UseDefaultLookAndFeel = false;
            this.labelErrors.Name = "labelErrors";
            this.labelErrors.Size = new System.Drawing.Size(713, 23);
            this.labelErrors.TabIndex = 0;
            this.labelErrors.Text = "0 Errors";
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(3, 3);
            this.grid.LookAndFeel.UseDefaultLookAndFeel = false;
            this.grid.MaskedFieldNames = null;
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(713, 253);
            this.grid.TabIndex = 2;
            this.grid.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.grid_CellLinkClicked);
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            this.grid.DelKeyPressed += new System.EventHandler(this.grid_DelKeyPressed);
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Horizontal = false;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Panel1.Controls.Add(this.layoutMain);
            this.splitContainerMain.Panel1.Text = "Panel1";
            this.splitContainerMain.Panel2.Controls.Add(this.textBoxStackTrace);
            this.splitContainerMain.Panel2.Text = "Panel2";
            this.splitContainerMain.Size = new System.Drawing.Size(719, 388);
            this.splitContainerMain.SplitterPosition = 288;
            this.splitContainerMain.TabIndex = 1;
            this.splitContainerMain.Text = "splitContainerControl1";
            // 
            // textBoxStackTrace
            // 
            this.textBoxStackTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxStackTrace.Location = new System.Drawing.Point(0, 0);
            this.textBoxStackTrace.Name = "textBoxStackTrace";
            this.textBoxStackTrace.Properties.ReadOnly = true;
            this.textBoxStackTrace.Size = new System.Drawing.Size(719, 95);
            this.textBoxStackTrace.TabIndex = 0;
            // 
            // QueueErrorsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerMain);
            this.Name = "QueueErrorsView";
            this.Size = new System.Drawing.Size(719, 388);
            this.Load += new System.EventHandler(this.QueueErrorsView_Load);
            this.layoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStackTrace.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
