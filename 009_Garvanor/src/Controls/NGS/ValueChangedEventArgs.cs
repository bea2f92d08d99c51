using System;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// The new value of something that changed, such as the hairline's position.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public T NewValue { get; set; }
    }
}
