/*
 * Models the Solr requests and replies that the ServiceStack client sends to a core's schema,
 * select and update handlers. Each request type registers a raw serializer in its static
 * constructor, so the client writes the body produced by its own ToJson instead of reflecting over
 * the properties; the select requests also install raw deserializers for the reply side. ToJson
 * builds each body by string concatenation: schema and update requests produce Solr command
 * objects, and the select requests produce a JSON Request API body. SolrSelectResponse and its
 * facet classes mirror the reply to a select that asked for the terms facet named categories.
 */
using NorveRel.Search.SolrSearch;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace EvtaTo.Search.SolrSearch.SolrServices
{
    [Api("Retrive core schema from solr, can add and remove fiels from schema")]
    [Route("/{CoreName}/schema")]
    [DataContract]
    public class SolrSchemaRequest : SolrCoreNameRequest
    {

        public IList<SolrFieldType> AddFieldTypeList { get; set; }
        public IList<SolrFieldType> DeleteFieldTypeList { get; set; }
        public IList<SolrField> AddFieldList { get; set; }
        public IList<SolrField> AddDynamicFieldList { get; set; }
        public IList<SolrField> DeleteFieldList { get; set; }
        public IList<SolrField> DeleteDynamicFieldList { get; set; }

        /// <summary>
        /// Registered once per type, so every serialization of this request by ServiceStack.Text
        /// uses ToJson below rather than the property list.
        /// </summary>
        static SolrSchemaRequest()
        {
            JsConfig<SolrSchemaRequest>.RawSerializeFn = obj => obj.ToJson();
        }

        /// <summary>
        /// Builds one Solr schema API command object whose keys repeat, one per change, in a fixed
        /// order: field deletions, dynamic field deletions, field additions, dynamic field
        /// additions, field type additions, then field type deletions. Additions reuse each item's
        /// own ToJson for the value, while deletions send only the name. With every list null or
        /// empty the result is {}.
        /// </summary>
        public string ToJson()
        {
            var sb = new StringBuilder();
            if (DeleteFieldList != null)
            {
                var sbR = new StringBuilder();
                foreach (var field in DeleteFieldList)
                {
                    if (sbR.Length > 0 || sb.Length > 0)
                    {
                        sbR.Append(",\n");
                    }
                    sbR.Append("\"delete-field\": {\"name\":\"" + field.Name + "\"}");
                }
                // Each block joins its entries with ",\n" and also puts ",\n" before its first
                // entry when an earlier block already wrote commands.
                sb.Append(sbR.ToString());
            }
            if (DeleteDynamicFieldList != null)
            {
                var sbR = new StringBuilder();
                foreach (var field in DeleteDynamicFieldList)
                {
                    if (sbR.Length > 0 || sb.Length > 0)
                    {
                        sbR.Append(",\n");
                    }

                    sbR.Append("\"delete-dynamic-field\": {\"name\":\"" + field.Name + "\"}");
                }
                sb.Append(sbR.ToString());
            }
            if (AddFieldList != null)
            {
                var sbR = new StringBuilder();
                foreach (var field in AddFieldList)
                {
                    if (sbR.Length > 0 || sb.Length > 0)
                    {
                        sbR.Append(",\n");
                    }

                    sbR.Append("\"add-field\":" + field.ToJson());

                }
                sb.Append(sbR.ToString());
            }
            if (AddDynamicFieldList != null)
            {
                var sbR = new StringBuilder();
                foreach (var field in AddDynamicFieldList)
                {
                    if (sbR.Length > 0 || sb.Length > 0)
                    {
                        sbR.Append(",\n");
                    }

                    sbR.Append("\"add-dynamic-field\":" + field.ToJson());

                }
                sb.Append(sbR.ToString());
            }
            if (AddFieldTypeList != null)
            {
                var sbR = new StringBuilder();
                foreach (var fieldType in AddFieldTypeList)
                {
                    if (sbR.Length > 0 || sb.Length > 0)
                    {
                        sbR.Append(",\n");
                    }
                    sbR.Append("\"add-field-type\":" + fieldType.ToJson());
                }
                sb.Append(sbR.ToString());
            }
            if (DeleteFieldTypeList != null)
            {
                var sbR = new StringBuilder();
                foreach (var fieldType in DeleteFieldTypeList)
                {
                    if (sbR.Length > 0 || sb.Length > 0)
                    {
                        sbR.Append(",\n");
                    }

                    sbR.Append("\"delete-field-type\": {\"name\":\"" + fieldType.Name + "\"}");
                }
                sb.Append(sbR.ToString());
            }
            // Example: one field a to delete and one field b to add give {"delete-field":
            // {"name":"a"}, then ",\n", then "add-field": followed by b's JSON, then the closing
            // brace.
            return "{" + sb.ToString() + "}";
        }
    }
    /// <summary>
    /// The docs part of a select reply: NumFound counts all matches, while Docs holds only the page
    /// that begins at Start, each item read by the deserializer set in SolrSelectRequest's static
    /// constructor.
    /// </summary>
    [DataContract]
    public class SolrSearchResponse
    {
        [DataMember]
        [ApiMember(Name = "numFound")]
        public int NumFound { get; set; }

        [DataMember]
        [ApiMember(Name = "start")]
        public int Start { get; set; }

        [DataMember]
        [ApiMember(Name = "docs")]
        public IList<BaseSolrItem> Docs { get; set; }

    }
    [DataContract]
    public class SolrFacetsResponse
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "categories")]
        public SolrFacetsCategoriesResponse Categories { get; set; }
    }
    [DataContract]
    public class SolrFacetsCategoriesResponse
    {
        [DataMember(Name = "buckets")]
        public IList<SolrFacetsBucketResponse> Buckets { get; set; }

    }
    [DataContract]
    public class SolrFacetsBucketResponse
    {
        [DataMember(Name = "val")]
        public string Value { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }
    }
    /// <summary>
    /// Reply to SolrSelectRequest; Facets carries the categories facet that its ToJson asks for
    /// when FacetField is set, as a total count plus one val and count bucket per term.
    /// </summary>
    [DataContract]
    public class SolrSelectResponse : SolrResponse
    {
        [DataMember(Name = "response")]
        public SolrSearchResponse Response { get; set; }

        [DataMember(Name = "facets")]
        public SolrFacetsResponse Facets { get; set; }
    }
    [Api("Retrive items from solr")]
    [Route("/{CoreName}/select")]
    [DataContract]
    public class SolrSelectRequest : SolrCoreNameRequest
    {
        static SolrSelectRequest()
        {
            JsConfig<SolrSelectRequest>.RawSerializeFn = obj => obj.ToJson();
            // The BaseSolrItem deserializer is one hook for the whole process, so every select reply
            // is read with one shared serializer, set once, and not with the JsonIndexSerializer of
            // whichever request was created last.
            var replyItemSerializer = new SolrItemJsonSerializer();
            JsConfig<BaseSolrItem>.RawDeserializeFn = json => replyItemSerializer.FromJson(json);
        }

        public string SearchQuery { get; set; }
        public long StartRow { get; set; }
        /// <summary>
        /// Default page size when the caller sets none; it is always sent as limit.
        /// </summary>
        public long MaxRows { get; set; } = 100000;
        public SolrItemJsonSerializer JsonIndexSerializer { get; set; }
        public ICollection<string> FieldsFilter { get; set; }
        public ICollection<string> SortFields { get; set; }
        /// <summary>
        /// Use facets and this field name ,to retrive facets. Only value of this field with maximun count will be retyrn
        /// </summary>
        public string FacetField { get; set; }
        /// <summary>
        /// Faset limit, only sent when zero or greater
        /// </summary>
        public long? FacetLimit { get; set; }

        /// <summary>
        /// Builds a Solr JSON Request API body with unquoted keys: query and limit always, then
        /// offset only for a StartRow above zero, and sort, the terms facet and fields only when
        /// given. Example: SearchQuery "*:*", MaxRows 10, StartRow 20 and SortFields [name] give {
        /// query:"*:*", limit:10, offset:20, sort: "name asc"}.
        /// </summary>
        public string ToJson()
        {
            var extendedJsonProperties = new List<string>();

            if (SortFields != null && SortFields.Count > 0)
            {
                // Every sort field is ascending, so [a, b] becomes "a asc,b asc".
                var sortFields = string.Join(" asc,", SortFields) + " asc";
                extendedJsonProperties.Add("sort: " + sortFields.ToJson());
            }

            string extendedJson = "";
            if (StartRow > 0)
            {
                extendedJson += ", offset:" + StartRow;
            }

            // if have something to add after soflate query
            if (extendedJsonProperties.Count > 0)
            {
                extendedJson += ", " + string.Join(",", extendedJsonProperties);
            }
            if (!string.IsNullOrWhiteSpace(this.FacetField))
            {
                // The facet name categories is what SolrFacetsResponse.Categories reads back from
                // the reply.
                extendedJson += ", facet:{categories:{type: \"terms\", field:\"" + FacetField + "\"";
                // A null or negative FacetLimit leaves limit out, so Solr's own default applies.
                if (this.FacetLimit.HasValue && this.FacetLimit.Value >= 0)
                {
                    extendedJson += ", limit:" + FacetLimit;
                }
                extendedJson += "}}";
            }

            if (this.FieldsFilter != null && this.FieldsFilter.Count > 0)
            {
                // Field names are joined with commas into one quoted string, so [id, name] becomes
                // fields:"id,name".
                extendedJson += ", fields:" + string.Join(",", FieldsFilter).ToJson();
            }

            return "{ query:" + this.SearchQuery.ToJson() + ", limit:" + MaxRows + extendedJson + "}";
        }

        /// <summary>
        /// The hash depends only on SearchQuery, so requests that differ only in paging, sorting,
        /// facet or fields hash alike; a null SearchQuery throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return this.SearchQuery.GetHashCode();
        }
    }
    public class SolrSelectIdsResponse : SolrResponse
    {
        public IList<string> Ids { get; set; }
    }
    [Api("Retrive items ids (only! id) from solr, use csv output format")]
    [Route("/{CoreName}/select?wt=csv&csv.header=false")]
    [DataContract]
    public class SolrSelectIdsRequest : SolrCoreNameRequest
    {
        /// <summary>
        /// Each construction replaces the process-wide deserializer for SolrSelectIdsResponse with
        /// one that reads the CSV reply as plain text rather than JSON.
        /// </summary>
        public SolrSelectIdsRequest()
        {
            this.Wt = "csv";
            JsConfig<SolrSelectIdsResponse>.RawDeserializeFn = json =>
            {
                var response = new SolrSelectIdsResponse();
                // With csv.header=false and only the id field requested, each line of the reply is
                // one id, so splitting on whitespace yields the ids.
                response.Ids = json.Split().ToList();
                // A reply whose first token is <html> is taken as an error page instead of an id
                // list: the ids are dropped and the whole text goes into Error.
                if (response.Ids.Count > 0 && response.Ids[0] == "<html>")
                {
                    response.Ids.Clear();
                    response.Error = new SolrResponseEror
                    {
                        Message = json,
                        ErorrCode = 1111
                    };
                }
                return response;
            };
        }
        static SolrSelectIdsRequest()
        {
            JsConfig<SolrSelectIdsRequest>.RawSerializeFn = obj => obj.ToJson();
        }


        public string SearchQuery { get; set; }
        public long StartRow { get; set; }
        public long MaxRows { get; set; } = 100000;
        public SolrItemJsonSerializer JsonIndexSerializer { get; set; }
        /// <summary>
        /// Defaults to the item id field alone, which is what lets the CSV reply be split into ids;
        /// assigning other fields changes what each reply line holds.
        /// </summary>
        public ICollection<string> FieldsFilter { get; set; } = new List<string> { BaseSolrItem.FIELD_NAME_ITEM_ID };
        public ICollection<string> SortFields { get; set; }


        /// <summary>
        /// Same body as SolrSelectRequest.ToJson, without the facet part.
        /// </summary>
        public string ToJson()
        {
            var extendedJsonProperties = new List<string>();

            if (SortFields != null && SortFields.Count > 0)
            {
                var sortFields = string.Join(" asc,", SortFields) + " asc";
                extendedJsonProperties.Add("sort: " + sortFields.ToJson());
            }

            string extendedJson = "";
            if (StartRow > 0)
            {
                extendedJson += ", offset:" + StartRow;
            }

            // if have something to add after soflate query
            if (extendedJsonProperties.Count > 0)
            {
                extendedJson += ", " + string.Join(",", extendedJsonProperties);
            }

            if (this.FieldsFilter != null && this.FieldsFilter.Count > 0)
            {
                extendedJson += ", fields:" + string.Join(",", FieldsFilter).ToJson();
            }

            return "{ query:" + this.SearchQuery.ToJson() + ", limit:" + MaxRows + extendedJson + "}";
        }

        public override int GetHashCode()
        {
            return this.SearchQuery.GetHashCode();
        }
    }
    public class SolrUpdateResponse : SolrResponse
    {
    }
    [Api("Update index on solr sever. You can add documents, and delete documents with or without commit")]
    [Route("/{CoreName}/update")]
    public class SolrUpdateIndexRequest : SolrCoreNameRequest
    {
        /// <summary>
        /// Chooses the chunked parallel path in DocsToSting; set it to false to serialize documents
        /// in order on the calling thread.
        /// </summary>
        public bool UseMultipleThreading = true;
        static SolrUpdateIndexRequest()
        {
            JsConfig<SolrUpdateIndexRequest>.RawSerializeFn = obj => obj.ToJson();
        }

        public IEnumerable<BaseSolrItem> AddDocumentList { get; set; }
        public IEnumerable<string> DeleteDocumentIdList { get; set; }
        public SolrItemJsonSerializer JsonIndexSerializer { get; set; }
        public string DeleteQuery { get; set; }
        public bool Commit { get; set; }
        public bool SoftCommit { get; set; }

        /// <summary>
        /// One chunk of the document list: the start index and count it covers, and the text its
        /// worker produced.
        /// </summary>
        class ParallelData
        {
            public int IndexFrom;
            public int Length;
            public string ResultString;
        }

        /// <summary>
        /// Serializes each document with JsonIndexSerializer, which must be set, wraps it in prefix
        /// and sufix, and joins the results with delimiter. Both paths give the same text; the
        /// parallel one only splits the work.
        /// </summary>
        private string DocsToSting(IEnumerable<BaseSolrItem> docs, string delimiter, string prefix, string sufix)
        {
            if (this.UseMultipleThreading)
            {
                var parallelOptions = new ParallelOptions();
                // A new ParallelOptions has no limit (-1), so this always runs and fixes the work
                // at four chunks.
                if (parallelOptions.MaxDegreeOfParallelism <= 0)
                {
                    parallelOptions.MaxDegreeOfParallelism = 4;
                }

                var pd = new ParallelData[parallelOptions.MaxDegreeOfParallelism];
                var addDocumentList = docs.ToList();

                // Integer division puts the remainder in the last chunk: 10 documents give chunks
                // starting at 0, 2, 4 and 6 with lengths 2, 2, 2 and 4. With fewer than four
                // documents the first three chunks are empty and the last one takes them all.
                var takeCount = addDocumentList.Count / parallelOptions.MaxDegreeOfParallelism;
                for (int i = 0; i < parallelOptions.MaxDegreeOfParallelism; i++)
                {
                    pd[i] = new ParallelData { IndexFrom = i * takeCount, Length = takeCount };
                    if(i == parallelOptions.MaxDegreeOfParallelism - 1)
                    {
                        pd[i].Length = addDocumentList.Count - pd[i].IndexFrom;
                    }
                }

                Parallel.For(0, parallelOptions.MaxDegreeOfParallelism, parallelOptions, dataIndex =>
                 {
                     var sb = new StringBuilder();
                     var p = pd[dataIndex];
                     for (var itemIndex = p.IndexFrom; itemIndex < (p.IndexFrom + p.Length); itemIndex++)
                     {
                         // The delimiter goes before every item except index 0, including the
                         // first item of each later chunk, so joining the chunks in order gives
                         // the same separators as the serial path.
                         if (sb.Length != 0 || itemIndex > 0)
                         {
                             sb.Append(delimiter);
                         }
                         sb.Append(prefix + JsonIndexSerializer.ToJson(addDocumentList[itemIndex]) + sufix);
                     }
                     p.ResultString = sb.ToString();
                 });
                // Chunks are appended in index order, which keeps document order no matter which
                // worker finished first.
                var resultBuilder = new StringBuilder();
                foreach (var p in pd)
                {
                    resultBuilder.Append(p.ResultString);
                }
                return resultBuilder.ToString();

            }
            else
            {
                var sb = new StringBuilder();
                foreach (var doc in docs)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(delimiter);
                    }
                    sb.Append(prefix + JsonIndexSerializer.ToJson(doc) + sufix);
                }
                return sb.ToString();
            }
        }

        public string ToJson()
        {
            var sbStrings = new StringBuilder();
            // When the request only adds documents, the body is a plain JSON array of documents,
            // which Solr's update handler takes as adds.
            if (this.AddDocumentList != null && this.DeleteQuery == null && this.DeleteDocumentIdList == null && this.Commit == false && this.SoftCommit == false)
            {
                return "[" + DocsToSting(this.AddDocumentList, ",\n", "", "") + "]";
            }
            // Otherwise a command object is built in the order adds, deletes by id, delete by
            // query, commit, with keys such as add and delete repeating. Example: two documents
            // with Commit true give {"add":{"doc":d1},\n"add":{"doc":d2},\n"commit":{}\n}.
            if (this.AddDocumentList != null)
            {
                sbStrings.Append(DocsToSting(this.AddDocumentList, ",\n", "\"add\":{\"doc\":", "}"));
            }

            if (this.DeleteDocumentIdList != null)
            {
                var sb = new StringBuilder();
                foreach (var deleteItemId in DeleteDocumentIdList)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(",\n");
                    }
                    // Each id, like the delete query below, is escaped with
                    // JavaScriptStringEncode, so quotes and backslashes in it cannot end the JSON
                    // string early.
                    sb.Append("\"delete\":{\"id\":\"" + HttpUtility.JavaScriptStringEncode(deleteItemId) + "\"}");
                }

                if (sbStrings.Length != 0)
                {
                    sbStrings.Append(",\n");
                }
                sbStrings.Append(sb.ToString());
            }

            if (this.DeleteQuery != null)
            {
                if (sbStrings.Length != 0)
                {
                    sbStrings.Append(",\n");
                }
                sbStrings.Append("\"delete\":{\"query\":" + "\"" + HttpUtility.JavaScriptStringEncode(this.DeleteQuery) + "\"" + "}");
            }
            // Commit takes precedence: when both flags are set, only a hard commit is sent.
            if (this.Commit)
            {
                if (sbStrings.Length != 0)
                {
                    sbStrings.Append(",\n");
                }
                sbStrings.Append("\"commit\":{}" + "\n");
            }
            else if (this.SoftCommit)
            {
                if (sbStrings.Length != 0)
                {
                    sbStrings.Append(",\n");
                }
                sbStrings.Append("\"commit\":{\"softCommit\":true}" + "\n");
            }
            return "{" + sbStrings.ToString() + "}";
        }
    }
}
