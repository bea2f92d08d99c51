using System;

namespace Qualara.GUI
{
    /// <summary>
    /// Carries a string with an event.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public string StringData;

        public StringEventArgs(string stringData)
        {
            StringData = stringData;
        }
    }
}
