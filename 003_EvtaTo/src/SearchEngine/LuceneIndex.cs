/*
 * Stores typed index items in an on-disk Lucene 4.8 index, reads them back, and turns search
 * queries into Lucene queries. Items are written by reflecting over properties that carry
 * IndexFieldAttribute: AddToDoc turns each value into a string field, and DocumentToIndexItem
 * reverses that for stored fields, using a per-type reflection cache kept in a static dictionary.
 * Index field names come from the attributes and are looked up through lambdas over the item
 * types. Search and GetByIds open a reader, run a query and convert the hits back; the write and
 * delete methods open an IndexWriter after removing any leftover lock file. Most public methods
 * swallow exceptions and report failure as null, false, zero or a partial result.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Search;
using NorveRel.Search.SearchIndex;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace EvtaTo.SearchEngine
{
    using Attribute = System.Attribute;
    using Term = Lucene.Net.Index.Term;

    /// <summary>
    /// Functions for adding items to search index (and for her deleting) and
    /// for searching these items in fulltext manner.
    /// </summary>
    public static class LuceneIndex
    {
        /// <summary>
        /// Appended to an analyzed field's index name to form a companion field that keeps the
        /// value in its original case; AddToDoc writes it and DocumentToIndexItem reads it.
        /// </summary>
        const string ORIGINAL_TEXT_FIELD_NAME_PREFIX = "_original";
        /// <summary>
        /// Booleans are indexed as "1" or "0". The annotation IsName and IsFunction filters match
        /// the "1" form, and reading back treats only "1" as true.
        /// </summary>
        const string BOOL_TRUE_VALUE = "1";
        const string BOOL_FALSE_VALUE = "0";
        const string NumericFieldsSufix = "Int";

        #region Private helpers

        /// <summary>
        /// for internal binding purposes only, not used by Lucene
        /// </summary>
        struct SorlItemProperty
        {
            public string Name { get; set; }
            public Type Type { get; set; }
            /// <summary>
            /// Null for a property without a public setter; such properties are bound but never
            /// filled.
            /// </summary>
            public MethodInfo Setter { get; set; }
            public MethodInfo Getter { get; set; }
            public string FieldName { get; set; }
            /// <summary>
            /// Copied from the attribute so DocumentToIndexItem knows whether to read the suffixed
            /// original-case field instead of the plain one.
            /// </summary>
            public NorveRel.Search.SearchIndex.IndexFieldAttribute.Index AnalyzingAsText { get; set; }
        }

        /// <summary>
        /// List od properties for item type enhanced by type info, puclanches for binding
        /// </summary>
        static Dictionary<Type, IList<SorlItemProperty>> itemPropertyDict = new Dictionary<Type, IList<SorlItemProperty>>();

        /// <summary>
        /// Function for getting instance of FSDirectory at time when no read/write lock is on the directory.
        /// </summary>
        /// <param name="path">Path to the directory.</param>
        /// <param name="write">Flag for lock before write.</param>
        /// <returns>FSDirectory or null if path doesn't exist.</returns>
        private static FSDirectory InitIndexDirectory(string path, bool write = false)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            if (!directoryInfo.Exists)
            {
                // In read mode a missing directory yields null, which callers treat as no index;
                // in write mode the directory is created so a new index can start.
                if (!write) return null;
                directoryInfo.Create();
            }

            FSDirectory directory = FSDirectory.Open(directoryInfo);
            if (write)
            {
                // Any write.lock file is deleted before the caller constructs its IndexWriter, so
                // a lock file left from earlier does not remain. If the delete fails, the
                // exception reaches the caller.
                string lockFile = Path.Combine(path, "write.lock");
                if (File.Exists(lockFile))
                {
                    try
                    {
                        File.Delete(lockFile);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            }
            return directory;
        }

        /// <summary>
        /// Converts phrase to term query - each word gets AND condition with others.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="phrase"></param>
        /// <returns></returns>
        private static Query GetQueryForPhrase(string fieldName, string phrase)
        {
            // Splits on single spaces, and each word becomes a required clause, so "oryza sativa"
            // yields +field:oryza +field:sativa and a document must contain both words. A phrase
            // with no spaces skips the BooleanQuery wrapper.
            string[] keywords = phrase.Split(' ');
            Query tq;
            if (keywords.Length > 1)
            {
                var bqp = new BooleanQuery();
                foreach (string keyword in keywords)
                {
                    bqp.Add(GetQueryForKeyword(fieldName, keyword, true), Occur.MUST);
                }
                tq = bqp;
            }
            else
            {
                tq = GetQueryForKeyword(fieldName, phrase, true);
            }
            return tq;
        }

        /// <summary>
        /// Creates query element from given keyword.
        /// If canBeWildcardChars is true and the keyword contains '*' or '?', a wildcard query is created,
        /// otherwise a term query is created.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private static Query GetQueryForKeyword(string fieldName, string keyword, bool canBeWildcardChars = true)
        {
            // When canBeWildcardChars is false, a plain term query is built even if the text holds
            // '*' or '?'. The id and type filters use this, so those characters are matched
            // literally.
            var containImcharacters = canBeWildcardChars && (keyword.Contains('*') || keyword.Contains('?'));

            Query tq;
            // The keyword is lowercased in both branches so it matches analyzed text, which
            // AddToDoc lowercases before indexing. "Abc*" becomes a wildcard query for abc*, where
            // '*' matches any run of characters and '?' matches exactly one.
            var term = new Term(fieldName, keyword.ToLower());
            if (containImcharacters)
            {
                tq = new WildcardQuery(term);
            }
            else
            {
                tq = new TermQuery(term);
            }
            return tq;
        }

        /// <summary>
        /// Gets from a lambda expression a name of property in BaseIndexItem and
        /// converts it to approptiate name of Lucene index field.
        /// SLOW!
        /// </summary>
        /// <typeparam name="P"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static string GetPropertyIndexNameFromLambda<P, T>(Expression<Func<P, T>> expression) where P : BaseIndexItem
        {
            // The lambda body must be a plain member access such as o => o.Name; any other body
            // makes this cast throw InvalidCastException.
            var memberExpression = (System.Linq.Expressions.MemberExpression)expression.Body;
            var propName = memberExpression.Member.Name;
            // Properties are searched on P, the lambda's parameter type, so members declared only
            // on a subclass need a lambda over that subclass, as with QualifierIndexItem. Every
            // call repeats this reflection and attribute lookup; nothing is cached.
            var foundProps = typeof(P).GetProperties().Where(p => p.Name == propName).ToArray();
            if (foundProps.Length == 1)
            {
                var prop = foundProps.First();
                var attrs = (IndexFieldAttribute)Attribute.GetCustomAttribute(prop, typeof(IndexFieldAttribute));
                if (attrs != null)
                {
                    return attrs.FieldNameInIndex;
                }
            }
            // Reached when no property matches the name, when more than one does, or when the
            // single match has no IndexFieldAttribute.
            throw (new Exception("Unknown property for BaseIndexItem"));
        }

        /// <summary>
        /// Value of the item's property is added to a Document.
        /// </summary>
        /// <param name="doc">Document for adding.</param>
        /// <param name="type">Type of property.</param>
        /// <param name="value">Value od the property.</param>
        /// <param name="attribute">Info for indexing.</param>
        private static void AddToDoc(Document doc, Type type, object value, NorveRel.Search.SearchIndex.IndexFieldAttribute attribute)
        {
            // Properties without IndexFieldAttribute, and null values, add no field, so the
            // document simply lacks that field.
            if (value == null || attribute==null) return;

            string indexedValue = null;
            // Each type maps to a fixed string form that DocumentToIndexItem parses back. Integers
            // are written as decimal text, NumId through its inner Value, and double as the
            // decimal form of its 64-bit pattern, so 1.0 is indexed as 4607182418800017408. Types
            // not listed fall back to ToString.
            if (type == typeof(string))
                indexedValue = (string)value;
            else if (type == typeof(MapType))
                indexedValue = ((MapType)value).ToString();
            else if (type == typeof(NumId))
                indexedValue = ((NumId)value).Value.ToString();
            else if (type == typeof(NumId?))
                indexedValue = ((NumId?)value).Value.Value.ToString();
            else if (type == typeof(bool))
                indexedValue = ((bool)value) ? BOOL_TRUE_VALUE : BOOL_FALSE_VALUE;
            else if (type == typeof(int) || type == typeof(int?) || type == typeof(short) || type == typeof(ushort))
                indexedValue = Convert.ToInt32(value).ToString();
            else if (type == typeof(long) || type == typeof(long?) || type == typeof(uint))
                indexedValue = Convert.ToInt64(value).ToString();
            else if (type == typeof(ulong))
                indexedValue = ((ulong)value).ToString();
            else if (type == typeof(double) || type == typeof(double?))
                indexedValue = BitConverter.DoubleToInt64Bits((double)value).ToString();
            else
                indexedValue = value.ToString();

            if (indexedValue != null)
            {
                // Starts from the attribute's store setting. The analyzed branch switches it to NO
                // when the original value goes to the suffixed field instead.
                NorveRel.Search.SearchIndex.IndexFieldAttribute.Store storeType = attribute.StoreOriginalValue;

                // when the analysis as text is required, there has to be original string saved
                // beside the lowered text used for fuzzy
                if (attribute.AnalyzingAsText == NorveRel.Search.SearchIndex.IndexFieldAttribute.Index.ANALYZED)
                {
                    if (attribute.StoreOriginalValue == NorveRel.Search.SearchIndex.IndexFieldAttribute.Store.YES)
                    {
                        // Analyzed fields whose original value is stored get a second field, the name plus "_original", holding
                        // the value before lowercasing. DocumentToIndexItem reads analyzed
                        // properties back from this suffixed field, so the original case is
                        // returned instead of the lowered indexed text.
                        doc.Add(new Field(attribute.FieldNameInIndex + ORIGINAL_TEXT_FIELD_NAME_PREFIX, indexedValue, (Field.Store) attribute.StoreOriginalValue, (Field.Index) NorveRel.Search.SearchIndex.IndexFieldAttribute.Index.NO));
                        storeType = NorveRel.Search.SearchIndex.IndexFieldAttribute.Store.NO;
                    }
                    // Lowercasing comes after the original copy is added, so only the searchable
                    // field loses case: "Wheat Map" is kept as "Wheat Map" under the suffixed name
                    // and indexed as "wheat map".
                    indexedValue = indexedValue.ToLower();
                }

                // The attribute enums are cast by value to Lucene's Field.Store and Field.Index.
                // Fields that are not analyzed keep their case and are stored as the attribute
                // says.
                doc.Add(new Field(attribute.FieldNameInIndex, indexedValue, (Field.Store) storeType, (Field.Index) attribute.AnalyzingAsText));
            }
        }

        /// <summary>
        /// Converts Document to strongly typed item.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Doc"></param>
        /// <returns></returns>
        private static T DocumentToIndexItem<T>(Document Doc) where T : BaseIndexItem, new()
        {
            // Any exception during reflection, parsing or a setter call is caught and turned into
            // a null result.
            try
            {
                Type iType = typeof(T);

                IList<SorlItemProperty> iProps;
                // The binding list for T is built on first use and kept in itemPropertyDict, so
                // later conversions of the same type skip the reflection.
                if (!itemPropertyDict.TryGetValue(iType, out iProps))
                {
                    iProps = new List<SorlItemProperty>();
                    foreach (PropertyInfo pInfo in iType.GetProperties())
                    {
                        var iAttrs = (IndexFieldAttribute)Attribute.GetCustomAttribute(pInfo, typeof(IndexFieldAttribute));
                        // Only properties whose attribute has StoreOriginalValue YES are bound when
                        // converting back. Other indexed properties are left at their default
                        // values on the returned item.
                        if (iAttrs != null && iAttrs.StoreOriginalValue == NorveRel.Search.SearchIndex.IndexFieldAttribute.Store.YES)
                        {
                            iProps.Add(new SorlItemProperty()
                            {
                                Name = pInfo.Name,
                                Type = pInfo.PropertyType,
                                Getter = pInfo.GetGetMethod(),
                                Setter = pInfo.GetSetMethod(),
                                FieldName = iAttrs.FieldNameInIndex,
                                AnalyzingAsText = iAttrs.AnalyzingAsText
                            });
                        }
                    }
                    itemPropertyDict[iType] = iProps;
                }

                T rItem = new T();
                // Tracks whether at least one property was set. A document with none of the bound
                // fields yields null rather than an empty item.
                bool iFilled = false;

                foreach (var pInfo in iProps)
                {
                    if (pInfo.Setter != null)
                    {
                        var fieldName = pInfo.FieldName;

                        if (pInfo.AnalyzingAsText == NorveRel.Search.SearchIndex.IndexFieldAttribute.Index.ANALYZED)
                            fieldName = fieldName + ORIGINAL_TEXT_FIELD_NAME_PREFIX;

                        // If the expected field is absent from the document, the property keeps
                        // its default value.
                        Field fld = (Field)Doc.GetField(fieldName);

                        if (fld != null)
                        {
                            string value = fld.GetStringValue();

                            if (value != null)
                            {
                                // These type checks mirror AddToDoc's encodings, and a value that
                                // fails to parse leaves the property at its default. Types not
                                // listed, such as short, uint, ulong or MapType, are never set
                                // back.
                                if (pInfo.Type == typeof(int?) || pInfo.Type == typeof(int))
                                {
                                    int iIntValue;
                                    if (Int32.TryParse(value, out iIntValue))
                                    {
                                        pInfo.Setter.Invoke(rItem, new object[] { iIntValue });
                                        iFilled = true;
                                    }
                                }
                                else if (pInfo.Type == typeof(long?) || pInfo.Type == typeof(long))
                                {
                                    long iLongValue;
                                    if (Int64.TryParse(value, out iLongValue))
                                    {
                                        pInfo.Setter.Invoke(rItem, new object[] { iLongValue });
                                        iFilled = true;
                                    }
                                }
                                else if (pInfo.Type == typeof(NumId?) || pInfo.Type == typeof(NumId))
                                {
                                    long iLongValue;
                                    if (Int64.TryParse(value, out iLongValue))
                                    {
                                        pInfo.Setter.Invoke(rItem, new object[] { new NumId(iLongValue) });
                                        iFilled = true;
                                    }
                                }
                                else if (pInfo.Type == typeof(double?) || pInfo.Type == typeof(double))
                                {
                                    long iLongValue;
                                    if (Int64.TryParse(value, out iLongValue))
                                    {
                                        // Reverses AddToDoc's bit encoding: 4607182418800017408
                                        // parses to the long whose bits are those of 1.0, giving
                                        // 1.0 exactly.
                                        pInfo.Setter.Invoke(rItem, new object[] { BitConverter.Int64BitsToDouble(iLongValue) });
                                        iFilled = true;
                                    }
                                }
                                else if (pInfo.Type == typeof(bool?) || pInfo.Type == typeof(bool))
                                {
                                    // Only the exact text "1" gives true; "0" or any other text
                                    // sets false.
                                    pInfo.Setter.Invoke(rItem, new object[] { value == BOOL_TRUE_VALUE });
                                    iFilled = true;
                                }
                                else if (pInfo.Type == typeof(string))
                                {
                                    pInfo.Setter.Invoke(rItem, new object[] { value });
                                    iFilled = true;
                                }
                            }
                        }
                    }
                }

                if (iFilled)
                    return rItem;
            }
            catch
            {
                return null;
            }

            // Reached only when no property was filled; for T, which is a class, this is null.
            return default(T);
        }

        #endregion

        #region Public api

        /// <summary>
        /// Adds items to Lucene index.
        /// </summary>
        /// <param name="items">Items that will be added to index. If such item allready exists (same UniqueId), it is deleted first.</param>
        /// <param name="indexPath">Path to index directory</param>
        /// <param name="skipIfExist">Don't add item if it is allready in index (used only for main names)</param>
        /// <param name="tokenSource">Cancelation Token</param>
        /// <returns>Number of added documents.</returns>
        public static int AddToIndex(
            IEnumerable<BaseIndexItem> items,
            string indexPath,
            bool skipIfExist,
            CancellationTokenSource tokenSource = null
            )
        {
            FSDirectory directory;
            bool wasCanceled = false;
            int cntItem = 0;
            try
            {

                // Opens the index directory, creating it if needed, and removes any leftover lock
                // file.
                directory = InitIndexDirectory(indexPath, write: true);
                // The UniqueId field name is looked up once and used both for the existence check
                // and for the delete before each add.
                string uidPropertyIndexName = GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.UniqueId);

                using (var analyzer = new CaseInsensitiveWhitespaceAnalyzer())
                {
                    using (IndexWriter writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        IndexReader reader = null;
                        foreach (BaseIndexItem item in items)
                        {
                            var doc = new Document();

                            // Every public property is visited; AddToDoc ignores those without
                            // IndexFieldAttribute or with a null value.
                            foreach (var prop in item.GetType().GetProperties())
                            {
                                var pAttrs = (IndexFieldAttribute)Attribute.GetCustomAttribute(prop, typeof(IndexFieldAttribute));
                                object pValue = prop.GetValue(item);
                                AddToDoc(doc, prop.PropertyType, pValue, pAttrs);
                            }

                            // Items without a UniqueId are always added, with no skip or replace
                            // step.
                            if (item.UniqueId != null)
                            {
                                // The id is lowercased to match the lowering AddToDoc applies to
                                // analyzed fields.
                                Term uidTerm = new Term(uidPropertyIndexName, item.UniqueId.ToLower());
                                if (skipIfExist)
                                {
                                    // The reader is needed only when skipIfExist is set. It is
                                    // opened on first need and reused for the rest of the loop.
                                    if (reader == null)
                                        reader = DirectoryReader.Open(directory);

                                    // Looks up the uid term among live documents. A null enum
                                    // means the term is absent, and ?? maps that case to
                                    // NO_MORE_DOCS, so an item is skipped only when a live
                                    // document already holds its id. Skipped items are not
                                    // counted.
                                    if ((MultiFields.GetTermDocsEnum(reader, MultiFields.GetLiveDocs(reader), uidTerm.Field, uidTerm.Bytes)?.NextDoc() ?? DocIdSetIterator.NO_MORE_DOCS) != DocIdSetIterator.NO_MORE_DOCS)
                                        continue;
                                }
                                else
                                {
                                    // Without skipIfExist, every existing document with the same
                                    // id is deleted before the new one is added, so the item
                                    // replaces its earlier copy rather than appearing twice.
                                    var query = new TermQuery(uidTerm);
                                    writer.DeleteDocuments(query);
                                }
                            }

                            writer.AddDocument(doc);
                            cntItem++;

                            // Cancellation is checked after the add, so the current item is
                            // already added and counted when the loop stops.
                            if (tokenSource != null && tokenSource.IsCancellationRequested)
                            {
                                wasCanceled = true;
                                break;
                            }

                        }

                        analyzer.Dispose();

                        if (reader != null)
                            reader.Dispose();

                        // After a full run, segments holding deleted documents are merged to
                        // reclaim their space; a canceled run skips this step.
                        if (!wasCanceled)
                            writer.ForceMergeDeletes();
                    }
                }
            }
            catch
            {
            }

            // Any exception inside the try is swallowed, and the count reached so far is returned.
            return cntItem;
        }

        /// <summary>
        /// Optimeize the index. Equvivalent to re-create the index from scratch.
        /// </summary>
        /// <param name="indexPath"></param>
        public static void Optimize(string indexPath)
        {
            FSDirectory directory = InitIndexDirectory(indexPath, write: true);
            using (var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48))
            {
                using (IndexWriter writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                {
                    // Merges all segments into one. Unlike most public methods here, this one lets
                    // exceptions reach the caller.
                    writer.ForceMerge(1);
                }
            }
        }

        /// <summary>
        /// Gets count of documents in the index
        /// </summary>
        /// <param name="indexPath"></param>
        /// <returns></returns>
        public static int GetDocumentsCount(string indexPath)
        {
            // A null or empty path, a missing directory, or any failure while opening the reader
            // all give 0.
            if (String.IsNullOrEmpty(indexPath))
                return 0;

            int count = 0;

            try
            {
                var directory = InitIndexDirectory(indexPath);
                if (directory == null)
                    return 0;

                // NumDocs counts only live documents, so deleted ones are excluded.
                using (var reader = DirectoryReader.Open(directory))
                    count = reader.NumDocs;
            }
            catch
            {
                count = 0;
            }

            return count;
        }

        /// <summary>
        /// Converts search query to Lucene query object
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static Query SearchQueryToLuceneQuery(SearchQuery query, Type typeOfItem)
        {
            // A null query or an UNKNOWN subject gives null instead of a query.
            if (query == null || query.Subject == SearchSubject.UNKNOWN)
                return null;

            bool searchDescs = false;
            bool searchQuals = false;
            // For MARKER and QTL subjects, the query is read as a MarkerSearchQuery to find
            // whether descriptions and qualifier values are searched as well.
            if (query.Subject == SearchSubject.MARKER || query.Subject == SearchSubject.QTL)
            {
                MarkerSearchQuery msq = query as MarkerSearchQuery;
                if ((query as MarkerSearchQuery).SearchDescriptions)
                    searchDescs = true;

                if ((msq).SearchQualifiers)
                    searchQuals = true;
            }

            // bq combines a required keyword part with required filters. bqp holds one optional
            // clause per keyword entry, so at least one entry must match.
            BooleanQuery bq = new BooleanQuery();

            BooleanQuery bqp = new BooleanQuery();

            // BooleanQuery.MaxClauseCount is a global static limit. It is raised to one above the
            // keyword count when needed and is never lowered.
            if (BooleanQuery.MaxClauseCount < (query.KeywordsArray.Length + 1))
                BooleanQuery.MaxClauseCount = query.KeywordsArray.Length + 1;

            foreach (string keyword in query.KeywordsArray)
            {
                // Each entry is split on spaces, and each word gets its own group of field
                // clauses. All groups are added as SHOULD, so any single word is enough: for
                // keywords ["ab c", "x*"], a document with c in Name satisfies the keyword part.
                var individualKeywords = keyword.Split(' ');

                var occurMust = new BooleanQuery();

                foreach (string individualKeyword in individualKeywords)
                {
                    var occurShould = new BooleanQuery();


                    // Words containing '*' or '?' are not matched against ItemId, which is queried
                    // only as a literal term.
                    var containImcharacters = individualKeyword.Contains('*') || individualKeyword.Contains('?');


                    // The KEYWORD topic searches Name, and also Description and qualifier Value
                    // when the marker query flags ask for them.
                    if (query.Topic == SearchTopic.KEYWORD)
                    {
                        occurShould.Add(GetQueryForKeyword(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.Name), individualKeyword, true), Occur.SHOULD);
                        if (searchDescs)
                        {
                            occurShould.Add(GetQueryForKeyword(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.Description), individualKeyword, true), Occur.SHOULD);
                        }
                        if (searchQuals)
                        {
                            occurShould.Add(GetQueryForKeyword(GetPropertyIndexNameFromLambda((QualifierIndexItem o) => o.Value), individualKeyword, true), Occur.SHOULD);
                        }
                    }
                    // NAME on MARKER adds Name, and the next check also adds qualifier Value, so
                    // such a word can match either field.
                    if (query.Topic == SearchTopic.NAME && query.Subject == SearchSubject.MARKER)
                    {
                        occurShould.Add(GetQueryForKeyword(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.Name), individualKeyword, true), Occur.SHOULD);
                    }
                    if (query.Topic == SearchTopic.NAME || query.Topic == SearchTopic.FUNCTION || query.Topic == SearchTopic.QUALIFIER)
                    {
                        occurShould.Add(GetQueryForKeyword(GetPropertyIndexNameFromLambda((QualifierIndexItem o) => o.Value), individualKeyword, true), Occur.SHOULD);
                    }

                    if (!containImcharacters)
                    {
                        // The ID topic, or IdThenKeywords on any topic, adds an exact ItemId
                        // clause without wildcard handling.
                        if (query.Topic == SearchTopic.ID || query.IdThenKeywords)
                        {
                            occurShould.Add(GetQueryForKeyword(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.ItemId), individualKeyword, false), Occur.SHOULD);
                        }

                    }

                    occurMust.Add(occurShould, Occur.SHOULD);
                }

                bqp.Add(occurMust, Occur.SHOULD);
            }

            bq.Add(bqp, Occur.MUST);

            // Map sets filter
            if (query.MapSetIds != null && query.MapSetIds.Count > 0)
            {
                // Any one of the listed map set ids satisfies this filter, and the filter as a
                // whole is required.
                string mapSetIdPropIndexName = GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.MapSetId);
                BooleanQuery mapSetQuery = new BooleanQuery();
                foreach (Qualara.Db.NumId msId in query.MapSetIds)
                {
                    mapSetQuery.Add(GetQueryForKeyword(mapSetIdPropIndexName, msId.ToString(), false), Occur.SHOULD);
                }

                bq.Add(mapSetQuery, Occur.MUST);
            }

            if (query.MapSetAccession != null)
            {
                // MapSetAccession and MapSetName are both matched against the MapSetName index
                // field. Each is lowercased and split into words that must all be present.
                bq.Add(GetQueryForPhrase(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.MapSetName), query.MapSetAccession.ToLower()), Occur.MUST);
            }
            if (query.MapSetName != null)
            {
                bq.Add(GetQueryForPhrase(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.MapSetName), query.MapSetName.ToLower()), Occur.MUST);
            }
            if (query.OrganismName != null)
            {
                // The OrganismName filter works the same way against the OrganismName field.
                bq.Add(GetQueryForPhrase(GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.OrganismName), query.OrganismName.ToLower()), Occur.MUST);
            }

            // Types filter for markers
            if (query.Subject == SearchSubject.MARKER)
            {
                MarkerSearchQuery markerQuery = query as MarkerSearchQuery;
                // The map type filter is skipped when the list is empty or its first entry is an
                // empty string. Otherwise an item must have one of the listed types.
                if (markerQuery != null && markerQuery.MapTypes != null && markerQuery.MapTypes.Count > 0 && markerQuery.MapTypes[0] != "")
                {
                    string mapTypeIndexName = GetPropertyIndexNameFromLambda((MarkerIndexItem o) => o.MapType);
                    BooleanQuery mapTypeQuery = new BooleanQuery();
                    foreach (string mt in markerQuery.MapTypes)
                    {
                        mapTypeQuery.Add(GetQueryForKeyword(mapTypeIndexName, mt, false), Occur.SHOULD);
                    }
                    bq.Add(mapTypeQuery, Occur.MUST);
                }

                // Same rule for marker types: an empty list or an empty first entry adds no
                // filter.
                if (markerQuery != null && markerQuery.MarkerTypes != null && markerQuery.MarkerTypes.Count > 0 && markerQuery.MarkerTypes[0] != "")
                {
                    string markerTypeIndexName = GetPropertyIndexNameFromLambda((MarkerIndexItem o) => o.MarkerType);
                    BooleanQuery markerTypeQuery = new BooleanQuery();
                    foreach (string mt in markerQuery.MarkerTypes)
                    {
                        markerTypeQuery.Add(GetQueryForKeyword(markerTypeIndexName, mt, false), Occur.SHOULD);
                    }
                    bq.Add(markerTypeQuery, Occur.MUST);
                }
            }

            //Type filetr for annotations
            if (query.Subject == SearchSubject.ANNOT && query.Topic != SearchTopic.KEYWORD)
            {
                // For annotations with topic NAME or FUNCTION, only items whose IsName or
                // IsFunction flag was indexed as "1" pass. Other non-KEYWORD topics add no type
                // filter.
                if (query.Topic == SearchTopic.NAME)
                {
                    string isNameIndexName = GetPropertyIndexNameFromLambda((AnnotationQualifierIndexItem o) => o.IsName);
                    BooleanQuery typeFilterQuery = new BooleanQuery();
                    typeFilterQuery.Add(new TermQuery(new Term(isNameIndexName, BOOL_TRUE_VALUE)), Occur.SHOULD);
                    bq.Add(typeFilterQuery, Occur.MUST);
                }
                else if (query.Topic == SearchTopic.FUNCTION)
                {
                    string isFunctionIndexName = GetPropertyIndexNameFromLambda((AnnotationQualifierIndexItem o) => o.IsFunction);
                    BooleanQuery typeFilterQuery = new BooleanQuery();
                    typeFilterQuery.Add(new TermQuery(new Term(isFunctionIndexName, BOOL_TRUE_VALUE)), Occur.SHOULD);
                    bq.Add(typeFilterQuery, Occur.MUST);
                }
            }

            return bq;
        }

        /// <summary>
        /// Gets items by provided ids
        /// </summary>
        /// <param name="IdList"></param>
        /// <param name="indexPath"></param>
        /// <param name="maxHits"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetByIds<T>(
            IEnumerable<Qualara.Db.NumId> IdList,
            string indexPath,
            int maxHits = 10000
            ) where T : BaseIndexItem, new()
        {
            List<T> results = null;

            FSDirectory directory;

            try
            {
                // A missing index directory gives null, not an empty list.
                directory = InitIndexDirectory(indexPath);
                if (directory == null)
                    return null;

                using (var reader = DirectoryReader.Open(directory))
                {
                    var searcher = new IndexSearcher(reader);
                    {
                        string iuIndexPropertyName = GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.ItemId);

                        results = new List<T>();
                        foreach (var id in IdList)
                        {
                            // Each id is looked up as a term on ItemId using its ToString text
                            // unchanged, and only the top hit is taken, so each id gives at most
                            // one result. Ids with no hit, or whose document converts to null, are
                            // left out; results can be shorter than IdList but keep its order.
                            TermQuery query = new TermQuery(new Term(iuIndexPropertyName, id.ToString()));

                            var docs = searcher.Search(query, 1).ScoreDocs;
                            if (docs == null || !docs.Any())
                                continue;

                            var doc = docs[0];

                            T item = DocumentToIndexItem<T>(searcher.Doc(doc.Doc));
                            if (item != null)
                            {
                                results.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // On an exception, the list built so far is returned, or null if the failure came
            // before the list was created.
            return results;
        }

        /// <summary>
        /// Gets search results by provided keywords and types and count limits
        /// </summary>
        /// <param name="searchQuery"></param>
        /// <param name="indexPath"></param>
        /// <param name="totalHits">out variable used with skip filter</param>
        /// <param name="maxHits"></param>
        /// <returns></returns>
        public static IEnumerable<T> Search<T>(
            SearchQuery searchQuery,
            string indexPath,
            ref int totalHits,
            int maxHits = 10000
            ) where T : BaseIndexItem, new()
        {
            // The query is built outside the try, so exceptions while building it reach the
            // caller.
            Query query = SearchQueryToLuceneQuery(searchQuery, typeof(T));
            List<T> results = null;

            FSDirectory directory;
            
            try
            {
                // With no index directory the result is null and totalHits keeps its incoming
                // value.
                directory = InitIndexDirectory(indexPath);
                if (directory == null)
                    return null;

                using (var reader = DirectoryReader.Open(directory))
                {
                    var searcher = new IndexSearcher(reader);
                    {
                        // Lucene needs a positive hit count, so a maxHits of zero or less still
                        // asks for one document.
                        var tds = searcher.Search(query, Math.Max(maxHits, 1));
                        // totalHits reports every match, which can exceed the number of documents
                        // loaded when maxHits caps the result.
                        totalHits = tds.TotalHits;
                        var docs = tds.ScoreDocs;
                        results = new List<T>(docs.Length);

                        for (int i = 0; i < docs.Length; i++)
                        {
                            ScoreDoc doc = docs[i];

                            // Documents whose stored fields bind to nothing are dropped, so
                            // results can hold fewer items than ScoreDocs. They stay in score
                            // order.
                            T item = DocumentToIndexItem<T>(searcher.Doc(doc.Doc));
                            if (item != null)
                            {
                                results.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Exceptions inside the try are swallowed, and the caller gets the partial list or
            // null.
            return results;
        }

        /// <summary>
        /// Accepts only the ASCII digits 0 to 9; an empty string returns true.
        /// </summary>
        private static bool DigitsOnly(string s)
        {
            var length = s.Length;
            for (int i = 0; i < length; i++)
            {
                char curChar = s[i];
                if (curChar < '0' || curChar > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Digit-only entries are treated as map set ids and all others as map set names, each
        /// lowercased with wildcards allowed, and any matching entry selects a document. For ["42",
        /// "Wheat*"], the query matches the MapSetId field on 42 or the MapSetName field on wheat*.
        /// </summary>
        private static Query MapSetsListToQuery(IList<string> mapSets)
        {
            var propMSIdField = GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.MapSetId);
            var propMSNameField = GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.MapSetName);

            BooleanQuery bq = new BooleanQuery();
            foreach (string mapset in mapSets)
            {
                var query = GetQueryForKeyword(DigitsOnly(mapset) ? propMSIdField : propMSNameField, mapset);
                bq.Add(query, Occur.SHOULD);
            }

            return bq;
        }

        /// <summary>
        /// Delete all items from Lucene index.
        /// </summary>
        /// <param name="indexPath">Path to index directory</param>
        /// <returns>True / False</returns>
        public static bool DeleteAll(string indexPath)
        {
            bool wasDeleted = false;
            try
            {
                FSDirectory directory = InitIndexDirectory(indexPath, write: true);

                using (var analyzer = new CaseInsensitiveWhitespaceAnalyzer())
                {
                    using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        // Removes every document. The change is committed when the writer is
                        // disposed at the end of the using block.
                        writer.DeleteAll();
                    }
                    // Set only after the writer was disposed without an exception.
                    wasDeleted = true;
                }
            }
            catch
            {
            }

            return wasDeleted;
        }

        /// <summary>
        /// Delete items from Lucene index based on mapsets that they refer.
        /// </summary>
        /// <param name="indexPath">Path to index directory.</param>
        /// <param name="mapSets">Collection of mapsets of which items should be removed.</param>
        /// <returns>True/False</returns>
        public static bool DeleteMapSets(string indexPath, IList<string> mapSets)
        {
            // A null or empty list returns false without opening the index.
            if (mapSets == null || mapSets.Count == 0)
                return false;

            bool wasDeleted = false;
            try
            {
                FSDirectory directory = InitIndexDirectory(indexPath, write: true);

                using (var analyzer = new CaseInsensitiveWhitespaceAnalyzer())
                {
                    using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        // field name with original letter case must be used!!
                        writer.DeleteDocuments(MapSetsListToQuery(mapSets));
                    }
                    // True means the delete ran without an exception, not that any document
                    // matched.
                    wasDeleted = true;
                }
            }
            catch
            {
            }

            return wasDeleted;
        }

        /// <summary>
        /// Delete item from Lucene index based on its group key.
        /// 
        /// This is used to delete item from index based on organism when user deletes pandemap state associated with that organism.
        /// </summary>
        /// <param name="indexPath">Path to index directory.</param>
        /// <param name="groupKey">Key of the group.</param>
        /// <returns>True/False</returns>
        public static bool DeleteGroupKey(string indexPath, string groupKey)
        {
            // A null or empty key returns false without opening the index.
            if (String.IsNullOrEmpty(groupKey))
                return false;

            bool wasDeleted = false;
            try
            {
                FSDirectory directory = InitIndexDirectory(indexPath, write: true);

                using (var analyzer = new CaseInsensitiveWhitespaceAnalyzer())
                {
                    using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        string groupKeyPropName = GetPropertyIndexNameFromLambda((BaseIndexItem o) => o.GroupKey);
                        // The group key is used as an exact term without lowercasing, so it must
                        // match the indexed text exactly.
                        writer.DeleteDocuments(new Term(groupKeyPropName, groupKey));
                    }
                    wasDeleted = true;
                }
            }
            catch
            {

            }

            // Any exception while opening the directory or writing is swallowed, leaving the
            // result false.
            return wasDeleted;
        }
        #endregion
    }
}
