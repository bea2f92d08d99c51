/*
 * Bundles a study with parent names and nullable QTL counts.
 */
using System.Collections.Generic;

namespace NorveRel.QtlModels
{
	public class StudyQtlInfo
	{
		public StudyModel Study { get; set; }
		public string MaleParent { get; set; }
		public string FemaleParent { get; set; }
		public IList<int?> QtlCount { get; set; }
	}
}
