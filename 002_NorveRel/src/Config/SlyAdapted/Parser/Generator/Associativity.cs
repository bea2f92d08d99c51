namespace NorveRel.Config.SlyAdapted.Parser.Generator
{
    /// <summary>
    /// Defines Associativity for operator precedence.
    /// </summary>
    public enum Associativity
    {
        /// <summary>
        /// Undefined default value.
        /// </summary>
        None,     
        /// <summary>
        /// E1 op E2 op E3 will be treated as E1 = E1 op E2 = (E1 op E2) op E3 with the evaluation results grouped from left.
        /// </summary>
        Left,     
        /// <summary>
        /// E1 op E2 op E3 will be treated as E3 = E3 op E2 = E3 op (E2 op E1) with the evaluation results grouped from right.
        /// </summary>
        Right,    
    }
}
