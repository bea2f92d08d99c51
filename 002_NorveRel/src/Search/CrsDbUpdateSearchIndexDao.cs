/*
 * Rebuilds a search index from database queries, one index type at a time. UpdateIndex gets the
 * index from SearchIndexManager. In overwrite mode it first deletes either the whole index or the
 * requested map sets, then dispatches to one Update...Index method per index type. Each of those
 * builds an SQL select, narrows it to the requested map sets with InsertToSQLMapSetsWhere, and
 * passes it to ProcessingUpdateIndex with a callback that fills the type-specific fields of each
 * row. ProcessingUpdateIndex streams the cursor, fills the shared base fields, and adds items to
 * the index in batches while reporting progress to an optional cancellable task. Annotation
 * qualifier rows also consult organism configuration through a PropertyStore that is built on
 * first use.
 */
using Qualara.Db;
using NorveRel.Common;
using NorveRel.DataStore;
using NorveRel.Qualifier;
using NorveRel.Search.SearchIndex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static NorveRel.CommonModels.Maps;
using System.Diagnostics;
using Qualara.Threading;

namespace NorveRel.Search
{
   /// <summary>
   /// Reads through connections opened by the CrsDbDao base and writes through SearchIndexManager,
   /// which UpdateIndex dereferences without a null check, so it must be set before any update.
   /// </summary>
   public class CrsDbUpdateSearchIndexDao : CrsDbDao
    {
      /// <summary>
      /// Minimum gap between progress reports; a report is sent only after a batch flush that comes
      /// more than one second after the previous report.
      /// </summary>
      private const int PROGRESS_UPDATE_DELAY_MILLISECONDS = 1000;
      /// <summary>
      /// One instance serves both the debug random text and the debug qualifier values, so
      /// consecutive calls give different values.
      /// </summary>
      private Random random = new Random();
      private string _randomText;
      /// <summary>
      /// Built on first use by InitPropertyStore and reused for every later configuration lookup of
      /// this instance.
      /// </summary>
      private PropertyStore propertyStore;

      /// <summary>
      /// Number of items collected before they are passed to AddDocuments in one call; a final
      /// partial batch is flushed after the cursor ends.
      /// </summary>
      const int UPDATE_PORTION_LENGTH = 1000;
      public ISearchIndexManager SearchIndexManager { get; set; }

      /// <summary>
      /// Built once, on first read, as a 10000-character string of characters with codes 65 through
      /// 121 (Random.Next excludes the upper bound); it only feeds the debug scrambling of
      /// qualifier values.
      /// </summary>
      private string randomText
      {
         get
         {
            if (_randomText == null)
            {
               StringBuilder sb = new StringBuilder();
               for( int i=0; i<10000; i++)
               {
                  sb.Append( (char)random.Next(65,122));
               }

               _randomText = sb.ToString();
            }
            return _randomText;
         }
      }
      /// <summary>
      /// When true, annotation qualifier values are replaced with random text of the same length
      /// before indexing.
      /// </summary>
      public bool DEBUGRandomQualValues { get; set; }

      /// <summary>
      /// Debug - if non 0, then the map_set_id in index will be replaced by this value
      /// </summary>
      public long DEBUGRemapMapSetId { get; set; }
      private const int FETCH_SIZE_BY_UPDATE = 4194304;
      
