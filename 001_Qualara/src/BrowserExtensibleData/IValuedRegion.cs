/*
 * Region carrying a settable value of the generic type TValue.
 */
namespace Qualara.BrowserExtensibleData
{
    public interface IValuedRegion<TValue> : IRegion
    {
        TValue Value { get; set; }
    }
}
