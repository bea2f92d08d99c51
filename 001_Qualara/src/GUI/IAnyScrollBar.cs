using System;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A scroll bar of any toolkit, driven in double values between Minimum and Maximum.
    /// </summary>
    public interface IAnyScrollBar
    {
        Control ParentControl { get; }

        bool Visible { get; set; }

        double Minimum { get; set; }

        double Maximum { get; set; }

        double Value { get; set; }

        double SmallChange { get; set; }

        double LargeChange { get; set; }

        /// <summary>
        /// ValueChanged and Scroll are not raised until the returned object is disposed.
        /// </summary>
        IDisposable SuspendEvents();

        event EventHandler ValueChanged;

        event ScrollEventHandler Scroll;
    }
}