      /// <param name="mapSets">List of MapSet IDs or AccessionNumbers to be updated. Sets can be aded to the index or deleted (if UpdateMode is 'overwrite' (default) then all sets are deleted first))</param>
      public UpdateSearchIndexResult UpdateIndex( SearchIndexType indexType, IList<string> mapSets, ICollection<string> qualifiers, 
                                                         UpdateMode updateMode, ICancellableTask cancellableTask = null)
      {
         // Returned as is only by the directory checks below; a completed dispatch replaces it
         // with the chosen method's result, and an index type not handled by the switch returns it
         // unchanged.
         UpdateSearchIndexResult result = new UpdateSearchIndexResult();

         ISearchIndex searchIndex;
         try
         {
            searchIndex = SearchIndexManager.GetSearchIndex(indexType);

            if (searchIndex == null)
            {
               result.Fail("Error in the search index directory (subfolders missing?). Please manually remove the directory, the subfolders will be automatically added in the next run");
               return result;
            }

            // Overwrite removes old documents before adding: with no map sets the whole index is
            // emptied, otherwise only the listed map sets are deleted. Other modes add without
            // deleting anything.
            if (updateMode == UpdateMode.OVERWRITE)
            {
               if (mapSets == null || mapSets.Count == 0)
               {
                  searchIndex.DeleteAll();
               }
               else
               {
                  // With a debug remap all documents are written under DEBUGRemapMapSetId, so only
                  // that id is deleted instead of the requested ones.
                  if (DEBUGRemapMapSetId != 0)
                  {
                     // DEBUG, do not delete the not-existing data !!!
                     searchIndex.DeleteMapSets(new string[] { DEBUGRemapMapSetId.ToString() });
                  }
                  else
                     searchIndex.DeleteMapSets(mapSets);
               }
            }
         }
         catch (Exception ex)
         {
            result.Fail("Index directory error", ex);
            return result;
         }

         // Set after any deletion and before the first AddDocuments call, so every batch is added
         // under the requested mode.
         searchIndex.UpdateMode = updateMode;

         try
         {
            // Each case builds its own query and item type; only the qualifier variants receive
            // the qualifier filter.
            switch (indexType)
            {
               case SearchIndexType.MARKER:
                  result = UpdateMarkerIndex(searchIndex, mapSets, cancellableTask);
                  break;
               case SearchIndexType.MARKER_QUALIFIER:
                  result = UpdateMarkerQualifiersIndex(searchIndex, mapSets, qualifiers, cancellableTask);
                  break;
               case SearchIndexType.ANNOTATION:
                  result = UpdateAnnotationIndex(searchIndex, mapSets, cancellableTask);
                  break;
               case SearchIndexType.ANNOTATION_QUALIFIER:
                  result = UpdateAnnotationQualifiersIndex(searchIndex, mapSets, qualifiers, cancellableTask);
                  break;
               case SearchIndexType.QTL:
                  result = UpdateQTLIndex(searchIndex, mapSets, cancellableTask);
                  break;
               case SearchIndexType.QTL_QUALIFIER:
                  result = UpdateQTLQualifiersIndex(searchIndex, mapSets, qualifiers, cancellableTask);
                  break;
            }
         }
         catch (Exception ex)
         {
            // Any exception from querying or adding documents becomes a failed result instead of
            // propagating to the caller.
            result.Fail("Update error", ex);
            return result;
          }
         return result;
      }


      /// <summary>
      /// Returns true when no filter is given, or when either the row's qualifier name or the item
      /// Name already set from display_name is in the filter. Example: filter {"gene"} with
      /// qual_name "note" and display name "Note" gives false; qual_name "gene" gives true.
      /// </summary>
      private bool IsValidQualifierName( BaseIndexItem item, string qualName, ICollection<string> qualifiers )
      {
         if (qualifiers != null && qualifiers.Count > 0)
         {   
            // only selected qualifiers
            if ((qualName == null || !qualifiers.Contains(qualName)) &&
                (item.Name == null || !qualifiers.Contains(item.Name)))
               return false;
         }
         return true;
      }

      private UpdateSearchIndexResult UpdateMarkerIndex( ISearchIndex searchIndex, IList<string> mapSets, ICancellableTask cancellableTask = null )
      {
         // Captured by the callback below, so it persists across rows: it holds the names
         // collected for the current marker mapping and is cleared when a new mapping starts.
         HashSet<string> nameVariants = new HashSet<string>();

         // Left joins keep markers without mappings; their map set columns are null and the NVL
         // lets the active check pass, though an inserted map set condition excludes them. The
         // order by is what the alias merging in the callback relies on.
         string sql = InsertToSQLMapSetsWhere(@"
select
   mr.marker_id as item_id
   , NVL(mm.display_name, mr.primary_name) as display_name
   , mr.description
   , mr.marker_type
   , mn.display_name as allias_name
   , ms.map_type
   , ms.map_set_id

   , m.map_id
   , o.name as organism_name
   , t.track_id
   , t.track_name
   , t.track_type
   , m.map_name
   , mm.map_start_pos
   , mm.map_end_pos
   , ms.distance_unit
   , mm.score
   , ms.display_name as map_set_name
   , abs(m.start_pos - m.end_pos + 1) as map_length
   , mm.mapping_id
   , m.order_no as m_order_no

from marker mr
      left join mk_mapping mm on (mm.marker_id = mr.marker_id)
      left join track t on (t.track_id = mm.track_id)
      left join mk_map m on (m.map_id = t.map_id)
      left join map_set ms on (ms.map_set_id = m.map_set_id)
      left join organism o on (o.id = ms.organism_id)
      left join marker_name mn on (mn.marker_id = mr.marker_id)
where NVL(ms.is_active, 1) = 1 order by mr.marker_id, ms.map_set_id, mm.mapping_id",
                                             mapSets);

         return ProcessingUpdateIndex<MarkerIndexItem>(sql, searchIndex, cancellableTask, (BaseIndexItem indexItem, QualaraResultSet cursor, List<BaseIndexItem> listIndexItems) =>
         {
            MarkerIndexItem markerItem = indexItem as MarkerIndexItem;
            if (markerItem == null) return false;

            if (!cursor.IsDBNull("marker_type"))
               markerItem.MarkerType = cursor.GetString("marker_type");

            // Read before the comparison with the last queued item, which needs the mapping id.
            markerItem.MappingId = cursor.GetNumIdNullable("mapping_id");

            bool sameRowAsLast = false;
            // The marker query is ordered by marker, map set and mapping, and the marker_name join
            // repeats a mapping row once per alias. A row with the same item, map set and mapping as
            // the last queued item is an alias row. Its names are merged into that item instead of
            // adding a new document.
            if (listIndexItems.Count > 0)
            {
               // Only items that passed every check are in the list, so the comparison is always
               // against the last accepted item.
               MarkerIndexItem lastItem = listIndexItems[listIndexItems.Count - 1] as MarkerIndexItem;
               if (lastItem.ItemId == markerItem.ItemId &&
                   lastItem.MapSetId == markerItem.MapSetId &&
                   lastItem.MappingId == markerItem.MappingId)
               {
                  // This is the same row as the last one, when adding an alias name
                  sameRowAsLast = true; // we can add names to the existing searchIndexRow
               }
            }

            if (!sameRowAsLast)
               nameVariants.Clear();

            if (!cursor.IsDBNull("display_name"))
               nameVariants.Add(cursor.GetString("display_name"));

            if (!cursor.IsDBNull("allias_name"))
               nameVariants.Add(cursor.GetString("allias_name"));

            // Rows with neither a display name nor an alias are dropped.
            if (nameVariants.Count == 0)
               return false; // based on config the marker must have at least the primary name, no need to trace the error

            // Example: marker 5, mapping 7, alias rows A and B with display name M5. The first row
            // gets Name "M5 A" and is queued; the second has the same ids, adds B to the set, and
            // rewrites the queued item's Name to the space-joined set of M5, A and B.
            markerItem.Name = string.Join(" ", nameVariants);

            if (sameRowAsLast)
            {
               // silently change the name of the last item
               listIndexItems[listIndexItems.Count - 1].Name = markerItem.Name;
               // Returning false keeps the alias row from becoming a second document.
               return false;
            }

            // Only a new item gets the map, track and position fields; alias rows repeat the same
            // values.
            FillMarkerProperties(markerItem, cursor);

            return true;
         });
      }

