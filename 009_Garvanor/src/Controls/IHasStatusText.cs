/*
 * Contract for anything that can display a status text string.
 */
namespace Garvanor.Controls
{
    public interface IHasStatusText
    {
        void SetStatusText(string text);
    }
}
