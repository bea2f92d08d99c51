/*
 * Converts search index items to and from flat JSON objects, choosing the fields from properties
 * that carry SolrFieldAttribute and naming each JSON key by the attribute's FieldNameInIndex.
 * ToJson wraps the output of a per-type compiled expression in braces. FromJson reads the
 * item-type field, creates the matching BaseSolrItem subclass and fills its properties through
 * cached reflection metadata. Each direction keeps a per-concrete-type cache in an instance
 * dictionary, built on first use under a lock on that dictionary, so one serializer instance can
 * be shared and pays the build cost once per type. A second, expression-compiled deserializer with
 * its own cache exists beside the reflection one.
 */
namespace EvtaTo.Search.SolrSearch
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text;

    using Qualara.Db;

    using static NorveRel.CommonModels.Maps;
    using NorveRel.Search.SolrSearch;

    using ServiceStack.Text;

    public class SolrItemJsonSerializer
    {
        /// <summary>
        /// Method handles are resolved once per process and embedded in the generated expression
        /// trees as call targets; the double overload takes an IFormatProvider so the invariant
        /// culture can be passed in.
        /// </summary>
        private static MethodInfo SB_APPEND_STRING = typeof(StringBuilder).GetMethod("Append", new Type[] { typeof(string) });
        private static MethodInfo INT_TO_STRING = typeof(int).GetMethod("ToString", Type.EmptyTypes);
        private static MethodInfo NUMID_TO_STRING = typeof(NumId).GetMethod("ToString", Type.EmptyTypes);
        private static MethodInfo LONG_TO_STRING = typeof(long).GetMethod("ToString", Type.EmptyTypes);
        private static MethodInfo DOUBLE_TO_STRING = typeof(double).GetMethod("ToString", new Type[] { typeof(System.IFormatProvider) });

        /// <summary>
        /// ServiceStack's object-and-Type overloads, used for strings, MapType and lists so that
        /// quoting and escaping come from the library rather than hand-built text.
        /// </summary>
        private static MethodInfo OBJECT_TO_JSON = typeof(JsonSerializer).GetMethod("SerializeToString", new Type[] { typeof(object), typeof(Type) });
        private static MethodInfo JSON_TO_OBJECT = typeof(JsonSerializer).GetMethod("DeserializeFromString", new Type[] { typeof(string), typeof(Type) });

        /// <summary>
        /// ContainsKey is taken from Dictionary&lt;string, string&gt;, and the generated code calls
        /// it on a JsonObject instance, so it works because JsonObject is that dictionary type.
        /// </summary>
        private static MethodInfo CONTAIN_DICT = typeof(Dictionary<string, string>).GetMethod("ContainsKey", new Type[] { typeof(string) });
        private static MethodInfo GET_FROM_JSON_OBJECT = typeof(JsonObject).GetMethod("GetUnescaped", new Type[] { typeof(string) });

        /// <summary>
        /// Booleans are stored in the index as the integers 1 and 0; FromJsonBaseProperties treats
        /// only 1 as true, so any other integer reads back as false.
        /// </summary>
        public const int BOOL_TRUE_VALUE = 1;
        public const int BOOL_FALSE_VALUE = 0;

        /// <summary>
        /// Keyed by the runtime type of the item, so each subclass gets its own compiled writer.
        /// </summary>
        private Dictionary<Type, Action<BaseSolrItem, StringBuilder>> serializationFuncDict = new Dictionary<Type, Action<BaseSolrItem, StringBuilder>>();

        private void ToJsonBaseProperties(BaseSolrItem baseItem, StringBuilder output)
        {
            Type baseItemType = baseItem.GetType();
            Action<BaseSolrItem, StringBuilder> action;

            // Double-checked lookup: the common path reads the cache without locking, and only a
            // miss takes the lock and checks again so two threads do not both compile the same
            // type.
            if (serializationFuncDict.TryGetValue(baseItemType, out action) == false)
            {
                lock (serializationFuncDict)
                {
                    if (serializationFuncDict.TryGetValue(baseItemType, out action) == false)
                    {
                        //start define source code
                        ParameterExpression pBaseItem = Expression.Parameter(typeof(object), "baseItem");
                        // Block-local flag that decides whether a comma goes before the next
                        // field; it is reset to true at the start of every call, so each item
                        // starts its own comma-separated list.
                        ParameterExpression pFirst = Expression.Parameter(typeof(bool), "first");
                        ParameterExpression pOutput = Expression.Parameter(typeof(StringBuilder), "output");
                        List<Expression> lines = new List<Expression>();
                        lines.Add(Expression.Assign(pFirst, Expression.Constant(true)));

                        // Fields are written in the order reflection returns the properties;
                        // properties without SolrFieldAttribute are ignored, and attributed ones
                        // without a public getter are passed over by the next check.
                        foreach (PropertyInfo propertyInfo in baseItemType.GetProperties())
                        {
                            SolrFieldAttribute solrFAttr = (SolrFieldAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(SolrFieldAttribute));
                            if (solrFAttr != null)
                            {
                                var getter = propertyInfo.GetGetMethod();
                                if (getter == null) continue;

                                Type propertyType = propertyInfo.PropertyType;

                                // The untyped parameter is cast to the concrete runtime type so
                                // the property getter can be called directly, without reflection
                                // at run time.
                                MethodCallExpression propertyValue = Expression.Call(Expression.Convert(pBaseItem, baseItemType), getter);
                                // Common prefix for every field: an optional comma, then the
                                // quoted key and a colon. For FieldNameInIndex "x" on the second
                                // written field this appends ,"x": to the output.
                                List<Expression> body = new List<Expression>(new Expression[] {
                                    Expression.IfThenElse(pFirst, Expression.Assign(pFirst, Expression.Constant(false)), Expression.Call(pOutput, SB_APPEND_STRING, Expression.Constant(","))),
                                    Expression.Call(pOutput, SB_APPEND_STRING, Expression.Constant("\"")),
                                    Expression.Call(pOutput, SB_APPEND_STRING, Expression.Constant(solrFAttr.FieldNameInIndex)),
                                    Expression.Call(pOutput, SB_APPEND_STRING, Expression.Constant("\":"))
                                });

                                //first part of condition
                                bool sourceCanBeNull = (propertyType.IsValueType == false || Nullable.GetUnderlyingType(propertyType) != null);

                                //conversion
                                if (propertyType == typeof(string))
                                {
                                    // Strings go through the JSON serializer, which adds the
                                    // surrounding quotes and escapes the content.
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(OBJECT_TO_JSON, Expression.Convert(propertyValue, typeof(object)), Expression.Constant(propertyType))));
                                }
                                else if (propertyType == typeof(MapType))
                                {
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(OBJECT_TO_JSON, Expression.Convert(propertyValue, typeof(object)), Expression.Constant(propertyType))));
                                }
                                else if (propertyType == typeof(NumId?) || propertyType == typeof(NumId))
                                {
                                    // Nullable values are unwrapped with a Convert to the
                                    // underlying type; this only runs inside the null check added
                                    // below, so a null value never reaches the conversion.
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(Expression.Convert(propertyValue, typeof(NumId)), NUMID_TO_STRING)));
                                }
                                else if (propertyType == typeof(int) || propertyType == typeof(int?))
                                {
                                    // Integers are appended as their plain decimal text with no
                                    // quotes, giving a JSON number.
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(Expression.Convert(propertyValue, typeof(int)), INT_TO_STRING)));
                                }
                                else if (propertyType == typeof(long) || propertyType == typeof(long?))
                                {
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(Expression.Convert(propertyValue, typeof(long)), LONG_TO_STRING)));
                                }
                                else if (propertyType == typeof(double) || propertyType == typeof(double?))
                                {
                                    // InvariantCulture keeps the decimal separator a dot whatever
                                    // the thread culture is, so 2.5 is written as 2.5 and not 2,5.
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(Expression.Convert(propertyValue, typeof(double)), DOUBLE_TO_STRING, Expression.Constant(System.Globalization.CultureInfo.InvariantCulture))));
                                }
                                else if (propertyType == typeof(bool) || propertyType == typeof(bool?))
                                {
                                    // Emits the constant text "1" or "0" chosen by the property
                                    // value, matching the integer encoding that
                                    // FromJsonBaseProperties parses.
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING,
                                        Expression.Condition(
                                            Expression.Convert(propertyValue, typeof(bool)),
                                            Expression.Constant(BOOL_TRUE_VALUE.ToString()),
                                            Expression.Constant(BOOL_FALSE_VALUE.ToString())
                                            )
                                        ));
                                }
                                else if (propertyType == typeof(List<long>) || propertyType == typeof(IList<long>) || propertyType == typeof(ICollection<long>) || propertyType == typeof(IEnumerable<long>) ||
                                    propertyType == typeof(List<string>) || propertyType == typeof(IList<string>) || propertyType == typeof(ICollection<string>) || propertyType == typeof(IEnumerable<string>) ||
                                    propertyType == typeof(List<double>) || propertyType == typeof(IList<double>) || propertyType == typeof(ICollection<double>) || propertyType == typeof(IEnumerable<double>)
                                )
                                {
                                    // Lists of long, string or double, under any of the four
                                    // listed declared shapes, are written as JSON arrays by the
                                    // library serializer.
                                    body.Add(Expression.Call(pOutput, SB_APPEND_STRING, Expression.Call(OBJECT_TO_JSON, Expression.Convert(propertyValue, typeof(object)), Expression.Constant(propertyType))));
                                }
                                else throw new Exception("Unknown serialization type " + propertyType);


                                // Reference and Nullable properties are wrapped in a null test
                                // that covers the whole body, key included, so a null property
                                // produces no key at all; non-nullable value types are always
                                // written. An item whose only fields are a long 5 under "x" and a
                                // null string under "t" serializes to {"x":5}.
                                if (sourceCanBeNull)
                                {
                                    var block = Expression.Block(body);

                                    ConditionalExpression condition = Expression.IfThen(
                                        Expression.NotEqual(Expression.Convert(propertyValue, typeof(object)), Expression.Constant(null, typeof(object))),
                                        block);
                                    lines.Add(condition);
                                }
                                else
                                {
                                    // Any property type not matched above throws while the writer
                                    // is being built, before anything is cached, so every later
                                    // call for that item type throws the same exception again.
                                    lines.AddRange(body);
                                }
                            }
                        }

                        // pFirst is declared as a block variable rather than a lambda parameter,
                        // so callers pass only the item and the builder.
                        var body2 = Expression.Block(new ParameterExpression[] { pFirst }, lines);
                        //finish define source code
                        action = Expression.Lambda<Action<BaseSolrItem, StringBuilder>>(body2, new ParameterExpression[] { pBaseItem, pOutput }).Compile();

                        // Stored only after a successful compile, still inside the lock, so
                        // readers outside the lock either miss or see a finished delegate.
                        serializationFuncDict[baseItemType] = action;
                    }
                }
            }

            // Runs outside the lock; the compiled delegate only reads the item and appends to the
            // caller's builder.
            action(baseItem, output);
        }

        /// <summary>
        /// The compiled writer emits only the comma-separated members, so the braces are added
        /// here; an item with no written fields gives {}.
        /// </summary>
        public string ToJson(BaseSolrItem baseItem)
        {
            StringBuilder jsonFragment = new StringBuilder();

            jsonFragment.Append('{');

            ToJsonBaseProperties(baseItem, jsonFragment);

            jsonFragment.Append('}');

            return jsonFragment.ToString();
        }

        /// <summary>
        /// Cache for the compiled deserializer, keyed by the concrete type of the item being
        /// filled.
        /// </summary>
        private Dictionary<Type, Action<JsonObject, BaseSolrItem>> deserializationFuncDict = new Dictionary<Type, Action<JsonObject, BaseSolrItem>>();

        /// <summary>
        /// Builds, once per type, a compiled action that for each attributed property with a public
        /// setter checks whether the JSON object has that key, reads the unescaped value and
        /// converts it. Property types outside the listed branches are passed over by continue, so
        /// they stay untouched.
        /// </summary>
        private void FromJsonBaseProperties_Reflection(JsonObject jsonObject, BaseSolrItem outputItem)
        {
            Type baseItemType = outputItem.GetType();
            Action<JsonObject, BaseSolrItem> action;

            if (deserializationFuncDict.TryGetValue(baseItemType, out action) == false)
            {
                lock (deserializationFuncDict)
                {
                    if (deserializationFuncDict.TryGetValue(baseItemType, out action) == false)
                    {
                        //start define source code
                        ParameterExpression pOutputItem = Expression.Parameter(typeof(BaseSolrItem), "outputItem");
                        ParameterExpression pJsonObject = Expression.Parameter(typeof(JsonObject), "jsonObject");
                        // Single block variable reused by every field to hold the value just read
                        // from the JSON object.
                        ParameterExpression pFieldValue = Expression.Parameter(typeof(string), "fieldValue");
                        var solrItemRef = Expression.Convert(pOutputItem, baseItemType);

                        List<Expression> lines = new List<Expression>();

                        foreach (PropertyInfo propertyInfo in baseItemType.GetProperties())
                        {
                            SolrFieldAttribute solrFAttr = (SolrFieldAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(SolrFieldAttribute));
                            if (solrFAttr != null)
                            {
                                var setter = propertyInfo.GetSetMethod();
                                if (setter == null) continue;

                                Type propertyType = propertyInfo.PropertyType;

                                //value conersion
                                List<Expression> conversions = new List<Expression>();
                                if (propertyType == typeof(string))
                                {
                                    // Strings are assigned directly from the unescaped value,
                                    // without further parsing.
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(pFieldValue, propertyType)));
                                }
                                else if (propertyType == typeof(MapType))
                                {
                                    // Other types are parsed by the library deserializer into an
                                    // object and then cast or unboxed to the property type; an
                                    // exception raised there is not caught inside the generated
                                    // code.
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(Expression.Call(JSON_TO_OBJECT, pFieldValue, Expression.Constant(propertyType)), propertyType)));
                                }
                                else if (propertyType == typeof(NumId?) || propertyType == typeof(NumId))
                                {
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(Expression.Call(JSON_TO_OBJECT, pFieldValue, Expression.Constant(propertyType)), propertyType)));
                                }
                                else if (propertyType == typeof(int) || propertyType == typeof(int?))
                                {
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(Expression.Call(JSON_TO_OBJECT, pFieldValue, Expression.Constant(propertyType)), propertyType)));
                                }
                                else if (propertyType == typeof(double) || propertyType == typeof(double?))
                                {
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(Expression.Call(JSON_TO_OBJECT, pFieldValue, Expression.Constant(propertyType)), propertyType)));
                                }
                                else if (propertyType == typeof(List<string>) || propertyType == typeof(IList<string>) || propertyType == typeof(ICollection<string>) || propertyType == typeof(IEnumerable<string>))
                                {
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(Expression.Call(JSON_TO_OBJECT, pFieldValue, Expression.Constant(propertyType)), propertyType)));
                                }
                                else if (propertyType == typeof(bool) || propertyType == typeof(bool?))
                                {
                                    conversions.Add(Expression.Call(solrItemRef, setter, Expression.Convert(Expression.Call(JSON_TO_OBJECT, pFieldValue, Expression.Constant(propertyType)), propertyType)));
                                }
                                else continue;

                                if (conversions.Count > 0)
                                {
                                    // The read of the value is placed first in the field's block,
                                    // so it only happens after the ContainsKey test below has
                                    // passed.
                                    conversions.Insert(0, Expression.Assign(pFieldValue, Expression.Call(pJsonObject, GET_FROM_JSON_OBJECT, Expression.Constant(solrFAttr.FieldNameInIndex))));

                                    //condition
                                    lines.Add(Expression.IfThen(Expression.IsTrue(Expression.Call(pJsonObject, CONTAIN_DICT, Expression.Constant(solrFAttr.FieldNameInIndex))),
                                        Expression.Block(conversions)));
                                }
                            }
                        }

                        // fieldValue is scoped to the whole block, so one local is shared by all
                        // fields.
                        var body2 = Expression.Block(new ParameterExpression[] { pFieldValue }, lines);
                        //finish define source code
                        action = Expression.Lambda<Action<JsonObject, BaseSolrItem>>(body2, new ParameterExpression[] { pJsonObject, pOutputItem }).Compile();

                        deserializationFuncDict[baseItemType] = action;
                    }
                }
            }

            action(jsonObject, outputItem);
        }

        /// <summary>
        /// Fills outputItem from the raw string values in jsonObject using cached reflection
        /// metadata. A missing key, an unparsable number, or a failed MapType or list
        /// deserialization leaves that property at whatever value it already held instead of
        /// throwing.
        /// </summary>
        private void FromJsonBaseProperties(JsonObject jsonObject, BaseSolrItem outputItem)
        {
            Type baseItemType = outputItem.GetType();

            List<SorlItemProperty> itemPropertyList;
            // Same double-checked pattern as the serializer cache, but it stores property metadata
            // instead of compiled code.
            if (itemPropertyDict.TryGetValue(baseItemType, out itemPropertyList) == false)
            {
                lock (itemPropertyDict)
                {
                    if (itemPropertyDict.TryGetValue(baseItemType, out itemPropertyList) == false) // check is item is already defined
                    {
                        itemPropertyList = new List<SorlItemProperty>();
                        foreach (PropertyInfo propertyInfo in baseItemType.GetProperties())
                        {
                            SolrFieldAttribute solrFAttr = (SolrFieldAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(SolrFieldAttribute));
                            if (solrFAttr != null)
                            {
                                // Getter and Setter are null when the property has no public
                                // accessor; those entries stay in the list and are filtered when
                                // values are applied.
                                itemPropertyList.Add(new SorlItemProperty { Name = propertyInfo.Name, Type = propertyInfo.PropertyType, Getter = propertyInfo.GetGetMethod(), Setter = propertyInfo.GetSetMethod(), FieldName = solrFAttr.FieldNameInIndex });
                            }
                        }
                        itemPropertyDict[baseItemType] = itemPropertyList;
                    }
                }
            }

            string fieldValue;
            // Declared outside the loop because TryParseDouble takes it by ref; its value is only
            // used after a successful parse.
            double dNumber = 0;
            foreach (SorlItemProperty itemProperty in itemPropertyList)
            {
                if (itemProperty.Setter == null) continue;
                fieldValue = null;
                // Keys absent from the JSON leave the property as set by the item's constructor.
                if (jsonObject.TryGetValue(itemProperty.FieldName, out fieldValue) == false) continue;

                if (itemProperty.Type == typeof(string))
                {
                    // The string value from the JSON object is assigned exactly as the dictionary
                    // holds it.
                    itemProperty.Setter.Invoke(outputItem, new object[] { fieldValue });
                }
                else if (itemProperty.Type == typeof(NorveRel.CommonModels.Maps.MapType))
                {
                    // Deserialization errors are swallowed and the field is skipped, so one
                    // malformed value does not abort the whole item.
                    try
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { JsonSerializer.DeserializeFromString(fieldValue, itemProperty.Type) });
                    }
                    catch
                    {
                        continue;
                    }
                }
                else if (itemProperty.Type == typeof(NumId?) || itemProperty.Type == typeof(NumId))
                {
                    // The stored value is parsed as a long and wrapped in NumId; the boxed NumId
                    // can be passed to both NumId and NumId? setters. Text that is not a whole
                    // number leaves the property unset.
                    if (long.TryParse(fieldValue, out long numId))
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { new NumId(numId) });
                    }
                }
                else if (itemProperty.Type == typeof(int) || itemProperty.Type == typeof(int?))
                {
                    if (int.TryParse(fieldValue, out int number))
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { number });
                    }
                }
                else if (itemProperty.Type == typeof(long) || itemProperty.Type == typeof(long?))
                {
                    if (long.TryParse(fieldValue, out long number))
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { number });
                    }
                }
                else if (itemProperty.Type == typeof(double) || itemProperty.Type == typeof(double?))
                {
                    // Parsing is delegated to the shared utility; the setter is only called when
                    // it reports success.
                    if (Qualara.Common.QualaraUtil.TryParseDouble(fieldValue, ref dNumber, true))
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { dNumber });
                    }
                }
                else if (itemProperty.Type == typeof(bool) || itemProperty.Type == typeof(bool?))
                {
                    // Reads the 1 or 0 integer encoding: "1" sets true, "0" or any other integer
                    // sets false, and text such as "true" fails int.TryParse and leaves the
                    // property unchanged.
                    if (int.TryParse(fieldValue, out int boolValue))
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { (boolValue == BOOL_TRUE_VALUE) });
                    }
                }
                else if (itemProperty.Type == typeof(List<string>) || itemProperty.Type == typeof(IList<string>) || itemProperty.Type == typeof(ICollection<string>) || itemProperty.Type == typeof(IEnumerable<string>) ||
                    itemProperty.Type == typeof(List<long>) || itemProperty.Type == typeof(IList<long>) || itemProperty.Type == typeof(ICollection<long>) || itemProperty.Type == typeof(IEnumerable<long>) ||
                    itemProperty.Type == typeof(List<double>) || itemProperty.Type == typeof(IList<double>) || itemProperty.Type == typeof(ICollection<double>) || itemProperty.Type == typeof(IEnumerable<double>)
                )
                {
                    // Lists of string, long and double are read back through the library
                    // deserializer, with failures skipped the same way as MapType.
                    try
                    {
                        itemProperty.Setter.Invoke(outputItem, new object[] { JsonSerializer.DeserializeFromString(fieldValue, itemProperty.Type) });
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Per-property metadata cached for one item type: the CLR property type, its public
        /// accessors and the index field name used as the JSON key.
        /// </summary>
        private struct SorlItemProperty
        {
            public string Name { get; set; }
            public Type Type { get; set; }
            
            public MethodInfo Setter { get; set; }
            public MethodInfo Getter { get; set; }

            public string FieldName { get; set; }
        }

        /// <summary>
        /// Metadata cache keyed by the concrete item type, filled by FromJsonBaseProperties under a
        /// lock on this dictionary.
        /// </summary>
        private Dictionary<Type, List<SorlItemProperty>> itemPropertyDict = new Dictionary<Type, List<SorlItemProperty>>();

        /// <summary>
        /// Returns null when the type field is missing, is not an integer, or names no known item
        /// type; otherwise returns a new item with every readable field filled.
        /// </summary>
        public BaseSolrItem FromJson(string jsonString)
        {
            var jsonObject = JsonObject.Parse(jsonString);
            string itemTypeStr = null;
           
            // The type discriminator must be present before any properties are read, because it
            // decides which class to instantiate.
            if(jsonObject.TryGetValue(BaseSolrItem.FIELD_NAME_ITEM_TYPE, out itemTypeStr) == false)
            {
                return null;
            }

            int itemType = 0;
            // A value like "3" parses to 3 and selects QtlSolrItem below, while "abc" returns null
            // here.
            if (int.TryParse(itemTypeStr, out itemType) == false)
            {
                return null;
            }
            BaseSolrItem outputItem;
            // Fixed mapping from stored type codes to item classes; case order does not matter, so
            // code 7 listed before 5 has no effect on matching.
            switch (itemType)
            {
                case 1: outputItem = new AnnotSolrItem(); break;
                case 2: outputItem = new MarkerSolrItem(); break;
                case 3: outputItem = new QtlSolrItem(); break;
                case 4: outputItem = new QualifierSolrItem(); break;
                case 7: outputItem = new MapSetSolrItem(); break;
                case 5: outputItem = new MapSolrItem(); break;
                case 6: outputItem = new TrackSolrItem(); break;
                default: return null;
            }

            // Properties are filled after construction, so values from the JSON override the
            // constructor defaults only for the keys that are present and parse.
            FromJsonBaseProperties(jsonObject, outputItem);

            return outputItem;        
        }
    }
}
