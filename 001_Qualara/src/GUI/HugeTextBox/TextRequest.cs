/*
 * Carries one text fetch for a BackgroundWorker. DoRequest reads the range from the provider of
 * the request passed as the worker argument and hands the text to that request's callback. When a
 * part is missing, it reports a null range to this object's callback.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.VisualStyles;

namespace Qualara.GUI.HugeTextBox
{
    class TextRequest
    {
        public TextRange TextRange;
        public Action<TextRange, string> PutRequestedText;
        public ITextProvider TextProvider;

        internal void DoRequest(object sender, DoWorkEventArgs e)
        {
            TextRequest request = (TextRequest)e.Argument;
            if (request.TextProvider != null && request.TextRange != null && request.PutRequestedText != null)
            {
                string t = request.TextProvider.GetSubString(request.TextRange.Start, request.TextRange.Length);
                request.PutRequestedText(request.TextRange, t);
            }
            else if (PutRequestedText != null)
            {
                PutRequestedText(null, "");
            }
        }
    }
}
