/*
 * Integer interval that additionally reports its Length.
 */
using Qualara.Common;

namespace Qualara.BrowserExtensibleData
{
    public interface IRegion : IInterval<int>
    {
        int Length { get; }
    }
}
