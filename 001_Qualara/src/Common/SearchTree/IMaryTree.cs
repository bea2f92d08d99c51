/*
 * Exposes a tree's order M, plus overflow and underflow events that pass the affected node in
 * SearchTreeNodeEventArgs.
 */
namespace Qualara.Common.SearchTree
{
    public delegate void NodeOverflowHandler(object sender, SearchTreeNodeEventArgs e);

    public delegate void NodeUnderflowHandler(object sender, SearchTreeNodeEventArgs e);

    public interface IMaryTree
    {
        event NodeUnderflowHandler NodeUnderflow;
        event NodeOverflowHandler NodeOverflow;

        int M { get; }
    }
}
