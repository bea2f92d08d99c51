namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// Overlays the style of a highlighted range on the style a character has so far; it takes
    /// the place of <see cref="TextStyle.Mix"/> when a box is given one.
    /// </summary>
    public interface ITextStyleMixer
    {
        void Mix(TextStyle to, TextStyle style);
    }
}
