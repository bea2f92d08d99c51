/*
 * Contract for a progress bar with range, step size, position and visibility.
 */
namespace TorleNex
{
    public interface IAnyProgressBar
    {
        int Minimum { get; set; }

        int Maximum { get; set; }

        int Step { get; set; }

        int Position { get; set; }

        bool Visible { get; set; }
    }
}
