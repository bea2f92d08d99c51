/*
 * Two small data holders: TimerEventArgs carries a mouse position and whether it moved, and
 * LoadPlateInfo pairs a plate with its ShowMapInfo in readonly fields set by its constructor.
 */
using System.Drawing;

namespace Garvanor.Controls
{
    public class TimerEventArgs : System.EventArgs
    {
        public Point MouseLocation { get; set; }
        public bool MousePositionChanged { get; set; }

        public TimerEventArgs()
        {
        }
    }


    public class LoadPlateInfo
    {
        public readonly Elements.Plate Plate;
        public readonly ShowMapInfo ShowMapInfo;
        public LoadPlateInfo(Elements.Plate plate, ShowMapInfo showMapInfo)
        {
            Plate = plate;
            ShowMapInfo = showMapInfo;
        }

    }

}
