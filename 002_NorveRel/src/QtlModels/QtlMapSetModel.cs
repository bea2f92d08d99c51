/*
 * Maps one row of the MAP_SET table onto a model that also carries the set's maps and length.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.QtlModels 
{
	public class QtlMapSetModel : DbRowModel<QtlMapSetModel>
	{
		public string Name { get; set; }
		public List<QtlMapModel> QtlMapModels = new List<QtlMapModel>();
		public NumId MapSetId { get; set; }
		public int Length;
		public int OrganismId;
		public string MapType;
		public string DistanceUnit;

		public enum Cols
		{
			MAP_SET_ID, MAP_TYPE, DISPLAY_NAME, ORGANISM_ID, DISTANCE_UNIT
		}

		public QtlMapSetModel(QualaraResultSet rs) 
			: base(rs)
		{
		}

		public QtlMapSetModel()
		{
		}

		public override string TableName
		{
			get { return "MAP_SET"; }
		}

		public override Type GetColumnsEnumType
		{
			get { return typeof(Cols); }
		}

		/// <summary>
		/// Only the five Cols columns are read; QtlMapModels stays an empty list and Length stays 0
		/// unless set elsewhere on the instance.
		/// </summary>
		public override void ReadRow()
		{
			MapSetId = GetNumId(Cols.MAP_SET_ID);
			MapType = GetString(Cols.MAP_TYPE);
			Name = GetString(Cols.DISPLAY_NAME);
			OrganismId = GetInt32(Cols.ORGANISM_ID);
			DistanceUnit = GetString(Cols.DISTANCE_UNIT);
		}
	}
}
