/*
 * A WebBrowser that sizes its own height to the loaded page's content and raises
 * ContentSizeChanged once content is in place. When a document completes, it wires a click handler
 * to every link, sets Height from the body's scroll rectangle and adds a small margin to the body
 * style. Clicked web, ftp and mail links are opened through the shell. Scroll bars are off, and
 * any client size change re-syncs Height with the content.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public class CustomizedWebBrowser : WebBrowser
    {
        [System.ComponentModel.Description("Fires when new content is loaded into the window, and thus content size becomes available")]
        public event EventHandler ContentSizeChanged;

        public CustomizedWebBrowser()
        {
            InitializeComponent();
            Navigated += this_Navigated;
        }

        private void this_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Navigated can fire before the document is complete, so the event is raised here only
            // when it is, and it may arrive both from this handler and from OnDocumentCompleted.
            if(ReadyState == WebBrowserReadyState.Complete)
                OnContentSizeChanged();
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            // Click handlers are attached on each document load, once the links exist.
            if(Document != null)
                for(var i = 0; i < Document.Links.Count; i++) {
                    Document.Links[i].Click += LinkClick;
                }

            base.OnDocumentCompleted(e);

            if(Document?.Body != null) {
                Height = Document.Body.ScrollRectangle.Height;

                var style = Document.Body.Style ?? string.Empty;
                // Adds margin:1px only when the body style has no margin setting of its own.
                if(!style.Contains("margin")) {
                    style += "margin:1px;";
                    Document.Body.Style = style;
                }
            }

            OnContentSizeChanged();
        }

        private static void LinkClick(object sender, EventArgs e)
        {
            var link = (HtmlElement)sender;
            string url = null;
            // Only anchor elements supply an href; any other element leaves url null, and nothing
            // opens.
            if(link != null && link.TagName.ToUpperInvariant().Equals("A")) {
                url = link.GetAttribute("href");
            }

            if(url != null && Uri.TryCreate(url, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeMailto)) {
                // Web, ftp and mail hrefs are handed to the shell, which opens them with the
                // default handler for that URL.
                Process.Start(url);
            }
        }

        void InitializeComponent()
        {
            SuspendLayout();
            ScrollBarsEnabled = false;
            ClientSizeChanged += CustomizedWebBrowser_ClientSizeChanged;
            ResumeLayout(false);
        }

        /// <summary>
        /// Compares before assigning, so size events that already match do not set Height again.
        /// </summary>
        private void CustomizedWebBrowser_ClientSizeChanged(object sender, EventArgs e)
        {
            if(Document?.Body != null) {
                if(Height != Document.Body.ScrollRectangle.Height)
                    Height = Document.Body.ScrollRectangle.Height;
            }
        }

        /// <summary>
        /// Returns null when there is no document or body yet.
        /// </summary>
        public Size? GetContentSize()
        {
            return Document?.Body?.ScrollRectangle.Size;
        }

        protected virtual void OnContentSizeChanged()
        {
            ContentSizeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