      private UpdateSearchIndexResult UpdateMarkerQualifiersIndex(ISearchIndex searchIndex, IList<string> mapSets,
                                                                 ICollection<string> qualifiers, ICancellableTask cancellableTask = null)
      {
         // Joins the qualifier display table for the display name; the mapping joins link each
         // qualifier to its marker's map sets, so a marker with several mappings yields one row
         // per mapping.
         string sql = @"
select
	mq.qualifier_id as item_id
	, mq.marker_id as parent_id
	, mq.qual_value
	, mq.qual_name
	, mqn.display_name
	, ms.map_set_id
	, ms.map_type
	, null as description
from marker_qualifier mq 
" +
     QualifierDb.JoinQualifierDisplay("mq.qual_name", QualifierTables.MARKER_QUALIFIER, "mqn", true) +
      @"
      left join mk_mapping mm on (mm.marker_id = mq.marker_id) 
      left join track tr on (tr.track_id = mm.track_id)
      left join mk_map mm2 on (mm2.map_id = tr.map_id)
      left join map_set ms on (ms.map_set_id = mm2.map_set_id)
where (ms.is_active is null or ms.is_active = 1)";

         // Narrows the query to the requested map sets; with none given the query is used
         // unchanged.
         string whereSql = InsertToSQLMapSetsWhere(sql, mapSets);

         return ProcessingUpdateIndex<QualifierIndexItem>(whereSql, searchIndex, cancellableTask, (BaseIndexItem indexItem, QualaraResultSet cursor, List<BaseIndexItem> listIndexItems) =>
         {
            QualifierIndexItem qualifierItem = indexItem as QualifierIndexItem;
            if (qualifierItem == null) return false;

            // Rows without a valid parent marker are dropped.
            if (!cursor.IsDBNull("parent_id"))
               qualifierItem.ParentId = cursor.GetNumId("parent_id");

            if (!qualifierItem.ParentId.IsValid)
               return false;

            // Applies the caller's qualifier filter after the parent check.
            if (!IsValidQualifierName( indexItem, cursor.GetString("qual_name"), qualifiers)) return false;

            qualifierItem.Value = cursor.GetString("qual_value");

            return true;
         });
      }


