/*
 * Maps STUDY rows into StudyModel, whose organism, trait, map set, count and qualifier-value
 * collections ReadRow leaves untouched. StudyDetails adds treatment, genotype and qualifier data,
 * which QtlMoreDetails.InitializeFromStudyDetails copies.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.QtlModels
{
	public class StudyModel : DbRowModel<StudyModel>
	{
		public NumId StudyId { get; set; }
		public string StudyName { get; set; }
		public string Description { get; set; }
		public NumId? TreatmentId { get; set; }
		public NumId GenotypeId { get; set; }
		public string Source { get; set; }

		public IList<NumId> OrganismIds { get; set; }
		public IList<NumId> TraitIds { get; set; }
		public IList<NumId> TreatmentIds { get; set; }
		public ICollection<MapSetTreeItem> MapSets { get; set; }
		public IDictionary<NumId, int> QtlCountByTrait { get; set; }
		public IDictionary<string, ICollection<string>> ValuesByQualifier { get; set; }
		
		enum Cols
		{
			STUDY_ID, STUDY_NAME, DESCRIPTION, GENOTYPE_ID, TREATMENT_ID, SOURCE_ID
		}

		public override string TableName
		{
			get { return "STUDY"; }
		}

		public override Type GetColumnsEnumType
		{
			get { return typeof(Cols); }
		}

		public override void ReadRow()
		{
			StudyName = GetString(Cols.STUDY_NAME);
			Description = GetString(Cols.DESCRIPTION);
			StudyId = GetNumId(Cols.STUDY_ID);
			GenotypeId = GetNumId(Cols.GENOTYPE_ID);
			// The only nullable read, so a study without a treatment keeps a null TreatmentId.
			TreatmentId = GetNumIdNullable(Cols.TREATMENT_ID);
			// Source is read as a string from the SOURCE_ID column.
			Source = GetString(Cols.SOURCE_ID);
		}

		/// <summary>
		/// Passes the private Cols enum to the base AllColumns helper.
		/// </summary>
		public static string GetAllColumns()
		{
			return AllColumns(typeof(Cols));
		}
	}

	public class StudyDetails : StudyModel
	{
		public string TreatmentName { get; set; }
		public string TreatmentDescription { get; set; }
		public string Genotype { get; set; }
		public IList<Qualifier.QualifierContent> Qualifiers { get; set; }
	}
}
