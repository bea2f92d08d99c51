/*
 * Working state for matching external contigs against a map set. The constructor seeds AllMatches
 * with a no-match cell per contig under MAP_NAME and ACCESSION, indexes the contigs by name and
 * settles the name prefix. Callers then fill AllMatches and call RemoveCompletedContigs to drop
 * matched contigs until IsFinished.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Match
{
	public class CriteriaMatchState
	{
		readonly CriteriaMapMatchRequest request;
		public MatchTable AllMatches;

		public readonly IDictionary<string, ExternalMapInfo> ContigsByName;
		public readonly IDictionary<string, ExternalMapInfo> RemainingExternalContigs;
		public readonly string ContigPrefix;
		public readonly MatchCriteria SelectedCriterion;

		public NumId MapSetId { get { return request.MapSetId; } }
		public string MapNameOfErrorRange { get; set; }

		public bool IsFinished
		{
			get
			{
				return  RemainingExternalContigs == null || RemainingExternalContigs.Count <= 0;
			}
		}

		public CriteriaMatchState( CriteriaMapMatchRequest request )
		{
			AllMatches = new MatchTable( );

			foreach (ExternalMapInfo eachContig in request.ExternalContigs)
			{
				// Each seed cell has a null map, so a contig counts as unmatched until a later
				// cell with a map replaces it; a repeated MapName overwrites the earlier entry.
				AllMatches[MatchCriteria.MAP_NAME][eachContig.MapName] = new MatchGridCell( null, MisMatchReason.NAME, eachContig.MapName );
				AllMatches[MatchCriteria.ACCESSION][eachContig.MapName] = new MatchGridCell( null, MisMatchReason.NAME, eachContig.MapName );
			}

			this.request = request;

			ContigsByName = new Dictionary<string, ExternalMapInfo>( );
			RemainingExternalContigs = new Dictionary<string, ExternalMapInfo>( );
			foreach ( ExternalMapInfo eachContig in request.ExternalContigs )
			{
				ContigsByName[eachContig.MapName] = eachContig;
				RemainingExternalContigs[eachContig.MapName] = eachContig;
			}

			if ( request.ContigPrefix == null )
			{
				// Without a supplied prefix, QualaraUtil computes one from all contig names.
				List<string> mapNames = RemainingExternalContigs.Select( contig => contig.Value.MapName ).ToList( );
				ContigPrefix = QualaraUtil.GetCommonPrefixMapMatching( mapNames );
			}
			else
			{
				ContigPrefix = request.ContigPrefix;
			}

			SelectedCriterion = MatchCriteria.NONE;
		}

		public bool RemoveCompletedContigs( )
		{
			// Keys are copied first because removing from the dictionary while enumerating its
			// live key collection would throw.
			List<string> contigNames = RemainingExternalContigs.Keys.ToList( );
			if ( SelectedCriterion == MatchCriteria.NONE )
			{
				foreach ( string name in contigNames )
				{
					if ( AllMatches[MatchCriteria.MAP_NAME][name] != null
						 && AllMatches[MatchCriteria.MAP_NAME][name].Map != null
						 && AllMatches[MatchCriteria.ACCESSION][name] != null
						 && AllMatches[MatchCriteria.ACCESSION][name].Map != null )
					{
						RemainingExternalContigs.Remove( name );
					}
				}
			}
			else
			{
				foreach ( string name in contigNames )
				{
					if ( AllMatches[SelectedCriterion][name] != null
						 && AllMatches[SelectedCriterion][name].Map != null )
					{
						RemainingExternalContigs.Remove( name );
					}
				}
			}

			return IsFinished;
		}

		public static string ChopMapName( ExternalMapInfo contig, string prefix )
		{
			return ChopMapName( contig.MapName, prefix );
		}

		/// <summary>
		/// Strips the prefix only when it is non-empty and leads the name: ctg_12 with prefix ctg_
		/// gives 12; with scf_ it stays ctg_12.
		/// </summary>
		public static string ChopMapName( string mapName, string prefix )
		{
			return !string.IsNullOrEmpty( prefix ) && mapName.StartsWith( prefix )
				? mapName.Substring( prefix.Length )
				: mapName;
		}

	}
}
