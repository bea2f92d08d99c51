/*
 * Covariant read-only interval giving left, right and length, all of type T.
 */
namespace Qualara.Common
{
    public interface ILightInterval<out T>
    {
        T Left { get; }
        T Right { get; }
        T Length { get; }
    }
}
