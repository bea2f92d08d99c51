/*
 * Delegate for progress updates; it takes only the event args, with no sender argument.
 */
using System.ComponentModel;

namespace Garvanor.Blast
{
    public delegate void ProgressChangedEventHandler(ProgressChangedEventArgs e);
}
