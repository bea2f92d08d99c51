/*
 * Exposes a read-only ScreenRect rectangle for any implementing element.
 */
using System.Drawing;

namespace LandaNor.EngineLib
{
    public interface IHasScreenRect
    {
        Rectangle ScreenRect { get; }
    }
}
