/*
 * Delegate signature for genotype-selection events that carry GenotypesSelectedEvent.
 */
namespace Garvanor.Forms.NGS
{
    public delegate void GenotypesSelectedHandler(object sender, GenotypesSelectedEvent e);
}
