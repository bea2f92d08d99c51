/*
 * Writes a value into a style object of type T and reads it back.
 */
namespace Qualara.Common
{
    public interface IStyleProperty<in T>
    {
        void Apply(T style, object value);
        object Extract(T style);
    }
}