      private UpdateSearchIndexResult UpdateQTLIndex( ISearchIndex searchIndex, IList<string> mapSets,
                                                     ICancellableTask cancellableTask = null )
      {
         // Trait synonyms and mappings are left-joined, so a QTL with several of either yields one
         // row per combination, and each row becomes its own document.
         string sql = InsertToSQLMapSetsWhere(@"
select   
	o.name as organism_name
	, ms.display_name as map_set_name
	, t.map_id
	, t.track_id
	, t.track_name
	, t.track_type
	, ms.map_set_id
	, ms.map_type
	, m.map_name
	, mm.map_start_pos
	, mm.map_end_pos
	, ms.distance_unit
	, q.qtl_id as item_id
   , q.description
   , q.accession_no
	, mm.mapping_id
	, mm.score
	, q.qtl_name as display_name
   , trt.display_name as trait_term_name
   , ts.display_name as trait_term_synonym
	, s.study_name
	, abs(m.start_pos - m.end_pos + 1) as map_length
from qtl q
	left join mk_mapping mm on q.qtl_id = mm.qtl_id
	left join track t on mm.track_id = t.track_id
	left join mk_map m on t.map_id = m.map_id
	left join map_set ms on ms.map_set_id = m.map_set_id
	left join organism o on o.id = ms.organism_id
	left join trait_term trt on q.term_id = trt.term_id
	left join term_synonym ts on ts.term_id = trt.term_id
	left join study s on q.study_id = s.study_id
where NVL(ms.is_active, 1) = 1",
                                             mapSets);

         return ProcessingUpdateIndex<QtlIndexItem>(sql, searchIndex, cancellableTask, (BaseIndexItem indexItem, QualaraResultSet cursor, List<BaseIndexItem> listIndexItems) =>
         {
            QtlIndexItem qtlItem = indexItem as QtlIndexItem;
            if (qtlItem == null) return false;

            // Built fresh for each row, unlike the marker callback, so names are not merged across
            // rows; duplicates within a row, such as a trait name equal to its synonym, collapse
            // into one.
            HashSet<string> names = new HashSet<string>();
            if (!cursor.IsDBNull("display_name"))
               names.Add(cursor.GetString("display_name"));

            if (!cursor.IsDBNull("accession_no"))
               names.Add(cursor.GetString("accession_no"));

            if (!cursor.IsDBNull("trait_term_name"))
               names.Add(cursor.GetString("trait_term_name"));

            if (!cursor.IsDBNull("trait_term_synonym"))
               names.Add(cursor.GetString("trait_term_synonym"));

            // Replaces the display_name set by FillBaseProperties with all collected names joined
            // by spaces; with none present the Name is an empty string.
            indexItem.Name = string.Join(" ", names);

            // experiment name - "study"
            qtlItem.StudyName = cursor.GetString("study_name");
            qtlItem.TraitName = cursor.GetString("trait_term_name");

            // QtlIndexItem is accepted where a MarkerIndexItem is expected, so it gets the same
            // map, track and position fields; DisplayName is taken from the QTL name column.
            FillMarkerProperties(qtlItem, cursor);

            return true;
         });
      }

      private UpdateSearchIndexResult UpdateQTLQualifiersIndex( ISearchIndex searchIndex, IList<string> mapSets, 
                                                               ICollection<string> qualifiers, ICancellableTask cancellableTask = null)
      {
         // Selects m.map_set_id rather than ms.map_set_id; both come from the same join, and the
         // inserted map set condition refers to ms.
         string sql = @"
select
   qq.qualifier_id as item_id
   , qq.qtl_id as parent_id
   , qq.qual_value
   , qq.qual_name
   , qqn.display_name
   , m.map_set_id
   , ms.map_type
   , null as description
from qtl_qualifier qq 
" + QualifierDb.JoinQualifierDisplay("qq.qual_name", QualifierTables.QTL_QUALIFIER, "qqn", true) +
      @"
      left join mk_mapping mm on qq.qtl_id = mm.qtl_id
      left join track t on mm.track_id = t.track_id
      left join mk_map m on t.map_id = m.map_id
      left join map_set ms on ms.map_set_id = m.map_set_id
where NVL(ms.is_active, 1) = 1";


         string whereSql = InsertToSQLMapSetsWhere(sql, mapSets);

         return ProcessingUpdateIndex<QualifierIndexItem>(whereSql, searchIndex, cancellableTask, (BaseIndexItem indexItem, QualaraResultSet cursor, List<BaseIndexItem> listIndexItems) =>
         {
            QualifierIndexItem qualifierItem = indexItem as QualifierIndexItem;
            if (qualifierItem == null) return false;

            // The name filter runs before the parent check here, the reverse of the marker
            // qualifier callback; since the filter does not read ParentId, both orders reject the
            // same rows.
            if (!IsValidQualifierName(indexItem, cursor.GetString("qual_name"), qualifiers)) return false;

            if (!cursor.IsDBNull("parent_id"))
               qualifierItem.ParentId = cursor.GetNumId("parent_id");

            if (!qualifierItem.ParentId.IsValid)
               return false;

            qualifierItem.Value = cursor.GetString("qual_value");

            return true;
         });
      }


