/*
 * Internal to the assembly: objects that expose a single Flush operation.
 */
namespace Qualara.Common
{
    internal interface IFlushable
    {
        void Flush();
    }
}
