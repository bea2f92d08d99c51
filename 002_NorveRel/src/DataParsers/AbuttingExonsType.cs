using JetBrains.Annotations;

namespace NorveRel.DataParsers
{
    /// <summary>
    /// Enumeration of action to take when 2 adjacent features are seen.
    /// </summary>
    public enum AbuttingExonsType
    {
        /// <summary>Throw an error if abutting exons are seen.</summary>
        Error,

        /// <summary>Merge abutting exons into a single feature.</summary>
        Merge,

        /// <summary>Add abutting exons as separate features.</summary>
        AddBoth
    }
}
