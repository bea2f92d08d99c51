/*
 * Contract for a named task that carries an integer weight.
 */
namespace Garvanor.Controls.MultiMap
{
    public interface IMultiMapTask
    {
        string Name { get; }

        int Weight { get; }
    }
}
