namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// A read-only text box for very long texts.
    /// </summary>
    public interface IHugeTextBox
    {
        void SetText(ITextProvider provider);

        void SetText(string text);

        bool WordWrap { get; set; }

        int TextLength { get; }
    }
}
