/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace Qualara.Obo
{
    public class TypedefRecord
    {
    }
}
