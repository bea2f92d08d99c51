/*
 * Shows an authorization dialog with one button per OAuth2 provider and hands the chosen provider
 * to a caller-supplied delegate. Choosing a provider switches the form to a waiting spinner, and
 * it stays there until outside code calls ShowError or HideFormOnAuthSuccess. The three screens
 * share one three-column layout, and only the column of the current state is widened. When the
 * form closes, ShutDownApp records whether it ended without an OK result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorveRel.Auth;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using Garvanor.Auth;
using Garvanor.Properties;

namespace Garvanor.Forms
{
    public class OAuthForm : XtraForm
    {
        public bool ShutDownApp { get; private set; }

        private readonly IList<OAuth2Provider> providers;
        private readonly FormAuthClient.RequestAccessTokenDelegate requestAccessTokenHandler;

        public OAuthForm([NotNull] IList<OAuth2Provider> providers, [NotNull] FormAuthClient.RequestAccessTokenDelegate requestHandler)
        {
            InitializeComponent();

            this.providers = providers;
            requestAccessTokenHandler = requestHandler;

            FormClosing += (sender, args) =>
            {
                // This runs on every close, so the value always reflects the final DialogResult.
                // The exit button's Abort yields true, and HideFormOnAuthSuccess's OK yields
                // false.
                ShutDownApp = (DialogResult != DialogResult.OK);
            };
            
            foreach (var provider in providers)
            {
                var button = new SimpleButton
                {
                    Text = provider.Name,
                    Tag = provider,
                    Anchor = AnchorStyles.None,
                    Size = PROVIDER_BUTTON_SIZE
                };
                button.Click += (s, e) =>
                {
                    // The provider travels on the button's Tag. If the sender is not a Control or
                    // the Tag is not a provider, null is passed to the handler.
                    var activeProvider = (s as Control)?.Tag as OAuth2Provider;
                    RequestAccessToken(activeProvider);
                };
                // The designer starts with RowCount 2 and row styles 50%, 50%, then absolute 20.
                // The first button gets position 1, so its AutoSize style lands between the two
                // 50% rows. The second goes at index 2, and so on. The buttons therefore stay
                // vertically centred between the two spacer rows.
                var position = providerButtonTable.RowCount - 1;
                providerButtonTable.RowCount++; // add a row after correctly setting the row count, because they're 0 indexed
                providerButtonTable.RowStyles.Insert(position, new RowStyle(SizeType.AutoSize));
                providerButtonTable.Controls.Add(button, 0, position);
            }
        }
        
        public void ShowProviderButtons()
        {
            // With exactly one provider there is nothing to choose, so the request starts
            // immediately without showing the buttons.
            if (providers.Count == 1)
            {
                RequestAccessToken(providers[0]);
            }
            else
            {
                SetViewState(ViewState.Providers);
            }
        }

        public void ShowError(string title, string errorText)
        {
            SetViewState(ViewState.Error);
            errorLabel.Text = title;
            errorDescriptionBox.Text = errorText;
        }

        public void HideFormOnAuthSuccess()
        {
            DialogResult = DialogResult.OK;
            Hide();
        }

        private void SetViewState(ViewState viewState)
        {
            providerButtonTable.Visible = (viewState == ViewState.Providers);
            errorLayout.Visible = (viewState == ViewState.Error);
            spinner.Visible = (viewState == ViewState.Waiting);
            retryButton.Visible = viewState == ViewState.Error;

            // Column indexes match the enum values: Providers is 0, Error is 1 and Waiting is 2.
            // The extra fourth column matches no state, so it always collapses to width 0.
            for (var i = 0; i < topLayout.ColumnStyles.Count; i++)
            {
                if (i == (int) viewState)
                {
                    topLayout.ColumnStyles[i].SizeType = SizeType.Percent;
                    topLayout.ColumnStyles[i].Width = 100;
                }
                else
                {
                    topLayout.ColumnStyles[i].SizeType = SizeType.Absolute;
                    topLayout.ColumnStyles[i].Width = 0;
                }
            }
        }
        
        private void RequestAccessToken(OAuth2Provider provider)
        {
            SetViewState(ViewState.Waiting);
            // The delegate runs on the UI thread, and the form stays in the waiting state until
            // ShowError or HideFormOnAuthSuccess is called.
            requestAccessTokenHandler.Invoke(provider);
        }

        private void shutDownButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, and FormClosing then sets
            // ShutDownApp to true.
            DialogResult = DialogResult.Abort;
        }

        private void retryButton_Click(object sender, EventArgs e)
        {
            ShowProviderButtons();
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static readonly Size PROVIDER_BUTTON_SIZE = new Size(120, 32);

        /// <summary>
        /// The member order must match the column order in topLayout, because SetViewState casts
        /// the value to a column index.
        /// </summary>
        private enum ViewState
        {
            Providers,
            Error,
            Waiting
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OAuthForm));
            this.providerButtonTable = new System.Windows.Forms.TableLayoutPanel();
            this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.shutDownButton = new DevExpress.XtraEditors.SimpleButton();
            this.topLayout = new System.Windows.Forms.TableLayoutPanel();
            this.errorLayout = new System.Windows.Forms.TableLayoutPanel();
            this.errorLabel = new DevExpress.XtraEditors.LabelControl();
            this.retryButton = new DevExpress.XtraEditors.SimpleButton();
            this.spinner = new System.Windows.Forms.PictureBox();
            this.errorDescriptionBox = new System.Windows.Forms.TextBox();
            this.mainLayout.SuspendLayout();
            this.topLayout.SuspendLayout();
            this.errorLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinner)).BeginInit();
            this.SuspendLayout();
            // 
            // providerButtonTable
            // 
            this.providerButtonTable.ColumnCount = 1;
            this.providerButtonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.providerButtonTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.providerButtonTable.Location = new System.Drawing.Point(0, 0);
            this.providerButtonTable.Margin = new System.Windows.Forms.Padding(0);
            this.providerButtonTable.Name = "providerButtonTable";
            this.providerButtonTable.RowCount = 2;
            this.providerButtonTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.providerButtonTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.providerButtonTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.providerButtonTable.Size = new System.Drawing.Size(127, 303);
            this.providerButtonTable.TabIndex = 1;
            // 
            // mainLayout
            // 
            this.mainLayout.ColumnCount = 2;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.Controls.Add(this.shutDownButton, 1, 1);
            this.mainLayout.Controls.Add(this.retryButton, 0, 1);
            this.mainLayout.Controls.Add(this.topLayout, 0, 0);
            this.mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainLayout.Location = new System.Drawing.Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 2;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainLayout.Size = new System.Drawing.Size(382, 335);
            this.mainLayout.TabIndex = 3;
            // 
            // shutDownButton
            // 
            this.shutDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.shutDownButton.AutoSize = true;
            this.shutDownButton.Location = new System.Drawing.Point(295, 308);
            this.shutDownButton.Margin = new System.Windows.Forms.Padding(5);
            this.shutDownButton.Name = "shutDownButton";
            this.shutDownButton.Size = new System.Drawing.Size(82, 22);
            this.shutDownButton.TabIndex = 3;
            this.shutDownButton.Text = "Exit Application";
            this.shutDownButton.Click += new System.EventHandler(this.shutDownButton_Click);
            // 
            // topLayout
            // 
            this.topLayout.ColumnCount = 3;
            this.mainLayout.SetColumnSpan(this.topLayout, 2);
            this.topLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.topLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.topLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.topLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.topLayout.Controls.Add(this.providerButtonTable, 0, 0);
            this.topLayout.Controls.Add(this.errorLayout, 1, 0);
            this.topLayout.Controls.Add(this.spinner, 2, 0);
            this.topLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topLayout.Location = new System.Drawing.Point(0, 0);
            this.topLayout.Margin = new System.Windows.Forms.Padding(0);
            this.topLayout.Name = "topLayout";
            this.topLayout.RowCount = 1;
            this.topLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.topLayout.Size = new System.Drawing.Size(382, 303);
            this.topLayout.TabIndex = 4;
            // 
            // errorLayout
            // 
            this.errorLayout.ColumnCount = 1;
            this.errorLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.errorLayout.Controls.Add(this.errorLabel, 0, 0);
            this.errorLayout.Controls.Add(this.errorDescriptionBox, 0, 1);
            this.errorLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorLayout.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.errorLayout.Location = new System.Drawing.Point(127, 0);
            this.errorLayout.Margin = new System.Windows.Forms.Padding(0);
            this.errorLayout.Name = "errorLayout";
            this.errorLayout.RowCount = 2;
            this.errorLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.errorLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.errorLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.errorLayout.Size = new System.Drawing.Size(127, 303);
            this.errorLayout.TabIndex = 2;
            // 
            // errorLabel
            // 
            this.errorLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.errorLabel.Appearance.Options.UseFont = true;
            this.errorLabel.Appearance.Options.UseTextOptions = true;
            this.errorLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.errorLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorLabel.Location = new System.Drawing.Point(3, 3);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(121, 16);
            this.errorLabel.TabIndex = 0;
            this.errorLabel.Text = "error title";
            // 
            // retryButton
            // 
            this.retryButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.retryButton.AutoSize = true;
            this.retryButton.Location = new System.Drawing.Point(249, 308);
            this.retryButton.Margin = new System.Windows.Forms.Padding(5);
            this.retryButton.Name = "retryButton";
            this.retryButton.Size = new System.Drawing.Size(36, 22);
            this.retryButton.TabIndex = 2;
            this.retryButton.Text = "Retry";
            this.retryButton.Click += new System.EventHandler(this.retryButton_Click);
            // 
            // spinner
            // 
            this.spinner.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.spinner.Image = global::Garvanor.Properties.Resources.spinner_large;
            this.spinner.Location = new System.Drawing.Point(294, 127);
            this.spinner.Margin = new System.Windows.Forms.Padding(0);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(48, 48);
            this.spinner.TabIndex = 3;
            this.spinner.TabStop = false;
            // 
            // errorDescriptionBox
            // 
            this.errorDescriptionBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorDescriptionBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.errorDescriptionBox.Location = new System.Drawing.Point(3, 25);
            this.errorDescriptionBox.Multiline = true;
            this.errorDescriptionBox.Name = "errorDescriptionBox";
            this.errorDescriptionBox.ReadOnly = true;
            this.errorDescriptionBox.Size = new System.Drawing.Size(121, 275);
            this.errorDescriptionBox.TabIndex = 3;
            this.errorDescriptionBox.Text = "error description here";
            // 
            // OAuthForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(382, 335);
            this.ControlBox = false;
            this.Controls.Add(this.mainLayout);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OAuthForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Authorization";
            this.mainLayout.ResumeLayout(false);
            this.mainLayout.PerformLayout();
            this.topLayout.ResumeLayout(false);
            this.errorLayout.ResumeLayout(false);
            this.errorLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinner)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;
        private TableLayoutPanel providerButtonTable;
        private TableLayoutPanel mainLayout;
        private SimpleButton shutDownButton;
        private TableLayoutPanel topLayout;
        private TableLayoutPanel errorLayout;
        private LabelControl errorLabel;
        private SimpleButton retryButton;
        private PictureBox spinner;
        private TextBox errorDescriptionBox;
    }
}
