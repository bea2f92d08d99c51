/*
 * Contract that builds BirdEye chromosomes from a list of map matches and the maps involved.
 */
using System.Collections.Generic;
using NorveRel.CommonModels;
using NorveRel.Match;

namespace Garvanor.Controls.BirdEye
{
	public interface IBirdEyeChromosomeFactory
    {
        IList<BirdEyeChromosome> CreateChromosomes(IList<MapMatch> matches, IEnumerable<IMapItem> maps);
	}
}
