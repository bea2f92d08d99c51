using System.Collections.Generic;
using NorveRel.CommonModels;
using System.Linq;
using System;

namespace NorveRel.Match
{
	public class CriteriaMapMatchResult : MapMatchResult
	{
		public IDictionary<string, ExternalMapInfo> ContigsByName;

		public IList<MatchResults> MatchResults { get; private set; }
		public MatchTable AllMatches { get; set; }

		public bool IsDummyData { get; set; }

		public const string MAPMATCHING_NOT_MATCHED = "Not Matched";

		public string MapNameOfErrorRange { get; set; }

		public CriteriaMapMatchResult(IList<MapMatch> matches)
			: base(matches)
		{
			AllMatches = new MatchTable();
		}

		public CriteriaMapMatchResult()
		{ }

		/// <summary>
		/// AllMatches is deep-copied as a new table; IsDummyData is copied only when AllMatches is
		/// present.
		/// </summary>
		protected override void CopyTo(MapMatchResult result)
		{
			base.CopyTo(result);

			if (AllMatches != null)
			{
				((CriteriaMapMatchResult)result).AllMatches = new MatchTable(AllMatches);
				((CriteriaMapMatchResult)result).IsDummyData = IsDummyData;
			}
		}

		public override object Clone()
		{
			var res = new CriteriaMapMatchResult();
			CopyTo(res);
			return res;
		}

		public void GenerateMatchResultList(IList<ExternalMapInfo> externalMaps,
			IList<MatchCriteria> selCriteria)
		{
			//		Map contig name ->  more info:  ExternalMap
			var contigsByName = new Dictionary<string, ExternalMapInfo>();
			foreach (var map in externalMaps)
			{
				// A later map with the same name replaces an earlier one.
				contigsByName[map.MapName] = map;
			}
			//		We'll iterate thru Criteria we might use to match maps to external contigs
			var criteria = new List<MatchCriteria> { MatchCriteria.MAP_NAME, MatchCriteria.ACCESSION };

			MatchResults = new List<MatchResults>();

			//		For display purposes, need to use MAX of Matches (map) count
			var max = 0;

			foreach (var criterion in criteria)
			{
				//		Name,  <readmap, ContigMap>
				var dataForCriterion = AllMatches.GetRow(criterion);

				var matches = new List<MapMatch>();

				string nameOfMap = null;
				foreach (var kvp in dataForCriterion)
				{
					var ctgName = kvp.Key;
					var mapGridCell = kvp.Value;

					//		ContigMap may be null
					//		External map (for the contig) won't be null

					if (contigsByName.TryGetValue(ctgName, out var externalMap))
					{
						string displayName;
						if (mapGridCell != null && mapGridCell.Map != null)
						{
							//	The ExternalMap all have MapId (AKA MapSetId) = null
							//		BUT there are two kinds of matches:
							//
							//			1)	ExternalMap = map CURRENT (e.g. CTG1C:1)
							//				CommonMap = Hit (e.g Something (Hit)) = ReadMap
							//
							//			2)	ExternalMap = map HIT (e.g. Something (Hit)) on 1
							//				CommonMap = Current (e.g CTG1C:1) = ContigMap
							//	
							//	These latter cases could also be different MapSetIds
							//		when matching between maps, e.g. GPpUG --> GPpClone

							if (criterion == MatchCriteria.MAP_NAME)
							{
								// nameOfMap keeps the first matched map name or accession seen in
								// this row; it stays null when no row cell has a map.
								if (nameOfMap == null)
								{
									nameOfMap = mapGridCell.Map.MapName;
								}

								displayName = mapGridCell.Map.MapName;
							}
							else if (criterion == MatchCriteria.ACCESSION)
							{
								if (nameOfMap == null)
								{
									nameOfMap = mapGridCell.Map.MapAccession;
								}

								displayName = mapGridCell.Map.MapAccession;
							}
							else
							{
								displayName = MAPMATCHING_NOT_MATCHED;
							}
						}
						else
						{
							displayName = MAPMATCHING_NOT_MATCHED;
						}

						matches.Add(
							new MapMatch(mapGridCell, externalMap) { DisplayName = displayName });
					}
				}

				var result = new MatchResults(criterion, nameOfMap, matches, false);
				if (result.MatchCount > max)
				{
					max = result.MatchCount;
				}

				MatchResults.Add(result);
			}

			// An explicit first criterion other than NONE picks that result alone; if no result
			// has it, nothing is selected.
			if (selCriteria != null && selCriteria.Count > 0 &&
				selCriteria[0] != MatchCriteria.NONE)
			{
				foreach (var result in MatchResults)
				{
					if (selCriteria[0] == result.Criterion)
					{
						result.IsSelected = true;
						break;
					}
				}
			}
			else
			{
				// Otherwise the first result that is listed in selCriteria or has the largest
				// match count is selected, e.g. counts 3 and 5 select ACCESSION; equal counts pick
				// MAP_NAME.
				foreach (var result in MatchResults)
				{
					if ((selCriteria != null && selCriteria.Contains(result.Criterion)) ||
						result.MatchCount >= max)
					{
						result.IsSelected = true;
						break;
					}
				}
			}
		}
	}

}
