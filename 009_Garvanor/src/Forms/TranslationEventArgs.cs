/*
 * Event arguments holding one writable flag, FullChanged, which is false unless the constructor
 * receives true.
 */
using System;

namespace Garvanor.Forms
{
    public class TranslationEventArgs : EventArgs
    {
        public bool FullChanged;

        public TranslationEventArgs(bool fullChanged = false)
        {
            FullChanged = fullChanged;
        }
    }
}
