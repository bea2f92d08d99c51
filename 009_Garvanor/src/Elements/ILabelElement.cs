/*
 * Element with a settable label position, a HasLabel check and a reset.
 */
namespace Garvanor.Elements
{
    public interface ILabelElement
    {
        float LabelPosition { get; set; }

        bool HasLabel { get; }

        void ResetLabel();
    }
}
