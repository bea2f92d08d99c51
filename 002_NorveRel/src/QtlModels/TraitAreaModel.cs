/*
 * Maps a TRAIT_AREA row to an integer id, name and status code id. With no constructor declared
 * only the default one exists, and the private setters leave ReadRow to fill them.
 */
using System;
using Qualara.Db;

namespace NorveRel.QtlModels
{
	public class TraitAreaModel : DbRowModel<TraitAreaModel>
	{
		public int TraitAreaId { get; private set; }
		public string TraitArea { get; private set; }
		public int StatusCodeId { get; private set; }

		public override string TableName
		{
			get { return "TRAIT_AREA"; }
		}

		public override Type GetColumnsEnumType
		{
			get { return typeof(Cols); }
		}

		public override void ReadRow()
		{
			TraitAreaId = GetInt32(Cols.TRAIT_AREA_ID);
			TraitArea = GetString(Cols.TRAIT_AREA);
			StatusCodeId = GetInt32(Cols.STATUS_CODE_ID);
		}

		private enum Cols
		{
			TRAIT_AREA_ID, TRAIT_AREA, STATUS_CODE_ID
		}
	}
}
