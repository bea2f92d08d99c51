namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Defines the different types of identifiers.
    /// </summary>
    public enum IdentifierType
    {
        /// <summary>
        /// An identifier which must contain only letters (<code>a-z A-Z</code>) and underscores (<code>_</code>).
        /// </summary>
        Alpha,

        /// <summary>
        /// An identifier which must contain only letters (<code>a-z A-Z</code>), numbers (<code>0-9</code>) and underscores (<code>_</code>).
        /// </summary>
        AlphaNumeric,

        /// <summary>
        /// An identifier which must contain only letters (<code>a-z A-Z</code>), numbers (<code>0-9</code>), dashes (<code>-</code>) and underscores (<code>_</code>).
        /// </summary>
        AlphaNumericDash
    }
}