      private UpdateSearchIndexResult UpdateAnnotationIndex(ISearchIndex searchIndex, IList<string> mapSets, ICancellableTask cancellableTask = null )
      {
         // Inner joins keep only annotations on active map sets whose map has an annotation track
         // with the same method and whose genome DNA matches the map; distinct collapses rows
         // repeated by several such tracks.
         string sql = InsertToSQLMapSetsWhere(@"
select 
	distinct ms.organism_id
	, ga.method
	, ga.annot_id as item_id
	, ms.map_set_id
	, ms.map_type
	, ms.display_name as map_set_name
	, mm.map_id
	, ga.annot_start as start_pos
	, ga.annot_end as end_pos
	, mm.map_name
	, ms.display_name
	, null as description
	, ga.track_id
from 
   map_set ms
	,  mk_map mm
	,  track t
	,  gdna_annot ga
where 
	ms.is_active = 1 and 
	t.track_type = 'ANNOT_TRACK' and 
	ga.method = t.method and 
	mm.map_set_id = ms.map_set_id and 
	t.map_id = mm.map_id and 
	ga.genome_dna_id = mm.genome_dna_id",
                                             mapSets);

         // Every row that passed the base checks is accepted; Start and End come from the
         // annotation coordinates, not from a mapping.
         return ProcessingUpdateIndex<AnnotIndexItem>(sql, searchIndex, cancellableTask, (BaseIndexItem indexItem, QualaraResultSet cursor, List<BaseIndexItem> listIndexItems) =>
         {
            AnnotIndexItem annotItem = indexItem as AnnotIndexItem;
            if (annotItem != null)
            {
               annotItem.MapSetName = cursor.GetString("map_set_name");
               annotItem.MapName = cursor.GetString("map_name");
               annotItem.Method = cursor.GetString("method");
               annotItem.Start = cursor.GetInt32Nullable("start_pos");
               annotItem.End = cursor.GetInt32Nullable("end_pos");
               annotItem.OrganismId = cursor.GetNumIdNullable("organism_id");
               annotItem.MapId = cursor.GetNumIdNullable("map_id");
               annotItem.TrackId = cursor.GetNumIdNullable("track_id");
            }
            return true;
         });
      }

      private UpdateSearchIndexResult UpdateAnnotationQualifiersIndex( ISearchIndex searchIndex, IList<string> mapSets, 
                                                                      ICollection<string> qualifiers, ICancellableTask cancellableTask = null)
      {
         // One row per annotation qualifier: item_id is the annotation id and display_name is the
         // qualifier name, so the base fill sets ItemId to the annotation and Name to the
         // qualifier.
         string sql = InsertToSQLMapSetsWhere(@"
select 
   distinct ms.organism_id
   -- , ga.method
   -- , ga.annot_id as parent_id
   , ms.map_set_id
   , ms.map_type
   -- , mm.map_id
   -- , mm.map_name
   -- , ms.display_name
   , gaq.qualifier as display_name
   , gaq.value as qual_value
   , null as description
   , ga.annot_id as item_id
from 
   map_set ms
   , mk_map mm
   , track t
   , gdna_annot ga
   , genbank_annot_qualifier gaq
where 
   ms.is_active = 1 and 
   t.track_type = 'ANNOT_TRACK' and 
   ga.method = t.method and 
   mm.map_set_id = ms.map_set_id and 
   t.map_id = mm.map_id and 
   ga.genome_dna_id = mm.genome_dna_id and
   gaq.annot_id = ga.annot_id
",
                                             mapSets);

         return ProcessingUpdateIndex<AnnotationQualifierIndexItem>(sql, searchIndex, cancellableTask, (BaseIndexItem indexItem, QualaraResultSet cursor, List<BaseIndexItem> listIndexItems) =>
         {
            AnnotationQualifierIndexItem qualifierItem = indexItem as AnnotationQualifierIndexItem;
            if (qualifierItem == null) return false;

            // display_name holds the qualifier name here, so the filter compares the same value in
            // both of its checks.
            if (!IsValidQualifierName(indexItem, cursor.GetString("display_name"), qualifiers)) return false;

            // The parent is the annotation itself, read from the same column as ItemId.
            qualifierItem.ParentId = cursor.GetNumId("item_id");

            // Name is the qualifier name set from display_name by FillBaseProperties; without it
            // no configuration lookup is made.
            string qualName = qualifierItem.Name;
            if (qualName != null)
            {
               NumId? organismId = cursor.GetNumIdNullable("organism_id");
               // Both flags look up the ANNOTATION_SEARCH configuration for this map set and
               // organism, with no genome version.
               qualifierItem.IsFunction = this.QualifierIsFunctionInAnnotation(qualName, qualifierItem.MapSetId, null, organismId);
               qualifierItem.IsName = this.QualifierIsGeneNameInAnnotation(qualName, qualifierItem.MapSetId, null, organismId);

               qualifierItem.Value = cursor.GetString("qual_value");
               if (DEBUGRandomQualValues && !string.IsNullOrEmpty(qualifierItem.Value))
               {
                  // Picks a start so that a substring of the value's length fits inside
                  // randomText, keeping the value length unchanged.
                  int randomStartPos = random.Next(this.randomText.Length - qualifierItem.Value.Length);
                  qualifierItem.Value = this.randomText.Substring(randomStartPos, qualifierItem.Value.Length);
               }


               // fills in the description (qualifier label defined in DB config) as another words --> to the Name
               List<string> extraWords = CollectQualifierWordsFromQualifierLink(qualName, qualifierItem.MapSetId, null, organismId);
               // Example: labels "Product" and "Protein" for qualifier "product" give Name
               // "Product Protein product"; the qualifier name stays last.
               if (extraWords.Count > 0)
               {
                  // we actually prefer to change the Name to mask that the search is specific to the Qualifier Link word
                  extraWords.Add(indexItem.Name);
                  indexItem.Name = string.Join(" ", extraWords.ToArray());
               }
            }

            return true;
         });
      }


