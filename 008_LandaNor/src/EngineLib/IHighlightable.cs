/*
 * Contract for elements that switch their highlighting on and off through a pair of calls.
 */
namespace LandaNor.EngineLib
{
    public interface IHighlightable
    {
        void Highlight();
        void UnHighlight();
    }
}
