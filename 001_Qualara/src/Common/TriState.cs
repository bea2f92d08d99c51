/*
 * Three-valued flag with Default as its zero value, followed by True and False.
 */
namespace Qualara.Common
{
    public enum TriState : int
    {
        Default,
        True,
        False
    }
}