      /// <summary>
      /// Executes the count(*) from the SELECT query given as parameter.
      /// </summary>
      private int GetAllRecordsCount(string sqlString)
      {
         // Stays -1 when the query has no "from" or the count is null; ProcessingUpdateIndex uses
         // the value as TotalItems.
         int allRecordsCount = -1;

         // Replaces everything before the first lowercase "from" with a count select. Example:
         // "select a from t where x order by y" becomes "select count(*) as num from t where x ".
         // Order by is found case-insensitively, group by only in lowercase.
         int start = sqlString.IndexOf("from");
         if (start >= 0)
         {
            string sqlFromString = "select count(*) as num " + sqlString.Substring(start);

            int orderStart = sqlFromString.IndexOf("order by", StringComparison.InvariantCultureIgnoreCase);
            if (orderStart > 0)
            {
               sqlFromString = sqlFromString.Substring(0, orderStart);
            }

            int groupStart = sqlFromString.IndexOf("group by");
            if (groupStart > 0)
            {
               sqlFromString = sqlFromString.Substring(0, groupStart);
            }
            // Opens its own connection, separate from the one later used to stream the rows.
            using( IQualaraDbConnection conn = OpenConnection(true))
            using (var cursor = conn.Db.SelectB(sqlFromString))
            {
               while (cursor.MoveNext())
               {
                  if (!cursor.IsDBNull("num"))
                     allRecordsCount = cursor.GetInt32("num");
               }
            }
         }

         return allRecordsCount;
      }

      /// <summary>
      /// Example: ["12", "AB*"] gives " (ms.map_set_id in (12) or ms.accession_no like 'AB%') ",
      /// inserted right after the first "where" and followed by " and", so the query's own
      /// condition still applies. An empty or null list returns the query unchanged.
      /// </summary>
      private string InsertToSQLMapSetsWhere(string sqlString, IList<string> mapSets)
      {
         string retVal = sqlString;
         if (mapSets != null && mapSets.Count > 0)
         {
            var retIds = new List<long>();
            var retAccesNos = new List<string>();
            foreach (var id in mapSets)
            {
               long pId;
               // Entries that parse as long are treated as map set ids; all others are accession
               // numbers, with single quotes doubled for the SQL literal.
               if (long.TryParse(id, out pId))
                  retIds.Add(pId);
               else
                  retAccesNos.Add("'" + (id == null ? null : id.Replace("'", "''")) + "'");
            }

            StringBuilder sb = new StringBuilder();
            if (retIds.Count > 0)
            {
               sb.Append("ms.map_set_id in (" + string.Join(",", retIds) + ")");
            }
            if (retAccesNos.Count > 0)
            {
               foreach (string accessNoCrit in retAccesNos)
               {
                  if (sb.Length > 0)
                     sb.Append(" or ");
                  // A star becomes the SQL wildcard %, so "AB*" matches any accession number
                  // starting with AB.
                  sb.Append("ms.accession_no like " + accessNoCrit.Replace('*', '%'));
               }
            }
            sb.Insert(0, " (");
            sb.Append(") ");

            // Only lowercase "where" is found; each query in this class has one in its literal
            // text, so the else branch serves queries without it.
            int start = sqlString.IndexOf("where");
            if (start >= 0)
            {
               start = start + "where".Length;
               retVal = sqlString.Substring(0, start) + " " + sb + " and" + sqlString.Substring(start);
            }
            else
            {
               // Without a where, the condition goes before group by if present, otherwise before
               // order by, otherwise at the end; group by wins because it is checked last.
               int start2 = sqlString.IndexOf("order by");
               int start3 = sqlString.IndexOf("group by");
               int start4 = 0;
               if (start2 > 0)
               {
                  start4 = start2;
               }
               if (start3 > 0)
               {
                  start4 = start3;
               }
               if (start4 == 0)
               {
                  start4 = sqlString.Length;
               }
               retVal = sqlString.Substring(0, start4) + "where" + sb + sqlString.Substring(start4);
            }
         }

         return retVal;
      }

