/*
 * The values Dia, Up, Left and Nowhere, as ints zero to three.
 */
namespace EvvoLia
{
    public enum From : int
    {
        Dia,
        Up,
        Left,
        Nowhere
    }
}
