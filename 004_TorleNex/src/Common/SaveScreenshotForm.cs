/*
 * Shows a dialog for editing screenshot options and runs the caller's SaveHandler with them
 * through a lazily built SingleTaskExecutor, passing the executor in as the handler's cancellation
 * and busy status. Clicking Save or Save and Close records whether to close, disables the inputs
 * and starts the executor. save_Work calls the handler and turns any exception into a message on
 * the error label. save_Complete then either re-enables the form or closes it. Options given to
 * the constructor are held until the Shown event, after GuiState has restored the window, and only
 * then pushed into the options control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara;
using Qualara.GUI;
using Qualara.Threading;
using TorleNex.ErrorMessageController;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{

   /// <summary>
   /// Displays screenshot saving options, and may save the screenshot if <see cref="SaveHandler"/> is set
   /// </summary>
   [Description(  "Displays screenshot saving options, and may save the screenshot if SaveHandler is set")]
   public class SaveScreenshotForm : XtraForm
   {
      /// <summary>
      /// Handler for saving the screenshot.  If it is null, that means just a set of option
      /// controls is being displayed with nothing yet to do anything with the options collected.
      /// </summary>
      /// <param name="options">Options for screenshot</param>
      /// <param name="status">Provides scriptable or other long running operations their cancellation request and busy notification status</param>
      public delegate void SaveScreenshotHandler( ScreenshotOptions options, ICancellableTask status = null );

      #region Fields
      /// <summary>
      /// Writes its messages to labelSaveError. It is cleared before each save and again after a
      /// successful save that keeps the form open.
      /// </summary>
      private readonly ErrorMessageController.ErrorMessageController errorMessageController;

      /// <summary>
      /// Set by <see cref="Save"/> so that if the save
      /// is successful the form will be closed.
      /// </summary>
      private bool closeWhenSaved;
      /// <summary>
      /// Set by the constructor to be used by <see cref="SaveScreenshotForm_Shown"/>
      /// </summary>
      private ScreenshotOptions nextOptions;

      /// <summary>
      /// Used to execute save in the background
      /// </summary>
      private SingleTaskExecutor<ScreenshotOptions,bool> saveExecutor;
      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the working output options
      /// </summary>
      [Browsable( false)]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
      public ScreenshotOptions Options
      {
         // Passes straight through to the options control. When the form was built with options,
         // values set here before it is shown are replaced in SaveScreenshotForm_Shown, apart from
         // a possibly kept OutputPath.
         get { return optionsControl.Options; }
         set { optionsControl.Options = value; }
      }

      /// <summary>
      /// Gets or sets the handler for saving the screenshot
      /// </summary>
      [Browsable( false)]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
      public SaveScreenshotHandler SaveHandler { get; set; }
      #endregion


      #region Construction
      /// <summary>
      /// Constructor
      /// </summary>
      public SaveScreenshotForm()
      {
         InitializeComponent();
         // This must come after InitializeComponent, because that call creates labelSaveError,
         // which the controller wraps.
         errorMessageController = new ErrorMessageController.ErrorMessageController( new DevExpressHyperLinkLabel( labelSaveError), this, true)
         {
            ShowAdvancedCheckbox = true,
            AdvancedMode = false
         };
         closeWhenSaved = false;
         optionsControl.OptionsChanged += optionsControl_OptionsChanged;
         nextOptions = null;
      }

      /// <summary>
      /// Constructs the form with a set of options
      /// </summary>
      /// <param name="options">Options to use</param>
      public SaveScreenshotForm( ScreenshotOptions options)
         : this()
      {
         nextOptions = options;
      }
      #endregion

      #region Event handlers
      private void optionsControl_OptionsChanged(object sender, EventArgs e)
      {
         // Both save buttons follow validity on each change. Save checks validity again, since
         // EnableControls can re-enable the buttons without looking at it.
         bool isValid = optionsControl.OptionsValid;

         buttonSave.Enabled = isValid;
         buttonSaveClose.Enabled = isValid;
      }

      private void buttonCancel_Click(object sender, EventArgs e)
      {
         // Asks a running save to stop before the form closes. This does nothing if no save was
         // ever started.
         saveExecutor?.Cancel( );

         DialogResult = DialogResult.Cancel;
         Close( );
      }

      private void buttonSaveClose_Click( object sender, System.EventArgs e)
      {
         Save( true );
      }

      private void buttonSave_Click(object sender, EventArgs e)
      {
         Save( false );
      }

      private void Save( bool closeWhenDone)
      {
         // With no handler or invalid options, the click is ignored and the form stays open.
         if( SaveHandler == null || !optionsControl.OptionsValid)
         {
            return;
         }

         closeWhenSaved = closeWhenDone;
         var options = optionsControl.Options;

         if( SaveHandler == null)
         {
            DialogResult = DialogResult.OK;
            Close( );
            return;
         }

         if( saveExecutor == null)
         {
            // The executor is created on the first save and reused for later ones, so Cancel and
            // the handler's status always refer to the same object.
            saveExecutor = new SingleTaskExecutor<ScreenshotOptions,bool>( save_Work, save_Complete, save_Busy, this, null){ AlwaysExecute = true};
         }

         EnableControls( false);

         errorMessageController.ClearErrors( );
         saveExecutor.Execute( options, false);
      }

      private void save_Busy(bool busy)
      {
         EnableControls( !busy);
      }

      private bool save_Work(ScreenshotOptions options)
      {
         try
         {
            // The executor itself is passed as the ICancellableTask, so the handler can check for
            // cancellation and report that it is busy.
            SaveHandler( options, saveExecutor);
            return true;
         }
         catch( Exception e)
         {
            // The error is added through UIThread because this method may not run on the UI
            // thread. The false result lets save_Complete know to leave the form open.
            this.UIThread( ( ) => errorMessageController.AddError( e));
            return false;
         }
      }

      private void save_Complete(ScreenshotOptions options, bool result)
      {
         // A failed save keeps the form open with its error visible, so the user can change the
         // options and try again.
         if( !result)
         {
            EnableControls( true);
            return;
         }

         if( closeWhenSaved)
         {
            Close( );
         }
         else
         {
            errorMessageController.ClearErrors();
            EnableControls( true);
         }
      }

      /// <summary>
      /// The spinner is visible exactly when the inputs are disabled, which marks a save in
      /// progress.
      /// </summary>
      private void EnableControls(bool enabled)
      {
         optionsControl.Enabled = enabled;

         buttonSave.Enabled = enabled;
         buttonSaveClose.Enabled = enabled;
         spinner.Visible = !enabled;
      }

      private void SaveScreenshotForm_Shown(object sender, EventArgs e)
      {
         GuiState.RestoreState( this);
         var options = optionsControl.Options;
         if( nextOptions == null)
         {

            // With no constructor options and an empty control, the default size comes from the
            // primary screen, for example 1920 by 1080 on a screen of that resolution.
            if( options.IsEmpty)
            {
               // Initialize with a default
               var bounds = Screen.PrimaryScreen.Bounds;
               nextOptions = new ScreenshotOptions( bounds.Width, bounds.Height);
               optionsControl.Options = nextOptions;
            }
         }
         else
         {
            // The caller's options are cloned before the control's existing OutputPath is copied
            // in, so the object passed to the constructor is never changed.
            if( string.IsNullOrEmpty( nextOptions.OutputPath) && !string.IsNullOrEmpty( options.OutputPath))
            {
               // Not creating with an output set, so use one we pick
               nextOptions = (ScreenshotOptions) nextOptions.Clone( );
               nextOptions.OutputPath = options.OutputPath;
            }

            optionsControl.Options = nextOptions;
         }

         // Clearing this means a later Shown event cannot reapply the constructor's options.
         nextOptions = null;
      }

      private void SaveScreenshotForm_FormClosing(object sender, FormClosingEventArgs e)
      {
         // Saves the window state on every close path: Cancel, Save and Close, or the window's own
         // close button.
         GuiState.SaveState( this, true);
      }
      #endregion

      #region Windows Form Designer generated code

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing && (components != null) )
         {
            components.Dispose( );
         }
         base.Dispose( disposing );
      }

      /// <summary>
      /// Row 0 holds the options control across all five columns. Row 1 holds, from left to right,
      /// the spinner, the error label in the stretching column, Save, Save and Close, and Cancel.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveScreenshotForm));
         this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
         this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
         this.buttonSaveClose = new DevExpress.XtraEditors.SimpleButton();
         this.optionsControl = new TorleNex.Common.ScreenshotOptionsControl();
         this.spinner = new Qualara.GUI.TransparentSpinnerControl();
         this.labelSaveError = new DevExpress.XtraEditors.HyperlinkLabelControl();
         this.buttonSave = new DevExpress.XtraEditors.SimpleButton();
         this.layoutMain.SuspendLayout();
         this.SuspendLayout();
         // 
         // layoutMain
         // 
         this.layoutMain.ColumnCount = 5;
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.layoutMain.Controls.Add(this.buttonCancel, 4, 1);
         this.layoutMain.Controls.Add(this.buttonSaveClose, 3, 1);
         this.layoutMain.Controls.Add(this.optionsControl, 0, 0);
         this.layoutMain.Controls.Add(this.spinner, 0, 1);
         this.layoutMain.Controls.Add(this.buttonSave, 2, 1);
         this.layoutMain.Controls.Add(this.labelSaveError, 1, 1);
         this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
         this.layoutMain.Location = new System.Drawing.Point(0, 0);
         this.layoutMain.Name = "layoutMain";
         this.layoutMain.RowCount = 2;
         this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.layoutMain.Size = new System.Drawing.Size(464, 121);
         this.layoutMain.TabIndex = 0;
         // 
         // buttonCancel
         // 
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.Location = new System.Drawing.Point(405, 95);
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.Size = new System.Drawing.Size(56, 23);
         this.buttonCancel.TabIndex = 0;
         this.buttonCancel.Text = "&Cancel";
         this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
         // 
         // buttonSaveClose
         // 
         this.buttonSaveClose.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonSaveClose.ImageOptions.Image = global::TorleNex.Properties.Resources.export_icon;
         this.buttonSaveClose.Location = new System.Drawing.Point(288, 95);
         this.buttonSaveClose.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
         this.buttonSaveClose.Name = "buttonSaveClose";
         this.buttonSaveClose.Size = new System.Drawing.Size(106, 23);
         this.buttonSaveClose.TabIndex = 1;
         this.buttonSaveClose.Text = "Save and &Close";
         this.buttonSaveClose.Click += new System.EventHandler(this.buttonSaveClose_Click);
         // 
         // optionsControl
         // 
         this.layoutMain.SetColumnSpan(this.optionsControl, 5);
         this.optionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
         this.optionsControl.Location = new System.Drawing.Point(3, 3);
         this.optionsControl.Name = "optionsControl";
         this.optionsControl.Size = new System.Drawing.Size(458, 86);
         this.optionsControl.TabIndex = 2;
         // 
         // spinner
         // 
         this.spinner.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
         this.spinner.BackColor = System.Drawing.Color.Transparent;
         this.spinner.BladeCount = 9;
         this.spinner.FirstBladeColor = System.Drawing.Color.Black;
         this.spinner.InnerRadius = 5;
         this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
         this.spinner.Location = new System.Drawing.Point(3, 95);
         this.spinner.Name = "spinner";
         this.spinner.OuterRadius = 12;
         this.spinner.Size = new System.Drawing.Size(29, 23);
         this.spinner.TabIndex = 3;
         this.spinner.Text = "Saving...";
         this.spinner.Visible = false;
         // 
         // labelSaveError
         // 
         this.labelSaveError.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
         this.labelSaveError.Appearance.ForeColor = System.Drawing.Color.Red;
         this.labelSaveError.Appearance.LinkColor = System.Drawing.Color.Red;
         this.labelSaveError.Appearance.Options.UseForeColor = true;
         this.labelSaveError.Appearance.Options.UseLinkColor = true;
         this.labelSaveError.Appearance.Options.UsePressedColor = true;
         this.labelSaveError.Appearance.Options.UseVisitedColor = true;
         this.labelSaveError.Appearance.PressedColor = System.Drawing.Color.Red;
         this.labelSaveError.Appearance.VisitedColor = System.Drawing.Color.Red;
         this.labelSaveError.Cursor = System.Windows.Forms.Cursors.Hand;
         this.labelSaveError.Location = new System.Drawing.Point(38, 100);
         this.labelSaveError.Name = "labelSaveError";
         this.labelSaveError.Size = new System.Drawing.Size(24, 13);
         this.labelSaveError.TabIndex = 5;
         this.labelSaveError.Text = "Error";
         this.labelSaveError.Visible = false;
         // 
         // buttonSave
         // 
         this.buttonSave.ImageOptions.Image = global::TorleNex.Properties.Resources.export_icon;
         this.buttonSave.Location = new System.Drawing.Point(218, 95);
         this.buttonSave.Name = "buttonSave";
         this.buttonSave.Size = new System.Drawing.Size(64, 23);
         this.buttonSave.TabIndex = 4;
         this.buttonSave.Text = "&Save";
         this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
         // 
         // SaveScreenshotForm
         // 
         this.AcceptButton = this.buttonSaveClose;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.buttonCancel;
         this.ClientSize = new System.Drawing.Size(464, 121);
         this.Controls.Add(this.layoutMain);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Name = "SaveScreenshotForm";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Save Screenshot";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SaveScreenshotForm_FormClosing);
         this.Shown += new System.EventHandler(this.SaveScreenshotForm_Shown);
         this.layoutMain.ResumeLayout(false);
         this.layoutMain.PerformLayout();
         this.ResumeLayout(false);

      }

      #endregion


      private TableLayoutPanel layoutMain;
      private SimpleButton buttonCancel;

      private SimpleButton buttonSaveClose;

      private ScreenshotOptionsControl optionsControl;

      private TransparentSpinnerControl spinner;

      private SimpleButton buttonSave;

      private HyperlinkLabelControl labelSaveError;
   }

}
