namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// A source of text that the huge text box reads piece by piece.
    /// </summary>
    public interface ITextProvider
    {
        int TextLength { get; }

        string GetSubString(int start, int length);
    }
}
