namespace NorveRel.CommandLine
{
    /// <summary>
    /// Mono.Options' OptionSet that finds an option by its whole pattern ("v|verbose"), where the
    /// package's Remove and Contains take one of its names, so an option can be registered again.
    /// </summary>
    public class OptionSet : Mono.Options.OptionSet
    {
        public new bool Remove(string pattern)
        {
            return base.Remove(Option.ParsePattern(pattern)[0]);
        }

        public new bool Contains(string pattern)
        {
            return base.Contains(Option.ParsePattern(pattern)[0]);
        }

        /// <summary>
        /// The prefix that the help text writes before a name: "-" for one letter, else "--".
        /// </summary>
        public string GetNamePrefix(string name)
        {
            return name.Length == 1 ? "-" : "--";
        }
    }

    /// <summary>
    /// Mono.Options' Option, with its parsing of a pattern into names open to callers.
    /// </summary>
    public abstract class Option : Mono.Options.Option
    {
        protected Option(string prototype, string description) : base(prototype, description)
        {
        }

        /// <summary>
        /// The names of a pattern without their value marks: "a|abc=|def=" gives a, abc and def.
        /// </summary>
        public static string[] ParsePattern(string pattern)
        {
            return new PatternOption(pattern).GetNames();
        }

        private sealed class PatternOption : Option
        {
            public PatternOption(string prototype) : base(prototype, null)
            {
            }

            protected override void OnParseComplete(Mono.Options.OptionContext c)
            {
            }
        }
    }
}