      /// <summary>
      /// Fills the fields shared by all index types and returns false only when item_id is null or
      /// invalid, which makes ProcessingUpdateIndex skip the row. Every query here selects
      /// map_set_id, display_name, map_type and description for this step.
      /// </summary>
      private bool FillBaseProperties(BaseIndexItem indexItem, QualaraResultSet cursor)
      {
         bool propertiesOK = true;

         if (!cursor.IsDBNull("item_id"))
            indexItem.ItemId = cursor.GetNumId("item_id");

         if (!indexItem.ItemId.IsValid)
            propertiesOK = false;

         indexItem.MapSetId = cursor.GetNumIdNullable("map_set_id");
         if (DEBUGRemapMapSetId != 0)
            indexItem.MapSetId = new NumId(DEBUGRemapMapSetId);

         indexItem.Name = cursor.GetString("display_name");

         MapType mt;
         // A null or unparseable map_type leaves MapType at its default.
         if (Enum.TryParse<MapType>(cursor.GetString("map_type"), out mt))
            indexItem.MapType = mt;

         if (!cursor.IsDBNull("description"))
            indexItem.Description = cursor.GetString("description");

         return propertiesOK;
      }

      /// <summary>
      /// Reads the map, track and position columns that both the marker and QTL queries select;
      /// Start, End and Score are doubles, and MapLength is the absolute span from the map
      /// coordinates.
      /// </summary>
      private void FillMarkerProperties(MarkerIndexItem indexItem, QualaraResultSet cursor)
      {
         indexItem.OrganismName = cursor.GetString("organism_name");
         indexItem.MapSetName = cursor.GetString("map_set_name");
         indexItem.MapName = cursor.GetString("map_name");
         indexItem.DisplayName = cursor.GetString("display_name");
         indexItem.Start = cursor.GetDoubleNullable("map_start_pos");
         indexItem.End = cursor.GetDoubleNullable("map_end_pos");
         indexItem.DistanceUnit = cursor.GetString("distance_unit");
         indexItem.MapId = cursor.GetNumIdNullable("map_id");
         indexItem.MapLength = cursor.GetInt32Nullable("map_length");
         indexItem.Score = cursor.GetDoubleNullable("score");
         indexItem.TrackId = cursor.GetNumIdNullable("track_id");
         indexItem.TrackName = cursor.GetString("track_name");
         indexItem.TrackType = cursor.GetString("track_type");

         indexItem.MappingId = cursor.GetNumIdNullable("mapping_id");
      }

      /// <summary>
      /// Streams the query over one connection and builds a T for each row. A row is queued only
      /// when FillBaseProperties succeeds and the callback, if given, returns true; the callback
      /// receives the pending list so it can edit the last queued item. ProcessedItems counts every
      /// row, and UpdatedItems sums what AddDocuments returns.
      /// </summary>
      private UpdateSearchIndexResult ProcessingUpdateIndex<T>(string query, ISearchIndex searchIndex, ICancellableTask cancellableTask, 
                                                               Func<BaseIndexItem, QualaraResultSet, List<BaseIndexItem>, bool> FillItemProperties = null) where T : BaseIndexItem, new()
      {
         int fetched = 0;
         UpdateSearchIndexResult result = new UpdateSearchIndexResult();

         Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
         long lastReportedMs = sw.ElapsedMilliseconds;

         bool withProgress = cancellableTask != null;

         // Counting runs an extra query, so it is done only when a task is there to receive
         // progress; otherwise TotalItems is -1.
         result.TotalItems = withProgress ? GetAllRecordsCount(query) : -1;

         using (IQualaraDbConnection conn = OpenConnection(true))
         {
            List<BaseIndexItem> indexItems = new List<BaseIndexItem>();

            using (var cursor = conn.Db.SelectB(query))
            {
               // Time spent before the first row is excluded from the remaining-time estimate.
               long firstResultMs = sw.ElapsedMilliseconds;

               while (cursor.MoveNext())
               {
                  result.ProcessedItems++;
                  T indexItem = new T();

                  bool propertiesFilledOk = FillBaseProperties(indexItem, cursor);
                  if (propertiesFilledOk)
                  {
                     if (FillItemProperties == null || FillItemProperties(indexItem, cursor, indexItems))
                     {
                        indexItems.Add(indexItem);

                        result.UpdateSeconds = (int)(sw.ElapsedMilliseconds / 1000);
                        // Example: 5000 ms since the first row, 10000 total and 2500 processed
                        // give 5000 * 7500 / 2500 / 1000 = 15 seconds.
                        result.SecondsLeft = (int)((sw.ElapsedMilliseconds - firstResultMs) * (result.TotalItems - result.ProcessedItems) / result.ProcessedItems / 1000);

                        if (indexItems.Count >= UPDATE_PORTION_LENGTH)
                        {
                           result.UpdatedItems += searchIndex.AddDocuments(indexItems);
                           fetched += indexItems.Count;
                           indexItems.Clear();
                           if (withProgress && sw.ElapsedMilliseconds - lastReportedMs > PROGRESS_UPDATE_DELAY_MILLISECONDS )
                           {
                              lastReportedMs = sw.ElapsedMilliseconds;
                              // Progress is the percentage of processed rows, for example 2500 of
                              // 10000 gives 25; it is reported only after a batch flush.
                              cancellableTask.Progress = new Qualara.Threading.ProgressInfo(result.ProcessedItems*100/result.TotalItems, 100, result);
                           }
                        }
                     }
                  }
               }

               // Flushes the last partial batch before the cursor and connection are closed.
               if (indexItems.Count > 0)
               {
                  result.UpdatedItems += searchIndex.AddDocuments(indexItems);
               }
            }
         }

         // Set only after the loop finishes; any exception passes up to UpdateIndex, which turns
         // it into a failed result.
         result.Success = true;

         return result;
      }


