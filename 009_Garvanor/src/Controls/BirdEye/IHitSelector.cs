/*
 * Contract that exposes a read-write collection of selected hit ids.
 */
using System.Collections.Generic;
using Qualara.Db;

namespace Garvanor.Controls.BirdEye
{
	public interface IHitSelector
    {
		ICollection<NumId> SelectedHitIds { get; set; }
	}
}
