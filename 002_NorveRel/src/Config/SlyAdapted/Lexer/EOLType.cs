namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Specifies which "end-of-line" characters are considered relevant for line counting.
    /// </summary>
    public enum EOLType
    {
        /// <summary>
        /// "\r\n" equals one line.
        /// </summary>
        Windows,

        /// <summary>
        /// "\n" equals one line.
        /// </summary>
        Nix,

        /// <summary>
        /// "\r" equals one line.
        /// </summary>
        Mac,

        /// <summary>
        /// Uses <see cref="System.Environment.NewLine"/> to determine the end of a line.
        /// </summary>
        Environment,

        /// <summary>
        /// Disables line counting.
        /// </summary>
        No,
    }
}
