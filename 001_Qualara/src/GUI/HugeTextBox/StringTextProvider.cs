/*
 * Serves one fixed in-memory string through ITextProvider, reporting its length and returning
 * slices of it on request.
 */
using System.ComponentModel;

namespace Qualara.GUI.HugeTextBox
{
    public class StringTextProvider : ITextProvider
    {
        [Browsable(false)]
        private readonly string _text;

        public StringTextProvider(string text)
        {
            _text = text;
        }

        public int TextLength
        {
            get { return _text.Length; }
        }

        public string GetSubString(int start, int length)
        {
            // Out-of-range start or length values throw ArgumentOutOfRangeException.
            return _text.Substring(start, length);
        }
    }
}