      /// <summary>
      /// The PropertyStore is used for the function/gene qualifiers
      /// </summary>
      private void InitPropertyStore()
      {
         // Builds the qualifier DAO with this DAO's database factory and a new GenericCache once
         // per instance; later configuration lookups go through that same store.
         if (propertyStore == null)
         {
            NorveRel.Qualifier.CrsDbQualifierDao qualifierDao = new NorveRel.Qualifier.CrsDbQualifierDao();
            qualifierDao.QualaraDbFactory = this.QualaraDbFactory;

            Qualara.DataStore.CacheDataStore dataStore = new Qualara.DataStore.CacheDataStore();
            Qualara.Cache.GenericCache cache = new Qualara.Cache.GenericCache();
            dataStore.Cache = cache;

            propertyStore = new PropertyStore();
            propertyStore.QualifierDao = qualifierDao;
            propertyStore.DataStore = dataStore;
         }
      }

      private bool QualifierIsFunctionInAnnotation(string qualifierName, NumId? mapSetId, int? genomeVersion, NumId? organismId)
      {
         InitPropertyStore();

         // Runs after InitPropertyStore, so the store exists even when the arguments are rejected.
         if (qualifierName == null || NumId.IsNullOrInvalid(mapSetId))
            return false;

         OrganismConfigKey key = new OrganismConfigKey(mapSetId, organismId, genomeVersion);

         // True when any ANNOTATION_SEARCH row for this key names the qualifier as GeneFunction;
         // the string comparison is exact and case-sensitive.
         foreach (OrganismConfigRow organismConfigRow in propertyStore.GetOrganismConfigItems("ANNOTATION_SEARCH", key))
         {
            if (organismConfigRow.ConfigKey == "GeneFunction" &&
               organismConfigRow.ConfigValue == qualifierName)
               return true;
         }

         return false;
      }

      private bool QualifierIsGeneNameInAnnotation(string qualifierName, NumId? mapSetId, int? genomeVersion, NumId? organismId)
      {
         InitPropertyStore();

         if (qualifierName == null || NumId.IsNullOrInvalid(mapSetId))
            return false;

         OrganismConfigKey key = new OrganismConfigKey(mapSetId, organismId, genomeVersion);

         // Same lookup as for gene function, but it matches rows whose key is GeneName.
         foreach (OrganismConfigRow organismConfigRow in propertyStore.GetOrganismConfigItems("ANNOTATION_SEARCH", key))
         {
            if (organismConfigRow.ConfigKey == "GeneName" &&
               organismConfigRow.ConfigValue == qualifierName)
               return true;
         }

         return false;
      }

      /// <summary>
      /// Returns the non-empty labels of every QUALIFIER_LINK row whose key equals the qualifier
      /// name, in the order the store returns them; the list is empty when nothing matches or the
      /// arguments are invalid.
      /// </summary>
      private List<string> CollectQualifierWordsFromQualifierLink( string qualifierName, NumId? mapSetId, int? genomeVersion, NumId? organismId)
      {
         List<string> result = new List<string>();

         InitPropertyStore();

         if (qualifierName == null || NumId.IsNullOrInvalid(mapSetId))
            return result;

         OrganismConfigKey key = new OrganismConfigKey(mapSetId, organismId, genomeVersion);

         foreach (OrganismConfigRow organismConfigRow in propertyStore.GetOrganismConfigItems("QUALIFIER_LINK", key))
         {
            if (organismConfigRow.ConfigKey == qualifierName &&
                !string.IsNullOrEmpty(organismConfigRow.QualifierLabel))
               result.Add(organismConfigRow.QualifierLabel);
         }

         return result;
      }
   }
}
