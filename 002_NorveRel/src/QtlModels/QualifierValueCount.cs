/*
 * Pairs a qualifier name with a value count and its info.
 */
using NorveRel.CommonModels;

namespace NorveRel.QtlModels
{
	public class QualifierValueCount
	{
		public string Name { get; set; }
		public int ValueCount { get; set; }
		public QualifierInfo Info { get; set; }
	}
}
