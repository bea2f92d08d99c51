namespace Qualara.Db
{
    /// <summary>
    /// The text of one SQL statement, with its values bound by name. It stands wherever the text
    /// does: a string converts to a script and back.
    /// </summary>
    public sealed class Script
    {
        public string Text { get; }

        public Script(string text)
        {
            Text = text;
        }

        public static implicit operator Script(string text) => text == null ? null : new Script(text);

        public static implicit operator string(Script script) => script?.Text;

        public override string ToString() => Text;
    }
}
