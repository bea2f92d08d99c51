/*
 * Routes search queries to database lookups for annotations, markers, maps, map sets, mappings and
 * QTLs, and loads the qualifier configuration and dropdown lists that search screens use. The
 * constructor fills a static table once, keyed by subject/topic pair, where each entry pairs a
 * validation delegate with a search delegate. ExecuteSearch can first turn integer keywords into
 * ids. Execute then validates the query, finds the handler for its pair and wraps the hits or the
 * exception in a SearchResult. Whether the provider supports contains() is probed once per
 * connection string and column and cached for later queries.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Exceptions;
using JetBrains.Annotations;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.QtlModels;
using NorveRel.Session;
using Qualara.Threading;
using NorveRel.Tree;

#endregion

namespace NorveRel.Search
{
	[UsedImplicitly]
	public class CrsDbSearchDao : CrsDbDao, ISearchMetadataDao
	{
		#region Constants

		/// <summary>
		/// Returns one row per distinct organism and qualifier key/value, for GeneName and
		/// GeneFunction keys of organisms that have an active Physical or Scaffold map set.
		/// Ordering by organism_id keeps each organism's rows next to each other, which the
		/// grouping in LoadOrganismQualifiers depends on.
		/// </summary>
		private static readonly string CONFIG_QUERY = $@"select /*+ rule */ distinct
  oc.organism_id, o.name as organism_name, config_key, config_value from organism_config oc join organism o on o.id = oc.organism_id join map_set ms on ms.organism_id = oc.organism_id where oc.config_key in ('GeneName', 'GeneFunction')
  and ms.is_active = 1
  and ms.map_type in ('{MapType.Physical}', '{MapType.Scaffold}') order by oc.organism_id";

		/// <summary>
		/// Returns the same qualifier key/value pairs for the one map set bound to :mapSetId. It
		/// has no organism columns because the rows fill a single QualifiersInfo.
		/// </summary>
		private static readonly string CONFIG_QUERY_MAP_SET = $@"select /*+ rule */ distinct
  config_key, config_value from organism_config oc join organism o on o.id = oc.organism_id join map_set ms on ms.organism_id = oc.organism_id where oc.config_key in ('GeneName', 'GeneFunction')
  and ms.is_active = 1
  and ms.map_type in ('{MapType.Physical}', '{MapType.Scaffold}')
  and ms.map_set_id = :mapSetId";

		#endregion

		#region Private Fields

		/// <summary>
		/// Max hits to fetch for ExecuteSearch()
		/// </summary>
		private const int MAX_SEARCH_HITS = 1000;

		#endregion

		/// <summary>
		/// Disable fast marker search.
		/// </summary>
		public bool IsFast { get { return false; } }

		/// <summary>
		/// Passed to SessionLogger for performance tracking and exception logging in Execute.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public ISessionLogger Logger { get; set; }

		/// <summary>
		/// Builds one OrganismQualifiersInfo per organism from CONFIG_QUERY, with each record
		/// holding that organism's gene-name and gene-function qualifier values.
		/// </summary>
		public IList<OrganismQualifiersInfo> LoadOrganismQualifiers()
		{
			using ( IQualaraDbConnection conn = this.OpenConnection( true ) )
			{
				using ( QualaraResultSet rs = QualaraDbHelper.SelectB( conn.Db, CONFIG_QUERY ) )
				{
					// The first delegate starts a record with empty lists from a row. The second
					// tells whether a row has the same organism_id as the current record. The
					// third adds the row's qualifier to that record.
					List<OrganismQualifiersInfo> list = rs.AggregateByGroup( delegate( QualaraResultSet rs1 )
					{
						return new OrganismQualifiersInfo
						{
							OrganismId = rs1.GetNumId( "organism_id" ),
							OrganismName = rs1.GetString( "organism_name" ),
							GeneFunctionQualifiers = new List<string>(),
							GeneNameQualifiers = new List<string>(),
						};
					}, delegate( QualaraResultSet rs1, OrganismQualifiersInfo q )
					{
						return rs1.GetNumId( "organism_id" ) == q.OrganismId;
					}, delegate( OrganismQualifiersInfo q, QualaraResultSet rs1 )
					{
						AppendQualifier( q, rs1 );
						return q;
					} ).ToList();
					return list;
				}
			}
		}

		/// <summary>
		/// Sends config_value to the list that matches config_key. An unknown key only writes a
		/// trace warning, so its value is dropped.
		/// </summary>
		private static void AppendQualifier( QualifiersInfo quals, QualaraResultSet rs )
		{
			string config_key = rs.GetString( "config_key" );
			string config_value = rs.GetString( "config_value" );
			switch ( config_key )
			{
				case "GeneName":
					quals.GeneNameQualifiers.Add( config_value );
					break;
				case "GeneFunction":
					quals.GeneFunctionQualifiers.Add( config_value );
					break;
				default:
					Trace.TraceWarning( "Unknown qualifier config key: \"{0}\"", config_key );
					break;
			}
		}

		/// <summary>
		/// Fills a single QualifiersInfo with the qualifiers of one map set, in row order. If the
		/// map set has no matching rows, the object is returned as constructed.
		/// </summary>
		public QualifiersInfo LoadMapSetAnnotQualifiers( NumId mapSetId )
		{
			var result = new QualifiersInfo()
			{
			};
			using ( IQualaraDbConnection conn = this.OpenConnection( true ) )
			{
				using ( QualaraResultSet rs = QualaraDbHelper.SelectB( conn.Db, CONFIG_QUERY_MAP_SET, "mapSetId", mapSetId ) )
				{
					while ( rs.MoveNext() )
					{
						AppendQualifier( result, rs );
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Loads the three marker-search dropdowns over one connection. Organisms are LIMS
		/// organisms other than id -1 that are the source of at least one marker, with the id as
		/// the value. Map types are the distinct active ones, with the label as the value. Marker
		/// types are those used by some marker, labelled with display_text or type_name if that is
		/// null, with type_name as the value.
		/// </summary>
		public MarkerSearchInitResult LoadMarkerSearch()
		{
			using ( IQualaraDbConnection conn = this.OpenConnection( true ) )
			{
				var result = new MarkerSearchInitResult
				{
					Organisms = GetDropdownItems( conn.Db, @"select /*+ rule */ o.id, o.name as label from organism o where is_lims_organism = 1
  and id != -1
  and exists (select 1 from marker m where o.id = m.source_organism_id)
order by o.name
", rs => rs.GetNumId( "id" ) ).ToList(),
					MapTypes = GetDropdownItems( conn.Db, @"select distinct map_type as label from map_set where is_active = 1 order by map_type
" ).ToList(),
					MarkerTypes = GetDropdownItems( conn.Db, @"select /*+ rule*/ type_name, nvl(mt.display_text, mt.type_name) as label from marker_type mt where exists (select 1 from marker m where m.marker_type = mt.type_name) 
order by mt.type_name 
", rs => rs.GetString( "type_name" ) ).ToList(),
				};
				return result;
			}
		}

		/// <summary>
		/// Each row's "label" column becomes the item text and valueGetter supplies the item value.
		/// ToList runs inside the using block so every row is read before the result set is
		/// disposed.
		/// </summary>
		private static IList<NorveRel.CommonModels.DropdownItem> GetDropdownItems<T>( QualaraDb db, string select, Func<QualaraResultSet, T> valueGetter )
		{
			using ( QualaraResultSet rs = QualaraDbHelper.SelectB( db, select ) )
			{
				var list = rs.Select( rs1 => new NorveRel.CommonModels.DropdownItem( rs1.GetString( "label" ), valueGetter( rs1 ) ) ).ToList();
				return list;
			}
		}

		/// <summary>
		/// Uses the label as the value too, so the select only needs a "label" column.
		/// </summary>
		private static IList<NorveRel.CommonModels.DropdownItem> GetDropdownItems( QualaraDb db, string select )
		{
			return GetDropdownItems<string>( db, select, rs => rs.GetString( "label" ) );
		}

		#region Static

		/// <summary>
		/// Static and shared by every instance, keyed by subject/topic. The first constructor call
		/// fills it and later calls leave it unchanged.
		/// </summary>
		public static IDictionary<SearchPair, SearchHandler> SearchHandlers;

		#endregion

		#region Constructor

		public CrsDbSearchDao()
		{
			// The handler lambdas capture `this`, so every later instance dispatches through the
			// instance that built the table.
			if ( SearchHandlers == null )
			{
				SearchHandlers = new QualaraDictionary<SearchPair, SearchHandler>();

				// Name, function and qualifier annotation searches share SearchAnnotation, which
				// receives the whole query, topic included.
				RegisterHandler( SearchSubject.ANNOT, SearchTopic.NAME, ValidateKeywords, ( query, status ) => (IList)this.SearchAnnotation( query ) );
				RegisterHandler( SearchSubject.ANNOT, SearchTopic.FUNCTION, ValidateKeywords, ( query, status ) => (IList)this.SearchAnnotation( query ) );
				RegisterHandler( SearchSubject.ANNOT, SearchTopic.QUALIFIER, ValidateKeywords, ( query, status ) => (IList)this.SearchAnnotation( query ) );
				// Resolves to the SearchById overload that takes ICollection<NumId> and the
				// query's OrganismId, so annotation hits can be limited to one organism.
				RegisterHandler( SearchSubject.ANNOT, SearchTopic.ID, ValidateUniqueId, ( query, status ) => this.SearchById( query.Ids, query.OrganismId ) );

				RegisterHandler( SearchSubject.MARKER, SearchTopic.KEYWORD, ValidateKeywords, ( query, status ) =>
				{
					MarkerSearchQuery q = (MarkerSearchQuery)query;
					return this.GetMarkerSearchResult( q, status );
				} );
				// Aliases MARKER/NAME to the same handler object as MARKER/KEYWORD. This must
				// follow the KEYWORD registration, or the indexer read has no key to find.
				SearchHandlers[ new SearchPair( SearchSubject.MARKER, SearchTopic.NAME ) ] = SearchHandlers[ new SearchPair( SearchSubject.MARKER, SearchTopic.KEYWORD ) ];
				RegisterHandler( SearchSubject.MARKER, SearchTopic.ID, ValidateUniqueId, ( query, status ) =>
				{
					MarkerSearchQuery q = (MarkerSearchQuery)query;
					return this.GetSearchResult( q.Ids, q );
				} );

				// Builds a single hit from Ids[0] only, and any further ids are ignored.
				// DistanceUnit is set before SetZoomRange because the zoom conversion depends on
				// it. It is null when no map matches.
				RegisterHandler( SearchSubject.MAP, SearchTopic.ID, ValidateUniqueId, ( query, status ) =>
				{
					MapSearchHit hit = new MapSearchHit
					{
						MapId = query.Ids[0],
						DistanceUnit = this.SearchMapsById( query.Ids[0], SearchTopic.ID ).FirstOrDefault()?.DistanceUnit,
					};
					SetZoomRange( hit, query.ZoomRange );
					return new List<MapSearchHit> { hit };
				} );

				// Valid when any of map set name, accession or map name is non-blank after
				// SafeTrim, or when MapSetId is set. The search always uses non-exact matching.
				RegisterHandler( SearchSubject.MAP, SearchTopic.KEYWORD, query => !string.IsNullOrEmpty( query.MapSetName.SafeTrim() ) || !string.IsNullOrEmpty( query.MapSetAccession.SafeTrim() ) || query.MapSetId.HasValue || !string.IsNullOrEmpty( query.MapName.SafeTrim() ), ( query, status ) =>
				{
					var maps = this.SearchMaps( query.MapSetName, query.MapSetAccession, query.MapName, query.MapSetId, false );
					return CollectMapHits( query, maps );
				} );
				// NAME and PARENT_ACCESSION share the KEYWORD handler, including its validator.
				SearchHandlers[ new SearchPair( SearchSubject.MAP, SearchTopic.NAME ) ] = SearchHandlers[ new SearchPair( SearchSubject.MAP, SearchTopic.KEYWORD ) ];
				SearchHandlers[ new SearchPair( SearchSubject.MAP, SearchTopic.PARENT_ACCESSION ) ] = SearchHandlers[ new SearchPair( SearchSubject.MAP, SearchTopic.KEYWORD ) ];

				// Treats the keywords as map set keywords, optionally narrowed by MapName.
				RegisterHandler( SearchSubject.MAP, SearchTopic.PARENT_KEYWORD, ValidateKeywords, ( query, status ) =>
				{
					var maps = this.SearchMapsByMapSet( query.KeywordsArray, query.MapName );
					return CollectMapHits( query, maps );
				} );

				// Validation also accepts a MapSetId alone, but this handler searches by
				// MapSetName only.
				RegisterHandler( SearchSubject.MAPSET, SearchTopic.NAME, ValidateMapSetIdOrName, ( query, status ) =>
				{
					using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
					{
						var mapsets = NorveRel.Tree.MapGridViewControlDb.SearchMapSetsByName( conn.Db, query.MapSetName );
						return CollectMapHits( mapsets );
					}
				} );

				RegisterHandler( SearchSubject.MAPSET, SearchTopic.ACCESSION, ValidateMapSetIdOrAccession, ( query, status ) =>
				{
					using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
					{
						var mapsets = NorveRel.Tree.MapGridViewControlDb.SearchMapSetsByAccession( conn.Db, query.KeywordsArray );
						return CollectMapHits( mapsets );
					}
				} );

				RegisterHandler( SearchSubject.MAPSET, SearchTopic.KEYWORD, ValidateKeywords, ( query, status ) =>
				{
					using ( var conn = this.QualaraDbFactory.OpenConnection( false ) )
					{
						var mapsets = NorveRel.Tree.MapGridViewControlDb.SearchMapSetsByName( conn.Db, query.KeywordsArray );
						return CollectMapHits( mapsets );
					}
				} );

				RegisterHandler( SearchSubject.MAPSET, SearchTopic.ID, ValidateUniqueId, ( query, status ) =>
				{
					using ( var conn = this.QualaraDbFactory.OpenConnection( false ) )
					{
						var mapset = NorveRel.Tree.MapGridViewControlDb.LoadMapSet( conn.Db, query.Ids[0] );
						// An unknown id returns null hits, which Execute reports as Success false.
						if ( mapset == null ) return null;
						return CollectMapHits( new MapSetItem[1] { mapset } );
					}
				} );

				// A missing mapping gives an empty list instead of null, so Execute reports
				// success with no hits.
				RegisterHandler( SearchSubject.MAPPING, SearchTopic.ID, ValidateUniqueId, ( query, status ) =>
				{
					var mapping = this.GetMapping( query.Ids[0] );
					if ( mapping != null )
					{
						return new List<MappingSearchHit> { mapping };
					}
					else
					{
						return new List<MappingSearchHit>();
					}
				} );

				RegisterHandler( SearchSubject.QTL, SearchTopic.KEYWORD, ValidateKeywords, ( query, status ) =>
				{
					MarkerSearchQuery q = (MarkerSearchQuery)query;
					return this.GetQtlSearchResult( q );
				} );
				SearchHandlers[ new SearchPair( SearchSubject.QTL, SearchTopic.NAME ) ] = SearchHandlers[ new SearchPair( SearchSubject.QTL, SearchTopic.KEYWORD ) ];
				// Resolves to the QTL SearchById overload because the second argument is a
				// MarkerSearchQuery.
				RegisterHandler( SearchSubject.QTL, SearchTopic.ID, ValidateUniqueId, ( query, status ) =>
				{
					MarkerSearchQuery q = (MarkerSearchQuery)query;
					return this.SearchById( q.Ids, q );
				} );

				RegisterHandler( SearchSubject.TRACK, SearchTopic.KEYWORD, ValidateKeywords, null );
			}
		}

		#endregion

		/// <summary>
		/// Turns each map row into a hit and applies the query's zoom range. A null map list stays
		/// null, so Execute marks the search as failed.
		/// </summary>
		static IList CollectMapHits( SearchQuery query, IList<MapGridViewItem> maps )
		{
			if ( maps == null ) return null;
			List<MapSearchHit> result = new List<MapSearchHit>();
			foreach ( var map in maps )
			{
				MapSearchHit hit = new MapSearchHit
				{
					MapId = map.MapId,
					MapName = map.MapName,
					MapSetId = map.MapSetId,
					MapSetName = map.MapSetName,
					MapSetAccession = map.MapSetAccession,
					DistanceUnit = map.DistanceUnit,
					MapLength = map.LengthValue,
				};
				SetZoomRange( hit, query.ZoomRange );

				result.Add( hit );
			}
			return result;
		}

		/// <summary>
		/// Builds map-set-level hits: MapId is INVALID_ID and MapName is null because no single map
		/// is selected. No zoom range is applied.
		/// </summary>
		static IList CollectMapHits( IList<MapSetItem> mapSets )
		{
			if ( mapSets == null ) return null;
			var result = new List<MapSearchHit>();
			foreach ( var mapset in mapSets )
			{
				MapSearchHit hit = new MapSearchHit
				{
					MapId = NumId.INVALID_ID,
					MapName = null,
					MapSetId = mapset.MapSetId,
					MapSetName = mapset.DisplayName,
					MapSetAccession = mapset.Accession,
					OrganismName = mapset.OrganismName,
					DistanceUnit = mapset.DistanceUnit,
					ChromosomeVersion = mapset.ChromVersion,
				};
				result.Add( hit );
			}
			return result;
		}

		#region Search Handler Helpers

		/// <summary>
		/// Replaces any handler already stored for the same pair.
		/// </summary>
		private static void RegisterHandler( SearchSubject subject, SearchTopic topic, ValidateDelegate validate, SearchDelegate search )
		{
			SearchHandlers[ new SearchPair( subject, topic ) ] = new SearchHandler( validate, search );
		}

		/// <summary>
		/// Fails only on a null or zero-length array, and marks the query invalid with a message.
		/// Blank strings inside the array pass.
		/// </summary>
		static bool ValidateKeywords( SearchQuery query )
		{
			if ( query.KeywordsArray == null || query.KeywordsArray.Length == 0 )
			{
				query.SetInvalid( "Missing keywords" );
				return false;
			}
			return true;
		}

		#region Search Handler Helpers

		/// <summary>
		/// A valid MapSetId or a non-empty name passes. A name of only spaces counts as non-empty
		/// here.
		/// </summary>
		private static bool ValidateMapSetIdOrName( SearchQuery query )
		{
			if ( query.MapSetId.HasValue && query.MapSetId.Value.IsValid )
			{
				return true;
			}
			if ( !string.IsNullOrEmpty( query.MapSetName ) )
			{
				return true;
			}
			query.SetInvalid( "Missing MapSetID and MapSetName" );
			return false;
		}

		private static bool ValidateMapSetIdOrAccession( SearchQuery query )
		{
			if ( query.MapSetId.HasValue && query.MapSetId.Value.IsValid )
			{
				return true;
			}
			if ( !string.IsNullOrEmpty( query.MapSetAccession ) )
			{
				return true;
			}
			query.SetInvalid( "Missing MapSetID and MapSetAccession" );
			return false;
		}

		/// <summary>
		/// Passes on at least one id. The MAP, MAPSET and MAPPING handlers then read only Ids[0].
		/// </summary>
		private static bool ValidateUniqueId( SearchQuery query )
		{
			if ( query.Ids == null || query.Ids.Count == 0 )
			{
				query.SetInvalid( "Missing ids" );
				return false;
			}
			return true;
		}

		#endregion

		#region SearchAnnotation Helpers

		/// <summary>
		/// Converts the zoom start and end to zero-based positions in the hit's own DistanceUnit. A
		/// null range leaves Start and End unchanged.
		/// </summary>
		static void SetZoomRange( SearchHit hit, IntervalD zoomRange )
		{
			if ( zoomRange != null )
			{
				hit.Start = ( (double?) zoomRange.Start ).ToZeroBased( hit.DistanceUnit );
				hit.End = ( (double?) zoomRange.End ).ToZeroBased( hit.DistanceUnit );
			}
		}

		/// <summary>
		/// CombinedSearch gets the id query builder, the keyword query builder, the hit-list
		/// builder and a factory for the provider's contains filter, so the filter is resolved only
		/// when called. The status lets long searches be cancelled.
		/// </summary>
		private SearchResultBindingList GetMarkerSearchResult( MarkerSearchQuery searchQuery, ICancellableTask status = null )
		{
			SearchResultBindingList hits = new SearchResultBindingList();

			foreach ( var hit in CombinedSearch<MarkerSearchQuery, MarkerSearchHit>.SearchByKeywords(
				this.QualaraDbFactory,
				searchQuery,
				MarkerSearchDb.CreateQueryById,
				this.CreateQueryByKeywords,
				MarkerSearchDb.BuildSearchHitList,
				() => QueryUtils.ResolveSqlContainsFilter( this.QualaraDbFactory.ProviderName ),
				status ) )
			{
				hits.Add( hit );
			}

			return hits;
		}

		/// <summary>
		/// Adds the contains-support flag for marker_qualifier.qual_value. Passing a null
		/// connection makes CanUseContainsClause open and dispose its own.
		/// </summary>
		IList<SimpleQueryBuilder> CreateQueryByKeywords( IList<string> wildCardKeywords, IList<string> nonWildCardKeywords, MarkerSearchQuery searchQuery, ISqlContainsFilter containsFilter )
		{
			return MarkerSearchDb.CreateQueryByKeywords( wildCardKeywords, nonWildCardKeywords, searchQuery, containsFilter, this.CanUseContainsClause( null, "marker_qualifier", "qual_value" ) );
		}

		/// <summary>
		/// Runs the annotation query for name, function or qualifier keywords, choosing contains()
		/// use for genbank_annot_qualifier.value on the same connection.
		/// </summary>
		private IList<AnnotSearchHit> SearchAnnotation( SearchQuery query )
		{
			if ( query.KeywordsArray == null )
			{
				// The parameter name of the exception is a display label chosen by topic. Any
				// other topic leaves it empty. Execute catches the exception and turns it into a
				// failed result.
				String propName = String.Empty;
				switch ( query.Topic )
				{
					case SearchTopic.NAME:
						propName = "Gene Names";
						break;
					case SearchTopic.FUNCTION:
						propName = "Gene Functions";
						break;
					case SearchTopic.QUALIFIER:
						propName = "Qualifier";
						break;
				}
				throw new ArgumentNullException( propName );
			}
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				var hits = AnnotationSearchDb.SearchMapSet( conn.Db, query, this.CanUseContainsClause( conn, "genbank_annot_qualifier", "value" ) );
				return hits;
			}
		}

		/// <summary>
		/// Reports whether contains() can be used on table.column for this connection. It is false
		/// at once when there is no connection string or the provider's contains filter is not
		/// Oracle's, and otherwise uses the cached result of a one-time probe.
		/// </summary>
		private bool CanUseContainsClause( IQualaraDbConnection conn, String table, String column )
		{
			var localConnection = false;
			if ( conn == null )
			{
				conn = this.OpenConnection( true );
				localConnection = true;
			}
			try
			{
				var connectionString = conn.Db.ConnectionString;
				if ( connectionString == null || !( conn.Db.GetContainsFilter() is OracleSqlContainsBuilder ) )
				{
					// no connection string, or a provider without Oracle Text: no contains() support
					return false;
				}
				bool hasDrockSupport;
				ContainsClauseKey key = new ContainsClauseKey( connectionString, table, column );
				// The first lookup runs without the lock. The second, under the lock, stops two
				// threads from probing the same key at once.
				if ( !this.containsClauseSupport.TryGetValue( key, out hasDrockSupport ) )
				{
					lock (this.containsClauseLock)
					{
						if ( !this.containsClauseSupport.TryGetValue( key, out hasDrockSupport ) )
						{
							try
							{
								// The probe runs a contains() query for 'test' and reads at most
								// one row. Only the absence of an error matters, not whether a row
								// comes back.
								using ( var rs = conn.Db.SelectB( 1, "select 1 from " + table + " where contains(" + column + ", 'test') > 0" ) )
								{
									rs.NextRow();
								}
								hasDrockSupport = true;
							}
							catch ( Exception ex )
							{
								var message = ex.FullMessage().ToLowerInvariant();
								// DRG-10599 or "column is not indexed" means the column has no
								// text index, so the answer is cached as false. Any other error is
								// rethrown and nothing is cached, so the next call probes again.
								if ( message.Contains( "drg-10599" ) || message.Contains( "column is not indexed" ) )
								{
									hasDrockSupport = false;
								}
								else
								{
									throw;
								}
							}
						}
						// Copy-on-write: a new dictionary replaces the field, so lock-free readers
						// see either the old or the new complete map and never one being changed.
						var updated = new Dictionary<ContainsClauseKey, bool>( this.containsClauseSupport );
						updated[ key ] = hasDrockSupport;
						this.containsClauseSupport = updated;
					}
				}
				return hasDrockSupport;
			}
			finally
			{
				// Disposes only a connection opened here. A connection passed in by the caller
				// stays open.
				if ( localConnection )
				{
					conn.Dispose();
				}
			}
		}

		private readonly object containsClauseLock = new object();
		/// <summary>
		/// Cache key with value equality on the connection string and "table.column". Null parts
		/// hash as 0, and the hash multiplies the first part by 397 before the XOR.
		/// </summary>
		private struct ContainsClauseKey : IEquatable<ContainsClauseKey>
		{
			public readonly String ConnectionString;
			public readonly String TableColumn;

			public ContainsClauseKey( String connectionString, String table, String column )
			{
				this.ConnectionString = connectionString;
				// Joining with a dot means ("a.b", "c") and ("a", "b.c") give the same key.
				this.TableColumn = table + "." + column;
			}

			public bool Equals( ContainsClauseKey other )
			{
				return string.Equals( this.ConnectionString, other.ConnectionString ) && string.Equals( this.TableColumn, other.TableColumn );
			}

			public override bool Equals( object obj )
			{
				if ( ReferenceEquals( null, obj ) ) return false;
				return obj is ContainsClauseKey && this.Equals( (ContainsClauseKey)obj );
			}

			public override int GetHashCode()
			{
				unchecked
				{
					return ( ( this.ConnectionString != null ? this.ConnectionString.GetHashCode() : 0 ) * 397 ) ^ ( this.TableColumn != null ? this.TableColumn.GetHashCode() : 0 );
				}
			}
		}

		#endregion
		/// <summary>
		/// Replaced whole under containsClauseLock and never changed in place once published.
		/// </summary>
		private IDictionary<ContainsClauseKey, bool> containsClauseSupport = new Dictionary<ContainsClauseKey, bool>();

		/// <summary>
		/// Loads annotation hits on active Physical or Scaffold map sets for the given ids,
		/// optionally limited to one organism. A null id collection throws ArgumentNullException
		/// and an empty one throws ArgumentException.
		/// </summary>
		private List<AnnotSearchHit> SearchById( ICollection<NumId> annotIds, NumId? organismId )
		{
			if ( annotIds == null )
			{
				throw new ArgumentNullException( "annotIds" );
			}
			if ( annotIds.Count == 0 )
			{
				throw new ArgumentException( "Array is empty", "annotIds" );
			}

			var annotHits = new List<AnnotSearchHit>();
			using ( var conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				// Chooses how annotations join tracks: by ga.track_id when supported, else by
				// matching ga.method to the track method.
				var useTrackId = AnnotDb.CanLoadByTrackId( conn.Db );

				string Sql = @"select ms.organism_id, ga.method, ga.annot_id, mm.map_set_id, mm.map_id, ga.annot_start as start_pos, ga.annot_end as end_pos, mm.map_name, abs(mm.end_pos - mm.start_pos + 1) as map_length, ms.display_name, " + ( useTrackId ? "ga.track_id " : "t.track_id " ) + @"from map_set ms
  inner join mk_map mm on mm.map_set_id = ms.map_set_id
  inner join track t on t.map_id = mm.map_id
  inner join genome_dna_vw gdv on gdv.genome_dna_id=mm.genome_dna_id
  inner join gdna_annot ga on ga.genome_dna_id = gdv.genome_dna_id
where ms.map_type in ('Physical', 'Scaffold') and ms.is_active = 1 and t.track_type = '" + TrackType.ANNOT_TRACK + "' and " + ( useTrackId ? "ga.track_id = t.track_id " : "ga.method = t.method " ) + @"
  and ga.annot_id in (:annotIds<list(numid)>)";
				// Each batch from SplitInClause runs as its own query, and the hits from all
				// batches are concatenated.
				var sqlIds = QueryUtils.SplitInClause( annotIds );
				foreach ( var ids in sqlIds )
				{
					var vars = new List<object>() {
						"annotIds", ids
					};
					// Starts every batch from the base SQL so the organism filter is added only
					// once per query.
					string sql = Sql;
					if ( organismId != null )
					{
						sql += "and ms.organism_id = :organismId";
						vars.Add( "organismId" );
						vars.Add( organismId.Value );
					}

					using ( var rsAnnots = QualaraDbHelper.SelectB( conn.Db, sql, vars.ToArray() ) )
					{
						annotHits.AddRange( from QualaraResultSet rs in rsAnnots select AnnotationSearchDb.CreateAnnotSearchHit( rs, false ) );
					}
				}
			}

			return annotHits;
		}

		/// <summary>
		/// Runs one id query built by MarkerSearchDb, without batching, and converts each row into
		/// a search result.
		/// </summary>
		private SearchResultBindingList GetSearchResult( IEnumerable<NumId> ids, MarkerSearchQuery options )
		{
			var query = MarkerSearchDb.CreateQueryById( ids, options, true );

			SearchResultBindingList results = new SearchResultBindingList();
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				using ( var resultSet = QualaraDbHelper.SelectB( conn.Db, query.BuildSql(), query.BuildBindVars() ) )
				{
					foreach ( QualaraResultSet rs in resultSet )
					{
						results.Add( MarkerSearchDb.CreateSearchResult( rs ) );
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Opens a connection for this call only and passes the filters through to MapSearchDb.
		/// </summary>
		public List<MapGridViewItem> SearchMaps( string mapSetName, string mapSetAccession, string mapName, NumId? mapSetId, bool exactMatch )
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				return MapSearchDb.SearchMaps( conn, mapSetName, mapSetAccession, mapName, mapSetId, exactMatch );
			}
		}

		public List<MapGridViewItem> SearchMapsById( NumId id, SearchTopic searchBy )
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				return MapSearchDb.SearchMaps( conn, id, searchBy );
			}
		}

		private List<MapGridViewItem> SearchMapsByMapSet( string mapSetKeywords, string mapName = null )
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				return MapSearchDb.SearchMapsByMapSet( conn, mapSetKeywords, mapName );
			}
		}

		private List<MapGridViewItem> SearchMapsByMapSet( string[] mapSetKeywords, string mapName = null )
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				return MapSearchDb.SearchMapsByMapSet( conn, mapSetKeywords, mapName );
			}
		}

		private MappingSearchHit GetMapping( NumId id )
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				return MarkerSearchDb.GetMapping( conn, id );
			}
		}

		/// <summary>
		/// Runs the keyword QTL search with no cancellation status. Cast throws if any returned hit
		/// is not a QtlSearchHit.
		/// </summary>
		private List<QtlSearchHit> GetQtlSearchResult( MarkerSearchQuery searchQuery )
		{
			return CombinedSearch<MarkerSearchQuery, MarkerSearchHit>.SearchByKeywords(
				this.QualaraDbFactory,
				searchQuery,
				QtlSearchDb.CreateQueryById,
				QtlSearchDb.CreateQueryByKeywords,
				QtlSearchDb.BuildSearchHitList,
				() => QueryUtils.ResolveSqlContainsFilter( this.QualaraDbFactory.ProviderName ),
				null ).Cast<QtlSearchHit>().ToList();
		}

		private List<QtlSearchHit> SearchById( IEnumerable<NumId> ids, MarkerSearchQuery markerQuery )
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				var hits = QtlSearchDb.SearchById( conn, ids, markerQuery );
				return hits;
			}
		}

		#endregion

		#region Base Class Overrides

		#region Execute()

		/// <summary>
		/// Builds a SearchResult that starts as failed, validates the query, runs the handler for
		/// its subject/topic pair under performance tracking, and sets Success when hits are
		/// non-null.
		/// </summary>
		SearchResult Execute( SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS )
		{
			try
			{
				SearchResult result = new SearchResult
				{
					Query = query,
					Success = false
				};

				SearchPair key = new SearchPair( query.Subject, query.Topic );

				// A cancelled task gets null, not a SearchResult.
				if ( status != null && status.IsCancelled() ) return null;

				if ( SearchUtils.Validate( query ) )
				{
					query.IsValid = true;

					SearchHandler handler;

					// A missing handler throws. The outer catch logs the exception and rethrows it
					// to the caller.
					if ( !SearchHandlers.TryGetValue( key, out handler ) )
					{
						throw new QualaraException( string.Format( "No search handlder for {0}.{1}", key.Subject, key.Topic ) );
					}

					using ( SessionLogger.TrackPerformance( this.Logger, "SearchManager.Execute", query.ToString() ) )
					{
						try
						{
							// Exceptions from the handler are logged and returned as a failed
							// result instead of thrown.
							result.Hits = handler.Search( query, status );
						}
						catch ( Exception ex )
						{
							SessionLogger.LogExceptionAsync( this.Logger, ex );
							result.Fail( ex.Message, ex );
							return result;
						}
					}

					// An empty list counts as success. Only null hits mean failure.
					result.Success = result.Hits != null;
				}
				else
				{
					result.Success = false;
				}

				return result;
			}
			catch ( Exception ex )
			{
				SessionLogger.LogExceptionAsync( this.Logger, ex );
				throw;
			}
		}

		#endregion

		#region UpdateQuery()

		/// <summary>
		/// Returns the query's MapSetId if set. Otherwise it matches lower-cased name and/or
		/// accession, and returns INVALID_ID when neither is given or no row matches. For example,
		/// name "Foo" and accession "AB1" give "...where lower(display_name) = :mapSetName and
		/// lower(accession_no) = :accession" bound to "foo" and "ab1", and the first row's id is
		/// returned.
		/// </summary>
		public static NumId GetMapSetId( QualaraDb db, SearchQuery query )
		{
			if ( query.MapSetId.HasValue )
			{
				return query.MapSetId.Value;
			}

			StringBuilder select = new StringBuilder( "select map_set_id from map_set where" );
			List<String> vars = new List<string>();
			if ( !string.IsNullOrEmpty( query.MapSetName ) )
			{
				select.Append( " lower(display_name) = :mapSetName" );
				vars.Add( "mapSetName" );
				vars.Add( query.MapSetName.ToLowerInvariant() );
			}
			if ( !string.IsNullOrEmpty( query.MapSetAccession ) )
			{
				if ( vars.Any() )
				{
					select.Append( " and" );
				}
				select.Append( " lower(accession_no) = :accession" );
				vars.Add( "accession" );
				vars.Add( query.MapSetAccession.ToLowerInvariant() );
			}
			// With no filters the SQL would end in a bare "where", so no query runs.
			if ( vars.Any() )
			{
				using ( var rs = QualaraDbHelper.SelectB( db, select.ToString(), vars.ToArray() ) )
				{
					if ( rs.NextRow() )
					{
						return rs.GetNumId( 0 );
					}
				}
			}

			return NumId.INVALID_ID;
		}

		/// <summary>
		/// Returns the explicit OrganismId. Otherwise it looks up the organism by its trimmed,
		/// lower-cased name and returns INVALID_ID when nothing is found.
		/// </summary>
		public static NumId GetOrganismId( QualaraDb db, SearchQuery query )
		{
			if ( query.OrganismId.HasValue )
			{
				return query.OrganismId.Value;
			}

			if ( !string.IsNullOrEmpty( query.OrganismName ) )
			{
				using ( var rs = QualaraDbHelper.SelectB( db, "select id from organism where lower(name) = :orgName", "orgName", query.OrganismName.Trim().ToLowerInvariant() ) )
				{
					if ( rs.NextRow() )
					{
						return rs.GetNumId( 0 );
					}
				}
			}

			return NumId.INVALID_ID;
		}

		#endregion

		#region ExecuteSearch()

		/// <summary>
		/// For KEYWORD queries, adds every strictly integer keyword as an id and keeps all
		/// keywords. For example, "123", "abc" and " 45 " add ids 123 and 45. Ids are appended, not
		/// cleared, so running the same query again duplicates them. KeywordsArray must not be null
		/// here.
		/// </summary>
		SearchResult ExecuteIdThenKeyword( SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS )
		{
			if ( status != null && status.IsCancelled() ) return null;

			if ( query.Topic == SearchTopic.KEYWORD )
			{
				if ( query.Ids == null )
				{
					query.Ids = new List<NumId>();
				}

				foreach ( string keyword in query.KeywordsArray )
				{
					String trimmedKeyword = keyword.Trim();
					if ( !trimmedKeyword.IsIntegerStrict() ) continue;

					NumId id;
					if ( !NumId.TryParse( trimmedKeyword, out id ) ) continue;

					query.Ids.Add( id );
				}
			}

			return this.Execute( query, status, maxHits );
		}

		/// <summary>
		/// Collects integer keyword ids first when IdThenKeywords is set. Otherwise it executes the
		/// query unchanged.
		/// </summary>
		public SearchResult ExecuteSearch( SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS, bool stopOnNoResults = true )
		{
			if ( query.IdThenKeywords )
			{
				return this.ExecuteIdThenKeyword( query, status, maxHits );
			}
			else
			{
				return this.Execute( query, status, maxHits );
			}
		}

		#endregion

		#region GetGdnaInterval()

		/// <summary>
		/// Reads the interval for one genome DNA id on its own connection.
		/// </summary>
		public Interval GetGdnaInterval( NumId gdnaId )
		{
			Interval gdnaInterval;
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				gdnaInterval = MapSearchDb.GetGdnaInterval( conn, gdnaId );
			}
			return gdnaInterval;
		}

		#endregion

		#region GetMapOptions()

		public IList<QtlMapInfo> GetQtlMapOptions()
		{
			using ( IQualaraDbConnection conn = this.QualaraDbFactory.OpenConnection( false ) )
			{
				return QtlSearchDb.GetQtlMapOptions( conn );
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Returns false for every query.
		/// </summary>
		public bool RequiresMapSetId( SearchQuery query )
		{
			return false;
		}
	}
}
