using static NorveRel.CommonModels.Maps;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Search.SolrSearch
{
    /// <summary>
    /// The base class to describe any SolrSearch item to index.
    /// </summary>
    public abstract class BaseSolrItem : ISolrQualifierParent
    {
        /// <summary>
        /// A special string used in UniqueId data.
        /// </summary>
        public const string NULL_IN_UNIQUE_ID = "-1";

        private const string BOOL_TRUE_VALUE = "true";
        private const string BOOL_FALSE_VALUE = "false";

        /// <summary>
        /// Uniique string identificator. Must be robust.
        /// </summary>
        [SolrField(FieldNameInIndex = "id", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public abstract string UniqueId { get; }

        /// <summary>
        /// Object's SolrType.
        /// </summary>
        [SolrField(FieldNameInIndex = "item_type", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public abstract int ItemType { get; }

        /// <summary>
        /// Returns an Index name for the object's property defined by a Lambda expression.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        /// <exception cref="Exception">If the index name is not defined for a property.</exception>
        public static string GetPropertyIndexNameFromLambda<P, T>(Expression<Func<P, T>> expression)
            where P : BaseSolrItem
        {
            // The cast throws InvalidCastException unless the lambda body is a plain member access
            // such as o => o.Name.
            var member = (MemberExpression)expression.Body;
            var propertyName = member.Member.Name;

            // Exactly one public property must match by name. A property hidden with new in a
            // subclass yields two matches and falls through to the exception.
            var props = typeof(P).GetProperties().Where(p => p.Name == propertyName).ToArray();
            if (props.Length == 1)
            {
                var attribute = (SolrFieldAttribute)Attribute.GetCustomAttribute(props.First(), typeof(SolrFieldAttribute));
                if (attribute != null)
                {
                    return attribute.FieldNameInIndex;
                }
            }

            // Also thrown when the property exists but carries no SolrField attribute.
            throw new Exception("Unknown property for SolrSearchBaseItem");
        }

        /// <summary>
        /// Names of the SolrItem, a collection of names.
        /// </summary>
        [SolrField(FieldNameInIndex = "names", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_WORDS, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public ICollection<string> Names { get; set; }

        /// <summary>
        /// Text description of the SolrItem
        /// </summary>
        [SolrField(FieldNameInIndex = "description", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TEXT, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string Description { get; set; }

        /// <summary>
        /// A common ID from the CRS database, defining this item.
        /// </summary>
        /// <remarks>May be XXXId or MapId or OwnerId etc., dependin on the Item Type.</remarks>
        [SolrField(FieldNameInIndex = "item_id", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string ItemId { get; set; }

        /// <summary>
        /// Optional (may be null) map, this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "map_type", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.NO)]
        public MapType MapType { get; set; }

        /// <summary>
        /// Optional (may be null) organism this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "organism_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string OrganismName { get; set; }

        /// <summary>
        /// Optional (may be null) organism this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "organism_id", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string OrganismId { get; set; }

        /// <summary>
        /// Optional (may be null) mapset this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "map_set_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MapSetName { get; set; }

        /// <summary>
        /// Optional (may be null) mapset this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "mapset_id", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MapSetId { get; set; }

        /// <summary>
        /// Optional (may be null) map this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "map_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MapName { get; set; }

        /// <summary>
        /// Optional (may be null) map this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "map_id", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MapId { get; set; }

        /// <summary>
        /// Optional (may be null) track this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "track_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string TrackName { get; set; }

        /// <summary>
        /// Optional (may be null) track this object belongs to.
        /// </summary>
        [SolrField(FieldNameInIndex = "track_id", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string TrackId { get; set; }

        /// <summary>
        /// Protected so that only subclasses, which supply UniqueId and ItemType, can be built.
        /// </summary>
        protected BaseSolrItem()
        {
        }

        /// <summary>
        /// Static initializers run once per type. A missing attribute or a malformed lambda here
        /// throws TypeInitializationException on first use of BaseSolrItem.
        /// </summary>
        public static string FIELD_NAME_UNIQUE_ID = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.UniqueId);
        public static string FIELD_NAME_ITEM_TYPE = GetPropertyIndexNameFromLambda<BaseSolrItem, int>(o => o.ItemType);
        public static string FIELD_NAME_NAMES = GetPropertyIndexNameFromLambda<BaseSolrItem, ICollection<string>>(o => o.Names);
        public static string FIELD_NAME_DESCRIPTION = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.Description);
        public static string FIELD_NAME_ITEM_ID = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.ItemId);
        public static string FIELD_NAME_MAP_TYPE = GetPropertyIndexNameFromLambda<BaseSolrItem, MapType>(o => o.MapType);
        public static string FIELD_NAME_ORGANISM_NAME = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.OrganismName);
        public static string FIELD_NAME_ORGANISM_ID = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.OrganismId);
        public static string FIELD_NAME_MAPSET_NAME = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.MapSetName);
        public static string FIELD_NAME_MAPSET_ID = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.MapSetId);
        public static string FIELD_NAME_MAP_NAME = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.MapName);
        public static string FIELD_NAME_MAP_ID = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.MapId);
        public static string FIELD_NAME_TRACK_NAME = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.TrackName);
        public static string FIELD_NAME_TRACK_ID = GetPropertyIndexNameFromLambda<BaseSolrItem, string>(o => o.TrackId);
    }
}
