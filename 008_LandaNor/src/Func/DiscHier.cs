namespace Crs.Func
{
    /// <summary>
    /// The hierarchy that a discovery step walks.
    /// </summary>
    public static class DiscHier
    {
        /// <summary>
        /// A node of the hierarchy, handed to a discovery control when it is clicked.
        /// </summary>
        public interface INode
        {
        }
    }
}
