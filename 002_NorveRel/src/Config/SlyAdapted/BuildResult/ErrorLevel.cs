using NorveRel.Config.SlyAdapted.Lexer;

namespace NorveRel.Config.SlyAdapted.BuildResult
{
    /// <summary>
    /// Indicates how bad an error are.
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// Describes a fatal error. Continuing build a lexer or a parser does or is not possible at all.
        /// Fatal errors usually indicate some kind of serious bug inside the lexer or parser generator.
        /// </summary>
        FATAL,

        /// <summary>
        /// A error. Continuing build a lexer or a parser is possible but the build result will not be successful.
        /// </summary>
        ERROR,

        /// <summary>
        /// A warning. Continuing build a lexer or a parser is possible and the resulting lexer or parser
        /// is usable. Warnings usually indicate minor bugs like duplicate or unused lexer/parser rules.
        /// </summary>
        WARN
    }
}
