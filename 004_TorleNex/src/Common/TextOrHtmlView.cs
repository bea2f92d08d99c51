/*
 * Displays a string either as plain text or as HTML, choosing by the content itself. Setting Text
 * tests for a matching opening and closing tag pair. If one is found, it rewrites anchors, turns
 * newlines into <br> and loads the result into the web browser page. Otherwise, the text goes into
 * the read-only memo page. Reading Text returns the content of whichever page is currently
 * selected.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using TorleNex.DevEx;
using Qualara.Common;
using Qualara.GUI;
namespace TorleNex.Common {
    public class TextOrHtmlView : DevExpress.XtraEditors.XtraUserControl {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabPageHTML;
        private CustomizedWebBrowser webBrowser;
        private DevExpress.XtraTab.XtraTabPage tabPageText;
        private MemoEditEx textBox;
        private NoScrollToControlPanel noScrollToControlPanel;

		/// <summary>
		/// View of text normally expected (direct reading of text messages, the most common),
		/// but depending on the content, it may open HTML frame.
		/// </summary>
		public TextOrHtmlView() {
			InitializeComponent();
		}

        //==================
        static readonly Regex RegexTag = new Regex(@"<\s*([^ >]+)[^>]*>.*?<\s*/\s*\1\s*>",
            RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Captures every opening &lt;a ...&gt; tag so ReplaceAnchor can rewrite it.
        /// </summary>
        static readonly Regex RegexAnchor = new Regex(@"(?<anchor><a[^>]*>)",
            RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Detects an existing target attribute, with or without quotes.
        /// </summary>
        static readonly Regex RegexTarget = new Regex("target=\\\"*[^\\\"> ]*\\\"*",
            RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Leaves anchors that already have a target unchanged. Otherwise, it drops the final
        /// '&gt;' and appends target="_blank" with an onclick that cancels the event. For example,
        /// &lt;a href=x&gt; becomes &lt;a href=x target="_blank" onclick="..."&gt;.
        /// </summary>
        private static string ReplaceAnchor(Match matchAnchor)
        {
            string anchor = matchAnchor.Value;
            if (RegexTarget.IsMatch(anchor))
                return anchor;
            else
                return anchor.Substring(0, anchor.Length - 1) + " target=\"_blank\" onclick=\"window.event.returnValue = false;\">";
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Bindable(true)]
        public override string Text {
            get { return tabControl.SelectedTabPage == tabPageHTML ? webBrowser.DocumentText : textBox.Text; }
            set {
                // Null is treated as empty, which never matches RegexTag and so shows an empty
                // text page.
                value = !string.IsNullOrEmpty(value) ? value : string.Empty;
                // RegexTag requires a closing tag with the same name through the \1 backreference.
                // So "<b>hi</b>" selects HTML, while "a < b" or a lone "<br>" stays as text.
                if (RegexTag.IsMatch(value))
                {
                    MatchEvaluator me = new MatchEvaluator(TorleNex.Common.TextOrHtmlView.ReplaceAnchor);
                    webBrowser.DocumentText = RegexAnchor.Replace(value, me).ReplaceNewLines("<br>", false);
                    tabControl.SelectedTabPage = tabPageHTML;
                }
                else
                {
                    textBox.Text = value.ReplaceNewLines(System.Environment.NewLine, false);
                    tabControl.SelectedTabPage = tabPageText;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tab headers are hidden, so the user never switches pages. Only the Text setter
        /// chooses which page is visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageHTML = new DevExpress.XtraTab.XtraTabPage();
            this.noScrollToControlPanel = new NoScrollToControlPanel();
            this.webBrowser = new CustomizedWebBrowser();
            this.tabPageText = new DevExpress.XtraTab.XtraTabPage();
            this.textBox = new MemoEditEx();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageHTML.SuspendLayout();
            this.noScrollToControlPanel.SuspendLayout();
            this.tabPageText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(3, 3, 1, 1);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabPageHTML;
            this.tabControl.ShowTabHeader = DevExpress.Utils.DefaultBoolean.False;
            this.tabControl.Size = new System.Drawing.Size(150, 150);
            this.tabControl.TabIndex = 20;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageHTML,
            this.tabPageText});
            // 
            // tabPageHTML
            // 
            this.tabPageHTML.AutoScroll = true;
            this.tabPageHTML.Controls.Add(this.noScrollToControlPanel);
            this.tabPageHTML.Name = "tabPageHTML";
            this.tabPageHTML.Size = new System.Drawing.Size(144, 144);
            // 
            // noScrollToControlPanel
            // 
            this.noScrollToControlPanel.AutoScroll = true;
            this.noScrollToControlPanel.Controls.Add(this.webBrowser);
            this.noScrollToControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.noScrollToControlPanel.Location = new System.Drawing.Point(0, 0);
            this.noScrollToControlPanel.Name = "noScrollToControlPanel";
            this.noScrollToControlPanel.Size = new System.Drawing.Size(144, 144);
            this.noScrollToControlPanel.TabIndex = 3;
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Top;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(144, 49);
            this.webBrowser.TabIndex = 2;
            // 
            // tabPageText
            // 
            this.tabPageText.Controls.Add(this.textBox);
            this.tabPageText.Margin = new System.Windows.Forms.Padding(0);
            this.tabPageText.Name = "tabPageText";
            this.tabPageText.Size = new System.Drawing.Size(144, 144);
            // 
            // textBox
            // 
            this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox.Location = new System.Drawing.Point(0, 0);
            this.textBox.Margin = new System.Windows.Forms.Padding(5);
            this.textBox.Name = "textBox";
            this.textBox.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.textBox.Properties.ReadOnly = true;
            this.textBox.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.textBox.Size = new System.Drawing.Size(144, 144);
            this.textBox.TabIndex = 15;
            // 
            // TextOrHtmlView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "TextOrHtmlView";
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageHTML.ResumeLayout(false);
            this.noScrollToControlPanel.ResumeLayout(false);
            this.tabPageText.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.textBox.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
