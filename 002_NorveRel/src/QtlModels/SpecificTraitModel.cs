/*
 * Maps a SPECIFIC_TRAIT row to id, name and description; the private setters leave ReadRow as the
 * only place in this class that fills them.
 */
using System;
using Qualara.Db;

namespace NorveRel.QtlModels
{
	public class SpecificTraitModel : DbRowModel<SpecificTraitModel>
	{
		public NumId SpecificTraitId { get; private set; }
		public string SpecificTraitName { get; private set; }
		public string Description { get; private set; }

		public SpecificTraitModel()
		{
		}

		public SpecificTraitModel(QualaraResultSet rs)
			: base(rs)
		{
		}

		public override string TableName
		{
			get { return "SPECIFIC_TRAIT"; }
		}

		public override Type GetColumnsEnumType
		{
			get { return typeof(Cols); }
		}

		public override void ReadRow()
		{
			SpecificTraitId = GetNumId(Cols.SPECIFIC_TRAIT_ID);
			SpecificTraitName = GetString(Cols.SPECIFIC_TRAIT_NAME);
			Description = GetString(Cols.DESCRIPTION);
		}

		/// <summary>
		/// GetColumnsEnumType hands this enum's type to the base class.
		/// </summary>
		private enum Cols
		{
			SPECIFIC_TRAIT_ID, SPECIFIC_TRAIT_NAME, DESCRIPTION
		}
	}
}
