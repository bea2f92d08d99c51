// norveRel
//
// Uniform Solr search index wrap-up and wrap-around classes and structures
//
using System;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Search.SearchIndex {
    /// <summary>
    /// Specifies what properties of the index fields specific to Solr
    /// </summary>
    [AttributeUsage( AttributeTargets.Property, AllowMultiple = true )]
    public class IndexFieldAttribute : System.Attribute {
        /// <summary>
        /// Values for AnalyzingAsText. The constructor defaults to ANALYZED.
        /// </summary>
        public enum Index {
            NO,

            ANALYZED,

            NOT_ANALYZED
        }

        /// <summary>
        /// Whether the property's original value is kept with the document in the index. The
        /// constructor defaults to YES.
        /// </summary>
        public enum Store {
            YES,

            NO
        }

        /// <summary>
        /// Name of a field in Solr index, analyzer type, etc 
        /// </summary>
        public IndexFieldAttribute() {
            // These defaults apply to any setting an attribute usage leaves out. Every usage in
            // this file sets FieldNameInIndex, since the default name would be "undefined".
            AnalyzingAsText = Index.ANALYZED;
            StoreOriginalValue = Store.YES;
            FieldNameInIndex = "undefined";
        }

        /// <summary>
        /// How the original value is to be indexed: not at all, analyzed or not analyzed as an atomic string
        /// </summary>
        public Index AnalyzingAsText;
        /// <summary>
        /// Pairs with AnalyzingAsText. NO with a searchable Index gives a field that can be matched
        /// but not read back from the stored values.
        /// </summary>
        public Store StoreOriginalValue;
        /// <summary>
        /// Several item classes reuse the same names, such as map_name, start, end, map_id and
        /// track_id. Properties with the same name map to one field in the index.
        /// </summary>
        public string FieldNameInIndex;
    }

    /// <summary>
    /// Base class for an annotatable object.  Derived classes should provide specific fields (properties) they wish to index
    /// </summary>
    public abstract class BaseIndexItem {
        /// <summary>
        /// Stands in for any missing or invalid id part of UniqueId. Every id therefore keeps the
        /// same number of "_"-separated parts.
        /// </summary>
        public const string NULL_IN_UNIQUE_ID = "-1";

        /// <summary>
        /// Each subclass builds its own UniqueId from its parts. It is indexed as one atomic string
        /// and not stored.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.NO,
                FieldNameInIndex = "unique_id" )]
        public abstract string UniqueId { get; }

        /// <summary>
        /// Analyzed for full-text matching and stored so it can be shown with a result.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "name" )]
        public string Name { get; set; }

        /// <summary>
        /// Analyzed and stored like Name.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "description" )]
        public string Description { get; set; }

        /// <summary>
        /// Matched as an exact string. When null or invalid, it becomes "-1" in every UniqueId.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "id" )]
        public NumId ItemId { get; set; }

        /// <summary>
        /// First part of every UniqueId. A null or empty key gives an empty first part, so the id
        /// begins with "_".
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "group_key" )]
        public string GroupKey { get; set; }

        /// <summary>
        /// Nullable. A missing or invalid value becomes "-1" in UniqueId.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "mapset_id" )]
        public NumId? MapSetId { get; set; }

        /// <summary>
        /// Indexed as an exact value but not stored, so it can filter results without being
        /// returned with them.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.NO,
                FieldNameInIndex = "map_type" )]
        public MapType MapType { get; set; }

        /// <summary>
        /// Analyzed and stored for full-text matching on organism names.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "organism_name" )]
        public string OrganismName { get; set; }

        /// <summary>
        /// Analyzed and stored for full-text matching on map set names.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "map_set_name" )]
        public string MapSetName { get; set; }
    }

    /// <summary>
    /// Base class for any markers on a map
    /// </summary>
    public class MarkerIndexItem : BaseIndexItem {
        /// <summary>
        /// Matched as an exact string. Indexed and stored.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "marker_type" )]
        public string MarkerType { get; set; }

        /// <summary>
        /// Last part of a marker's UniqueId.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "mapping_id" )]
        public NumId? MappingId { get; set; }

        /// <summary>
        /// Index.NO with Store.YES makes a display-only value: kept with the document but not
        /// searchable. The same holds for every field below in this class.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "map_name" )]
        public string MapName { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "display_name" )]
        public string DisplayName { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "chromosome_name" )]
        public string ChromosomeName { get; set; }

        /// <summary>
        /// Held here as double?, while AnnotIndexItem maps int? to the same "start" and "end"
        /// names.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "start" )]
        public double? Start { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "end" )]
        public double? End { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "distance_unit" )]
        public string DistanceUnit { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "map_id" )]
        public NumId? MapId { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "map_length" )]
        public int? MapLength { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "score" )]
        public double? Score { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "track_id" )]
        public NumId? TrackId { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "track_name" )]
        public string TrackName { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "track_type" )]
        public string TrackType { get; set; }

        // custom from object parts
        public override string UniqueId {
            get {
                // Parts are joined with "_" in the order group key, item id, map set id, mapping
                // id. Example: group "m", item 12, map set 3 and no mapping give "m_12_3_-1".
                // Changing the order or the parts changes the id of every existing document.
                return
                    ( string.IsNullOrEmpty( GroupKey ) ? "" : GroupKey ) + "_" +
                    ( NumId.IsNullOrInvalid( ItemId ) ? NULL_IN_UNIQUE_ID : ItemId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( MapSetId ) ? NULL_IN_UNIQUE_ID : MapSetId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( MappingId ) ? NULL_IN_UNIQUE_ID : MappingId.ToString() )
                    ;
            }
        }
    }

    /// <summary>
    /// QTL index item
    /// </summary>
    public class QtlIndexItem : MarkerIndexItem {
        /// <summary>
        /// Display-only like the marker fields: stored but not indexed.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "trait_name" )]
        public string TraitName { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "study_name" )]
        public string StudyName { get; set; }
    }

    /// <summary>
    /// Base class for any qualifiers on a map 
    /// </summary>
    public class QualifierIndexItem : BaseIndexItem {
        /// <summary>
        /// Analyzed, so a qualifier can be found by words inside its text.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "value" )]
        public string Value { get; set; }

        /// <summary>
        /// Not nullable, unlike MapSetId. An invalid value still becomes "-1" in UniqueId.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "parent_id" )]
        public NumId ParentId { get; set; }

        // custom from object parts
        public override string UniqueId {
            // Parts come in the order group key, item id, parent id, map set id. Example: group
            // "q", item 4, invalid parent and map set 9 give "q_4_-1_9".
            get {
                return
                    ( string.IsNullOrEmpty( GroupKey ) ? "" : GroupKey ) + "_" +
                    ( NumId.IsNullOrInvalid( ItemId ) ? NULL_IN_UNIQUE_ID : ItemId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( ParentId ) ? NULL_IN_UNIQUE_ID : ParentId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( MapSetId ) ? NULL_IN_UNIQUE_ID : MapSetId.ToString() );
            }
        }
    }

    /// <summary>
    /// Index item of annotation class
    /// </summary>
    public class AnnotIndexItem : BaseIndexItem {
        /// <summary>
        /// Every field in this class is display-only: stored but not indexed.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "method" )]
        public string Method { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "organism_id" )]
        public NumId? OrganismId { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "map_name" )]
        public string MapName { get; set; }

        /// <summary>
        /// Held here as int?, while MarkerIndexItem maps double? to the same "start" and "end"
        /// names.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "start" )]
        public int? Start { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "end" )]
        public int? End { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "map_id" )]
        public NumId? MapId { get; set; }

        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NO,
                StoreOriginalValue = IndexFieldAttribute.Store.YES,
                FieldNameInIndex = "track_id" )]
        public NumId? TrackId { get; set; }

        // custom from object parts
        public override string UniqueId {
            // Parts come in the order group key, item id, map set id, organism id. Example: group
            // "a", item 8, map set 3 and organism 1 give "a_8_3_1".
            get {
                return
                    ( string.IsNullOrEmpty( GroupKey ) ? "" : GroupKey ) + "_" +
                    ( NumId.IsNullOrInvalid( ItemId ) ? NULL_IN_UNIQUE_ID : ItemId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( MapSetId ) ? NULL_IN_UNIQUE_ID : MapSetId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( OrganismId ) ? NULL_IN_UNIQUE_ID : OrganismId.ToString() )
                    ;
            }
        }
    }

    /// <summary>
    /// Index item for annotation qualifier classes such as Gene names and Gene functions
    /// </summary>
    public class AnnotationQualifierIndexItem : QualifierIndexItem {
        /// <summary>
        /// Indexed as exact values but not stored, so they can filter results without being
        /// returned with them.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
            StoreOriginalValue = IndexFieldAttribute.Store.NO,
            FieldNameInIndex = "is_name" )]
        public bool IsName { get; set; }

        /// <summary>
        /// Filter flag like IsName: indexed as an exact value, not stored.
        /// </summary>
        [IndexField( AnalyzingAsText = IndexFieldAttribute.Index.NOT_ANALYZED,
            StoreOriginalValue = IndexFieldAttribute.Store.NO,
            FieldNameInIndex = "is_function" )]
        public bool IsFunction { get; set; }

        // custom from object parts
        public override string UniqueId {
            get {
                // The name is lowercased, so names that differ only in case give the same id; an
                // empty name becomes "-1". Example: group "g", item 5, name "ABC", parent 7, map
                // set 2 give "g_5_abc_7_2".
                return
                    ( string.IsNullOrEmpty( GroupKey ) ? "" : GroupKey ) + "_" +
                    ( NumId.IsNullOrInvalid( ItemId ) ? NULL_IN_UNIQUE_ID : ItemId.ToString() ) + "_" +
                    ( string.IsNullOrEmpty( Name ) ? NULL_IN_UNIQUE_ID : Name.ToLower() ) + "_" +
                    ( NumId.IsNullOrInvalid( ParentId ) ? NULL_IN_UNIQUE_ID : ParentId.ToString() ) + "_" +
                    ( NumId.IsNullOrInvalid( MapSetId ) ? NULL_IN_UNIQUE_ID : MapSetId.ToString() );
            }
        }
    }

    /// <summary>
    /// Result of the search index update except for actual items themselves
    /// </summary>
    public struct UpdateSearchIndexResult {
        /// <summary>
        /// As a struct, this result is copied on assignment and on return. Fail must be called on
        /// the variable that is read afterwards, or the change is lost.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The counters are plain fields and nothing in this struct updates them. Fail leaves them
        /// as they are.
        /// </summary>
        public int TotalItems;
        public int ProcessedItems;
        public int UpdatedItems;
        /// <summary>
        /// UpdateSeconds and SecondsLeft are counted in seconds.
        /// </summary>
        public int UpdateSeconds;
        public int SecondsLeft;
        /// <summary>
        /// Set by Fail.
        /// </summary>
        public Common.ErrorDetails ErrorDetails { get; set; }

        /// <summary>
        /// Sets Success to false, keeps the message, and wraps ex, which may be null, in a new
        /// ErrorDetails.
        /// </summary>
        public void Fail( string message, Exception ex = null ) {
            ErrorDetails = new Common.ErrorDetails( ex );
            Message = message;
            Success = false;
        }
    }
}
