namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Specifies the different means to denote a comment.
    /// </summary>
    public enum CommentType
    {
        /// <summary>
        /// Enables single-line comments introduced by a special start delimiter, for example: "// this is a comment"
        /// </summary>
        Single,

        /// <summary>
        /// Enables multi-line comments enclosed by a special start and end delimiter, for example: "/* this is a multi-line comment */" 
        /// </summary>
        Multi,

        /// <summary>
        /// Disables comments.
        /// </summary>
        No,
    }
}
