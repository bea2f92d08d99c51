/*
 * Wraps one BalloonHostHelper, passing the parent control, visibility, balloon and painting
 * straight through to it, so this class holds no state of its own.
 */
using System.Windows.Forms;
using LandaNor.Balloon;
using LandaNor.Balloon.BalloonContainer;

namespace Garvanor.Elements.Balloon.BalloonContainer
{
    public class CollapseBalloonContainer
    {
        public Control Parent
        {
            // Parent is stored as the helper's DrawingControl, not in a field here.
            get => Helper.DrawingControl;
            set => Helper.DrawingControl = value;
        }

        public bool IsVisible
        {
            get => Helper.IsVisible;
            set => Helper.IsVisible = value;
        }

        public LandaNor.Balloon.Balloon Balloon
        {
            get => Helper.Balloon;
            set => Helper.Balloon = value;
        }

        public BalloonHostHelper Helper { get; }

        public CollapseBalloonContainer()
        {
            // The helper is created once and never replaced, so every property reads and writes
            // this same instance.
            Helper = new BalloonHostHelper();
        }

        public void Render(PaintEventArgs args)
        {
            Helper.RenderBalloon(args);
        }
    }
}
