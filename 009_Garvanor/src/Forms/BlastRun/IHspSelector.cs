/*
 * Hit selector that also holds selected HSP ids and exposes a read-only BlastRun.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.Plate;
using Garvanor.Controls.BirdEye;

namespace Garvanor.Forms.BlastRun
{
	public interface IHspSelector : IHitSelector
    {
        ICollection<NumId> SelectedHspIds { get; set; }

        NorveRel.Plate.BlastRun BlastRun { get; }
	}
}
