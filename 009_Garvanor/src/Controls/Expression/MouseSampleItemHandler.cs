/*
 * Delegate for mouse events on a sample; it passes the SampleItem instead of event args.
 */
using NorveRel.Expression;

namespace Garvanor.Controls.Expression
{
    public delegate void MouseSampleItemHandler(object sender, SampleItem sample);
}
