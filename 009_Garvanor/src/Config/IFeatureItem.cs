/*
 * Contract for a named item that carries an opaque Tag and a settable Visible flag.
 */
namespace Garvanor.Config
{
    public interface IFeatureItem
    {
        string Name { get; }

        object Tag { get; }

        bool Visible { get; set; }
    }
}
