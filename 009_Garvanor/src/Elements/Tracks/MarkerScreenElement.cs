using System.Drawing;
using NorveRel.CommonModels;
using LandaNor.EngineLib;

namespace Garvanor.Elements.Tracks
{
    /// <summary>
    /// A marker as drawn on screen: its rectangle and its label's rectangle. The label position is
    /// along the track (vertical by default); spreading labels moves it, and ResetLabel puts it
    /// back where it was first placed.
    /// </summary>
    public class MarkerScreenElement : ScreenElement<LightMarkerIntervalModel>, ILabelElement
    {
        private Rectangle labelScreenRect;
        private Rectangle originalLabelScreenRect;
        private bool labelPlaced;

        public MarkerScreenElement(LightMarkerIntervalModel model) : base(model)
        {
        }

        public Rectangle LabelScreenRect
        {
            get => labelScreenRect;
            set
            {
                labelScreenRect = value;
                if (!labelPlaced)
                {
                    originalLabelScreenRect = value;
                    labelPlaced = true;
                }
            }
        }

        public virtual float LabelPosition
        {
            get => LabelScreenRect.Y;
            set => LabelScreenRect = new Rectangle(LabelScreenRect.X, (int)value, LabelScreenRect.Width, LabelScreenRect.Height);
        }

        public bool HasLabel => !LabelScreenRect.IsEmpty;

        public void ResetLabel()
        {
            labelScreenRect = originalLabelScreenRect;
        }
    }
}
