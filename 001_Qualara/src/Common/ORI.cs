/*
 * Orientation codes whose int values are the characters '+', '-' and '0'.
 */
namespace Qualara.Common
{
    public enum ORI : int
    {
        DIR = '+',
        OPP = '-',
        NO = '0',
    }
}
