using System.Windows.Forms;
using NorveRel.Blast;
using Garvanor.Blast;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    /// <summary>
    /// Starts a BLAST run for a query text: each run takes a new RealtimeBlast from the container,
    /// which shows the BLAST form with the text and program filled in and then the results.
    /// </summary>
    public class BlastFormLauncher
    {
        public void RunBlast(string sequenceText, BlastProgram? blastProgram, Control parent)
        {
            Hades.Get<RealtimeBlast>().Run(parent, sequenceText, blastProgram);
        }
    }
}
