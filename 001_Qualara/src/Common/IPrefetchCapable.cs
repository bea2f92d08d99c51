/*
 * Objects that can be asked to prefetch their data ahead of use.
 */
namespace Qualara.Common
{
    public interface IPrefetchCapable
    {
        void Prefetch();
    }
}
