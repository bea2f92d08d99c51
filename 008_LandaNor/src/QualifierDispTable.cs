/*
 * Shows qualifier data as an HTML page in an embedded web browser, with a loading spinner laid
 * over it. UpdateData stores the qualifier contents, links and optional 2D column info. It then
 * has QualifierFormattingUtil write them into a new temporary HTML file, points the browser at
 * that file and hides the spinner. The tab header and the second page are hidden, so only the
 * browser page appears. DisposeTable deletes the latest temporary file and is separate from
 * Dispose.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;

using Qualara.GUI;
using NorveRel.Qualifier;
using NorveRel.CommonModels;

namespace LandaNor
{
    public class QualifierDispTable : XtraUserControl
    {
        /// <summary>
        /// Holds only the newest path, because each UpdateData call overwrites it.
        /// </summary>
        private string tempHtmlFile;
        private IList<QualifierContent> qualifierList;
        private IList<OrganismConfigRow> qualifierLinksList;
        private IDictionary<string, QualifierInfo> qualifier2DColumns;

        private IContainer components;
        private XtraTabControl tableTabControl;
        private XtraTabPage pageWebBrowser;
        private XtraTabPage pageOthers;
        private CustomizedWebBrowser custWebBrowser;
        private TransparentSpinnerControl spinner;

        [Description("Fires when new content is loaded into the web browser window, and thus content size becomes available")]
        public event EventHandler ContentSizeChanged
        {
            // Handlers attach straight to the browser's own event, so they fire when it reports a
            // new content size.
            add { custWebBrowser.ContentSizeChanged += value; }
            remove { custWebBrowser.ContentSizeChanged -= value; }
        }

        [Description("Shows/hides the loading spinner")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get { return spinner.Visible; }
            set { spinner.Visible = value; }
        }

        public QualifierDispTable()
        {
            InitializeComponent();
        }

        public void UpdateData(IList<QualifierContent> qualifiers, IList<OrganismConfigRow> qualifierLinks, IDictionary<string, QualifierInfo> qualifier2DColumns = null)
        {
            qualifierList = qualifiers;
            qualifierLinksList = qualifierLinks;
            this.qualifier2DColumns = qualifier2DColumns;
            UpdateWebBrowser();
            // The spinner is hidden once the file is written and navigation has been requested.
            SpinnerVisible = false;
        }

        private void UpdateWebBrowser()
        {
            // Path.GetTempFileName creates a new, uniquely named empty file on each call.
            tempHtmlFile = Path.GetTempFileName();
            QualifierFormattingUtil.CreateTemporaryHtmlFile(tempHtmlFile, qualifierList, qualifierLinksList, qualifier2DColumns);
            custWebBrowser.Navigate(tempHtmlFile);
        }

        public Size GetContentSize()
        {
            Size? size = custWebBrowser.GetContentSize();
            // With no reported content size, the browser control's current size is returned
            // instead.
            if (size == null) { return custWebBrowser.Size; }
            return (Size)size;
        }

        public void DisposeTable()
        {
            // These checks make the call do nothing when UpdateData has not run yet or the file is
            // already gone.
            if (!string.IsNullOrEmpty(tempHtmlFile) && File.Exists(tempHtmlFile)) { File.Delete(tempHtmlFile); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The spinner is added before the tab control, which puts it in front so it covers the
        /// browser while visible. The browser is docked to the top with its scroll bars off, and
        /// its page scrolls instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableTabControl = new XtraTabControl();
            this.pageWebBrowser = new XtraTabPage();
            this.custWebBrowser = new CustomizedWebBrowser();
            this.pageOthers = new XtraTabPage();
            this.spinner = new TransparentSpinnerControl();
            ((ISupportInitialize)this.tableTabControl).BeginInit();
            this.tableTabControl.SuspendLayout();
            this.pageWebBrowser.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableTabControl
            // 
            this.tableTabControl.Dock = DockStyle.Fill;
            this.tableTabControl.Location = new Point(0, 0);
            this.tableTabControl.Name = "tableTabControl";
            this.tableTabControl.SelectedTabPage = this.pageWebBrowser;
            this.tableTabControl.ShowTabHeader = DefaultBoolean.False;
            this.tableTabControl.Size = new Size(357, 157);
            this.tableTabControl.TabIndex = 0;
            this.tableTabControl.TabPages.AddRange(new XtraTabPage[] { this.pageWebBrowser, this.pageOthers });
            // 
            // pageWebBrowser
            // 
            this.pageWebBrowser.AlwaysScrollActiveControlIntoView = false;
            this.pageWebBrowser.AutoScroll = true;
            this.pageWebBrowser.Controls.Add(this.custWebBrowser);
            this.pageWebBrowser.Name = "pageWebBrowser";
            this.pageWebBrowser.Size = new Size(351, 151);
            this.pageWebBrowser.Text = "Web Browser";
            // 
            // custWebBrowser
            // 
            this.custWebBrowser.Dock = DockStyle.Top;
            this.custWebBrowser.Location = new Point(0, 0);
            this.custWebBrowser.MinimumSize = new Size(20, 20);
            this.custWebBrowser.Name = "custWebBrowser";
            this.custWebBrowser.ScrollBarsEnabled = false;
            this.custWebBrowser.Size = new Size(351, 49);
            this.custWebBrowser.TabIndex = 0;
            // 
            // pageOthers
            // 
            this.pageOthers.Name = "pageOthers";
            this.pageOthers.PageVisible = false;
            this.pageOthers.Size = new Size(351, 151);
            this.pageOthers.Text = "Other Tables";
            // 
            // spinner
            // 
            this.spinner.AutoCenter = true;
            this.spinner.BackColor = Color.Transparent;
            this.spinner.Dock = DockStyle.Fill;
            this.spinner.FirstBladeColor = Color.Black;
            this.spinner.LastBladeColor = Color.WhiteSmoke;
            this.spinner.Location = new Point(0, 0);
            this.spinner.Name = "spinner";
            this.spinner.Size = new Size(357, 157);
            this.spinner.TabIndex = 1;
            this.spinner.Text = "Loading...";
            this.spinner.Visible = false;
            // 
            // QualifierDispTable
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.spinner);
            this.Controls.Add(this.tableTabControl);
            this.Name = "QualifierDispTable";
            this.Size = new Size(357, 157);
            ((ISupportInitialize)this.tableTabControl).EndInit();
            this.tableTabControl.ResumeLayout(false);
            this.pageWebBrowser.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
