/*
 * Delegate signature for handlers that receive a sender and a BlastCompletedEventArgs.
 */
namespace Garvanor.Blast
{
    public delegate void BlastCompletedEventHandler(object sender, BlastCompletedEventArgs e);
}
