/*
 * Holds where a QTL sits on a map and bundles those locations with mapping qualifiers. QtlLocation
 * adds organism, map and position data to MarkerLocationBase. QtlLocationInfo groups the locations
 * and qualifiers, and QtlLocationDetails wraps that info, builds a qualifier model from it and
 * clones itself with its own dictionary and lists.
 */
using Qualara.Db;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorveRel.CommonModels;

namespace NorveRel.QtlModels
{
	public class QtlLocation : MarkerLocationBase
	{
		/// <summary>
		/// These four constants match the names of the Organism, MapSetName, MapName and Position
		/// properties.
		/// </summary>
		public const string ORGANISM = "Organism";
		public const string MAP_SET_NAME = "MapSetName";
		public const string MAP_NAME = "MapName";
		public const string POSITION = "Position";
		public string Organism { get; set; }
		[DisplayName("Map Set")]
		public string MapSetName { get; set; }
		[DisplayName("Map")]
		public string MapName { get; set; }
		[DisplayName("Map Position")]
		public string Position => ModelUtils.GetLocationText(StartPos, EndPos ?? StartPos, DistanceUnit);
		[Browsable(false)]
		public NumId MapId { get; set; }
		[Browsable(false)]
		public string DistanceUnit { get; set; }
		[Browsable(false)]
		public double StartPos { get; set; }
		[Browsable(false)]
		public double? EndPos { get; set; }
		[Browsable(false)]
		public int MapLength { get; set; }
	}

	public class QtlLocationInfo : ICloneable
	{
		public IList<QtlLocation> Locations { get; set; }

		public IList<MappingQualifier> MappingQualifiers { get; set; }

		public object Clone()
		{
			// ToList gives the clone new lists while sharing their items; null lists stay null.
			return new QtlLocationInfo { Locations = Locations?.ToList(), MappingQualifiers = MappingQualifiers?.ToList() };
		}
	}

	public class QtlLocationDetails : MarkerLocationDetailsBase, ICloneable
	{
		public QtlLocationInfo Info { get; set; }

		public Qualifier.QualifierFormattingModel GetQualifierModel(NumId mappingId)
		{
			// Info must be set. The copy into List<MarkerLocationBase> is needed because IList<T>
			// is invariant, so a list of QtlLocation is not a list of the base type.
			return GetQualifierModel(mappingId, Info.MappingQualifiers, Info.Locations != null ? new List<MarkerLocationBase>(Info.Locations) : null);
		}

		public object Clone()
		{
			// MemberwiseClone shares every field, so the dictionary and Info are replaced below;
			// the dictionary's value lists stay shared.
			QtlLocationDetails locationDetails = (QtlLocationDetails)MemberwiseClone();
			if (QualifierLinksList != null)
			{
				locationDetails.QualifierLinksList = new Dictionary<Qualifier.OrganismConfigKey, IList<Qualifier.OrganismConfigRow>>(QualifierLinksList);
			}
			if (Info != null)
			{
				locationDetails.Info = (QtlLocationInfo)Info.Clone();
			}
			return locationDetails;
		}
	}
}
