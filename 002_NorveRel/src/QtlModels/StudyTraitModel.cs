/*
 * Maps a STUDY_TRAIT row to a study id, trait id and QTL count.
 */
using System;
using Qualara.Db;

namespace NorveRel.QtlModels
{
	public class StudyTraitModel : DbRowModel<StudyTraitModel>
	{
		private enum Cols
		{
			STUDY_ID, TRAIT_ID, COUNT
		}

		public StudyTraitModel(QualaraResultSet rs)
			: base(rs)
		{
		}

		public StudyTraitModel()
		{
		}

		public NumId StudyId { get; set; }
		public NumId TraitId { get; set; }
		public int QtlCount { get; set; }

		public override string TableName
		{
			get { return "STUDY_TRAIT"; }
		}

		public override Type GetColumnsEnumType
		{
			get { return typeof(Cols); }
		}

		public override void ReadRow()
		{
			StudyId = GetNumId(Cols.STUDY_ID);
			TraitId = GetNumId(Cols.TRAIT_ID);
			// The COUNT column becomes QtlCount.
			QtlCount = GetInt32(Cols.COUNT);
		}
	}
}
