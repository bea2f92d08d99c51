/*
 * Gathers genotype, study, study-trait, treatment and qualifier-name collections into one object
 * with no logic of its own.
 */
using NorveRel.CommonModels;
using System.Collections.Generic;

namespace NorveRel.QtlModels
{
	public class QtlTabDataModel
	{
		public IList<GenotypeModel> GenotypesFromStudies { get; set; }
		public IEnumerable<StudyModel> AllStudies { get; set; }
		public IEnumerable<StudyTraitModel> AllStudyTraits { get; set; }
		public IEnumerable<TreatmentModel> TreatmentsFromStudies { get; set; }
		public IList<QualifierInfo> AllQualifierNames { get; set; }
	}
}
