/*
 * Event data carrying a map-set id with its genotype items; the sequence is kept as passed, not
 * copied.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.SnpModels;

namespace NorveRel.Ngs
{
	public class GenotypesChangedEventArgs : EventArgs
	{
		public readonly NumId MapSetId;
		public readonly IEnumerable<GenotypeItem> Genotypes;

		public GenotypesChangedEventArgs(NumId mapSetId, IEnumerable<GenotypeItem> genotypes)
		{
			this.MapSetId = mapSetId;
			this.Genotypes = genotypes;
		}
	}
}
