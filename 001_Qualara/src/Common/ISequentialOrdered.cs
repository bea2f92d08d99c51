/*
 * Exposes an integer position used for sequential ordering.
 */
namespace Qualara.Common
{
    public interface ISequentialOrdered
    {
        int SequentialOrder { get; }
    }
}
