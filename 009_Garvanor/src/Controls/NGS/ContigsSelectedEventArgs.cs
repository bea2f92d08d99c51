/*
 * Carries the contig models chosen in a selection event to its handlers; the list reference is
 * stored as given.
 */
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;

namespace Garvanor.Controls.NGS
{
    public class ContigsSelectedEventArgs : EventArgs
    {
        public IList<NgsBaseChromModel> Contigs;
        public ContigsSelectedEventArgs(IList<NgsBaseChromModel> contigs)
        {
            Contigs = contigs;
        }
    }
}
