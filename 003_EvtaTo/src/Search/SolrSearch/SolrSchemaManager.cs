/*
 * Brings a Solr core's schema in line with what the indexed item classes need. The constructor
 * builds the custom field type definitions and loads the current schema into name-keyed
 * dictionaries. CheckShema then checks custom field types first, then regular fields collected by
 * reflection from SolrFieldAttribute properties, then dynamic fields. In report mode each check
 * only logs problems and returns false. In update mode it deletes and re-adds wrong types or
 * fields through SolrCoreClient, reloads the schema and checks again. Types come before fields
 * because replacing a type deletes the fields that use it, and the field pass adds them back.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using static NorveRel.CommonModels.Maps;
using NorveRel.Search.SolrSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvtaTo.Search.SolrSearch
{
    public class SolrSchemaManager
    {
        /// <summary>
        /// Optional; every log call uses ?., so a null logger silences all reporting.
        /// </summary>
        public IMessageLogger Logger { get; set; } = null;

        private SolrCoreClient SolrClient { get; set; }
        /// <summary>
        /// Last schema read from Solr, null if GetSchema returned null. It can be set from outside,
        /// but the lookup dictionaries are rebuilt only by ReloadSchema.
        /// </summary>
        public SolrSchema Schema { get; set; }
        public IQualaraDbSolrItemDao CrsDbSolrDao { get; set; }

        /// <summary>
        /// Name-keyed views of Schema built by ReloadSchema. They stay null until a schema loads
        /// and keep their old contents if a later load returns null.
        /// </summary>
        private IDictionary<string, SolrField> schemaFields;
        private IDictionary<string, SolrFieldType> schemaFieldTypes;
        private IDictionary<string, SolrField> schemaDynamicFields;

        /// <summary>
        /// The only type this class defines itself, in GetCustomFieldTypes. The other names are
        /// only referenced by fields, and GetNotValidFields reports a field as invalid when its
        /// required type is absent from the schema.
        /// </summary>
        private const string SOLR_TEXT_WHITE_SPACE_TYPE = "text_names";
        private const string SOLR_DOUBLE_TYPE = "pdouble";
        private const string SOLR_STRING_TYPE = "string";
        private const string SOLR_TEXT_TYPE = "text_en";
        private const string SOLR_INT_TYPE = "pint";
        private const string SOLR_LONG_TYPE = "plong";

        public SolrSchemaManager(SolrCoreClient solrClient, IQualaraDbSolrItemDao solrDao)
        {
            SolrClient = solrClient;
            CrsDbSolrDao = solrDao;
            // customFieldTypes must be set before any check, because GetNotValidFields and
            // CheckNeededFieldsTypes read it. ReloadSchema then fills the lookups those checks
            // use.
            customFieldTypes = GetCustomFieldTypes();
            ReloadSchema();
        }

        /// <summary>
        /// Defines the field types this class creates in Solr when they are absent or different.
        /// The one text type here has identical index and query analyzers, so stored text and query
        /// text are split and lowercased the same way.
        /// </summary>
        private IDictionary<string, SolrFieldType> GetCustomFieldTypes()
        {
            // Tokens are runs of characters other than space, parentheses, braces, square
            // brackets, ?, |, ;, comma and slash. For example "Abc(Def)" becomes the tokens "Abc"
            // and "Def", which the filter then lowercases.
            string square_patern = @"[^ \(\)\{\}\[\]\?\|;,/]+";

            return new Dictionary<string, SolrFieldType>()
            {
                [SOLR_TEXT_WHITE_SPACE_TYPE] = new SolrFieldType()
                {
                    Name = SOLR_TEXT_WHITE_SPACE_TYPE,
                    AutoGeneratePhraseQueries = false,
                    PositionIncrementGap = 100,
                    Class = "solr.TextField",
                    IndexAnalyzer = new SolrAnalyzer()
                    {
                        Tokenizer = new SolrTokenizer()
                        {
                            Class = "solr.SimplePatternTokenizerFactory",
                            Pattern = square_patern
                        },
                        Filter = new List<SolrTokenizer>() {
                            new SolrTokenizer() {
                                // Lowercasing at both index and query time makes matches on this
                                // type case-insensitive.
                                Class = "solr.LowerCaseFilterFactory",
                            }
                        }
                    },
                    QueryAnalyzer = new SolrAnalyzer()
                    {
                        Tokenizer = new SolrTokenizer()
                        {
                            Class = "solr.SimplePatternTokenizerFactory",
                            Pattern = square_patern
                        },
                        Filter = new List<SolrTokenizer>() {
                            new SolrTokenizer() {
                                Class = "solr.LowerCaseFilterFactory",
                            }
                        }
                    },
                    DocValues = false,
                    MultiValued = false,
                    Indexed = true,
                    Stored = true
                }
            };
        }

        /// <summary>
        /// Custom types keyed by name. CheckNeededFieldsTypes compares each one against the schema,
        /// and GetNotValidFields requires a field whose needed type is listed here to use exactly
        /// that type name.
        /// </summary>
        IDictionary<string, SolrFieldType> customFieldTypes;

        /// <summary>
        /// Maps the attribute's analysis mode to a Solr type name. ANALYZED_TEXT gives text_en,
        /// ANALYZED_WORDS gives text_names, and any other value, NO included, gives the plain
        /// string type.
        /// </summary>
        private string GetFieldTypeForTextIndexType(SolrFieldAttribute.Index indexType)
        {
            string fieldType = SOLR_STRING_TYPE;
            if (indexType == SolrFieldAttribute.Index.ANALYZED_TEXT)
            {
                fieldType = SOLR_TEXT_TYPE;
            }
            if (indexType == SolrFieldAttribute.Index.ANALYZED_WORDS)
            {
                fieldType = SOLR_TEXT_WHITE_SPACE_TYPE;
            }
            return fieldType;
        }

        /// <summary>
        /// Fetches the schema and rebuilds the three lookups; ToDictionary throws on a repeated
        /// name. It is called after every schema change so that later checks see Solr's actual
        /// state.
        /// </summary>
        public void ReloadSchema()
        {
            Schema = SolrClient.GetSchema();

            if (Schema != null)
            {
                schemaFields = Schema.Fields.ToDictionary((f) => f.Name, (f) => f);
                schemaDynamicFields = Schema.DynamicFields.ToDictionary((f) => f.Name, (f) => f);
                schemaFieldTypes = Schema.FieldTypes.ToDictionary((f) => f.Name, (f) => f);
            }
        }

        /// <summary>
        /// Use this before using Solr.
        /// Collects SolrItem properties and build expected SolrFields from them. It also checks for validity of type and task in SorItems
        /// </summary>
        /// <param name="neededFieldsDict">Dictionary of expected fields</param>
        /// <returns>count of added fields into neededFieldsDict</returns>
        private int collectNeededFieldsFromIndexItem(Dictionary<string, SolrField> neededFieldsDict)
        {
            int neededFieldsCount = 0;

            // Only properties of these item types are scanned, so a new indexable item type has to
            // be listed here.
            Type[] indexableItemTypes = {
                                            typeof(AnnotSolrItem),
                                            typeof(MarkerSolrItem),
                                            typeof(QtlSolrItem),
                                            typeof(QualifierSolrItem),
                                            typeof(MapSolrItem),
                                            typeof(TrackSolrItem)
                                        };

            foreach (Type type in indexableItemTypes)
            {
                foreach (PropertyInfo prop in type.GetProperties())
                {
                    // Properties without SolrFieldAttribute are not indexed and are skipped.
                    var solrFieldAttribute = (SolrFieldAttribute)Attribute.GetCustomAttribute(prop, typeof(SolrFieldAttribute));
                    if (solrFieldAttribute != null)
                    {
                        Type currentType = prop.PropertyType;
                        string Name = solrFieldAttribute.FieldNameInIndex;

                        // The first property to claim an index name wins. A later property with
                        // the same FieldNameInIndex, on any item type, is skipped without
                        // comparing its type or flags.
                        if (!neededFieldsDict.ContainsKey(Name))
                        {
                            SolrField field = new SolrField();

                            field.Name = Name;
                            // Stored only for Store.YES; indexed for every analysis mode except
                            // NO. For example, a string property with ANALYZED_TEXT and Store.YES
                            // becomes a stored, indexed text_en field.
                            field.Stored = solrFieldAttribute.StoreOriginalValue == SolrFieldAttribute.Store.YES;
                            field.Indexed = solrFieldAttribute.AnalyzeAsText != SolrFieldAttribute.Index.NO;

                            // Types are matched by exact equality, so a subclass or any collection
                            // type not listed below reaches the exception.
                            if (currentType == typeof(string))
                            {
                                field.Type = GetFieldTypeForTextIndexType(solrFieldAttribute.AnalyzeAsText);
                            }
                            else if (currentType == typeof(MapType))
                            {
                                field.Type = SOLR_STRING_TYPE;
                            }
                            else if (currentType == typeof(NumId) ||
                                currentType == typeof(NumId?) ||
                                currentType == typeof(long) ||
                                currentType == typeof(long?)
                            )
                            {
                                field.Type = SOLR_LONG_TYPE;
                            }
                            else if (currentType == typeof(int) ||
                                currentType == typeof(int?) ||
                                currentType == typeof(bool) ||
                                currentType == typeof(bool?)
                            )
                            {
                                // Booleans are stored as integer fields.
                                field.Type = SOLR_INT_TYPE;
                            }
                            else if (currentType == typeof(double) ||
                                currentType == typeof(double?)
                            )
                            {
                                field.Type = SOLR_DOUBLE_TYPE;
                            }
                            else if (currentType == typeof(List<string>) ||
                                currentType == typeof(IList<string>) ||
                                currentType == typeof(ICollection<string>) ||
                                currentType == typeof(IEnumerable<string>))
                            {
                                // String collections get the same text-type choice as single
                                // strings, plus MultiValued.
                                field.Type = GetFieldTypeForTextIndexType(solrFieldAttribute.AnalyzeAsText);
                                field.MultiValued = true;
                            }
                            else if (currentType == typeof(List<long>) ||
                                currentType == typeof(IList<long>) ||
                                currentType == typeof(ICollection<long>) ||
                                currentType == typeof(IEnumerable<long>)
                            )
                            {
                                field.Type = SOLR_LONG_TYPE;
                                field.MultiValued = true;
                            }
                            else if (currentType == typeof(List<double>) ||
                                currentType == typeof(IList<double>) ||
                                currentType == typeof(ICollection<double>) ||
                                currentType == typeof(IEnumerable<double>)
                            )
                            {
                                field.Type = SOLR_DOUBLE_TYPE;
                                field.MultiValued = true;
                            }
                            else
                            {
                                // Any unmapped property type aborts the whole schema check with
                                // this exception.
                                throw new Exception(string.Format("Unsuported type '{0}'of SolrItem property '{1}'", currentType, Name));
                            }

                            neededFieldsDict[field.Name] = field;
                            neededFieldsCount += 1;
                        }
                    }
                }
            }

            return neededFieldsCount;
        }

        private IEnumerable<SolrField> collectNeededFields()
        {
            Dictionary<string, SolrField> neededFieldsDict = new Dictionary<string, SolrField>();
            collectNeededFieldsFromIndexItem(neededFieldsDict);
            return neededFieldsDict.Values;
        }

        /// <summary>
        /// Returns an empty list, so the dynamic-field pass in CheckShema finds nothing missing or
        /// invalid and returns true without calling Solr.
        /// </summary>
        private IEnumerable<SolrField> collectNeededDynamicFields()
        {
            return new List<SolrField>();
        }

        /// <summary>
        /// Lists the needed fields whose name is absent from the given schema dictionary. With
        /// logReason set, each one is also logged as an error.
        /// </summary>
        private List<SolrField> GetMissingFields(
            IEnumerable<SolrField> neededFields,
            IDictionary<string, SolrField> existingFieldsDict,
            bool logReason
        )
        {
            List<SolrField> missingFields = new List<SolrField>();
            foreach (SolrField field in neededFields)
            {
                if (!existingFieldsDict.ContainsKey(field.Name))
                {
                    missingFields.Add(field);
                    if (logReason)
                    {
                        Logger?.WriteLine(MessageType.Error, "Field \"" + field.Name + "\" does not exist in Solr");
                    }
                }
            }
            return missingFields;
        }

        /// <summary>
        /// Checks only fields that already exist by name; absent ones are left to GetMissingFields.
        /// A field is invalid when its schema type is unknown, when it needs a custom type but uses
        /// another, or when a required Stored, MultiValued or Indexed flag is set on neither the
        /// field nor its type. It is also invalid when its type name differs from the required one
        /// and either the required type is absent or the two types have different Class values.
        /// Extra flags on the existing field never make it invalid.
        /// </summary>
        private List<SolrField> GetNotValidFields(
            IEnumerable<SolrField> neededFields,
            IDictionary<string, SolrField> existingFieldsDict,
            IDictionary<string, SolrFieldType> existingFieldTypesDict,
            bool logReason
        )
        {
            List<SolrField> notValidFields = new List<SolrField>();
            foreach (SolrField field in neededFields)
            {
                if (existingFieldsDict.ContainsKey(field.Name))
                {
                    SolrField existedField = existingFieldsDict[field.Name];
                    if (!existingFieldTypesDict.ContainsKey(existedField.Type))
                    {
                        // type of existed field not correct = type does not exist
                        if (logReason)
                        {
                            Logger?.WriteLine(MessageType.Fail, "Check field " + field.Name + ": type " + existedField.Type + " does not exist in Solr, critical!");
                        }
                        notValidFields.Add(field);
                        continue;
                    }

                    // Custom types are matched by name only, so an existing type with the same
                    // Class still fails.
                    if (customFieldTypes.ContainsKey(field.Type) && existedField.Type != field.Type)
                    {
                        // solr does not allow subtypes, existed SolrField should be something like Duplicate of required SolrField
                        if (logReason)
                        {
                            Logger?.WriteLine(MessageType.Error, "Field " + field.Name + " should be a child of " + field.Type);
                        }
                        notValidFields.Add(field);
                        continue;
                    }

                    SolrFieldType existedFieldType = existingFieldTypesDict[existedField.Type];

                    bool isCorrectFiled = true;

                    // Stored only needs to be present. A field stored through its type's default
                    // is accepted.
                    if (field.Stored && !(existedField.Stored || existedFieldType.Stored))
                    {
                        if (logReason)
                        {
                            Logger?.WriteLine(MessageType.Error, "Check field " + field.Name + ": should be \"Stored\" in Solr");
                        }
                        isCorrectFiled = false;
                    }

                    if (field.MultiValued && !(existedField.MultiValued || existedFieldType.MultiValued))
                    {
                        if (logReason)
                        {
                            Logger?.WriteLine(MessageType.Error, "Check field " + field.Name + ": should be \"MultiValued\" in Solr");
                        }
                        isCorrectFiled = false;
                    }

                    if (field.Indexed && !(existedField.Indexed || existedFieldType.Indexed))
                    {
                        if (logReason)
                        {
                            Logger?.WriteLine(MessageType.Error, "Check field " + field.Name + ": should be \"Indexed\" in Solr");
                        }
                        isCorrectFiled = false;
                    }

                    // A different type name is tolerated when both types share a Class. For
                    // example, a field typed with another type whose Class equals pint's passes a
                    // pint requirement.
                    if (field.Type != existedField.Type)
                    {
                        SolrFieldType defaultFieldType = null;
                        if (!existingFieldTypesDict.TryGetValue(field.Type, out defaultFieldType))
                        {
                            // type of required field not correct = type does not exist
                            if (logReason)
                            {
                                Logger?.WriteLine(MessageType.Fail, "Check field " + field.Name + ": type " + field.Type + " does not exist in Solr, critical!");
                            }
                            notValidFields.Add(field);
                            continue;
                        }

                        if (defaultFieldType.Class != existedFieldType.Class)
                        {
                            // because relevancy can be affected when we change type of filed to another field type which is processed different
                            if (logReason)
                            {
                                Logger?.WriteLine(MessageType.Error, "Check field " + field.Name + ": change class from " + existedFieldType.Class + " to " + defaultFieldType.Class);
                            }
                            isCorrectFiled = false;
                        }
                    }

                    if (!isCorrectFiled)
                    {
                        notValidFields.Add(field);
                    }
                }
            }
            return notValidFields;
        }

        /// <summary>
        /// Compares needed fields with the schema's regular or dynamic fields. In report mode the
        /// two checkers log their reasons and false is returned. In update mode the checkers stay
        /// silent: invalid fields are deleted and re-added with the needed definition, missing ones
        /// are added, and the schema is reloaded. Both checks then run again with logging, so
        /// anything Solr did not accept is still reported.
        /// </summary>
        private bool CheckNeededFields(IEnumerable<SolrField> neededFields, bool isDynamicFields, bool update)
        {
            IDictionary<string, SolrField> dict = isDynamicFields ? schemaDynamicFields : schemaFields;
            IList<SolrField> needed = QualaraUtil.CastList<SolrField>(neededFields);

            List<SolrField> MissingFields = GetMissingFields(needed, dict, !update);
            List<SolrField> NotValidFields = GetNotValidFields(needed, dict, schemaFieldTypes, !update);

            if (MissingFields.Count == 0 && NotValidFields.Count == 0)
            {
                return true;
            }

            if (!update)
            {
                return false;
            }

            // fields has not valid properties (type, multiple, task)
            // we need to recreate them
            if (NotValidFields.Count > 0)
            {
                foreach (SolrField sf in NotValidFields)
                {
                    Logger?.WriteLine(MessageType.Error, "Recreating field \"" + sf.Name + "\"");
                }
                // The old definition is removed before the same name is added back with the needed
                // one.
                SolrClient.DeleteSchemaFields(NotValidFields, isDynamicFields);
                SolrClient.AddSchemaFields(NotValidFields, isDynamicFields);
            }

            // fields are don't exists
            // we need to create them
            if (MissingFields.Count > 0)
            {
                foreach (SolrField sf in MissingFields)
                {
                    Logger?.WriteLine(MessageType.Error, "Creating field \"" + sf.Name + "\"");
                }
                SolrClient.AddSchemaFields(MissingFields, isDynamicFields);
            }

            ReloadSchema();
            // ReloadSchema replaced the dictionaries, so dict must be fetched again; the old
            // reference would still hold the fields from before the update.
            dict = isDynamicFields ? schemaDynamicFields : schemaFields;
            MissingFields = GetMissingFields(needed, dict, true);
            NotValidFields = GetNotValidFields(needed, dict, schemaFieldTypes, true);

            return (MissingFields.Count == 0 && NotValidFields.Count == 0);
        }

        /// <summary>
        /// A type counts as present only when the schema has that name and its definition Equals
        /// the expected one. A type with the same name but a different definition returns false.
        /// </summary>
        private bool IsFieldTypePresent(SolrFieldType fieldType)
        {
            SolrFieldType existingFieldType;
            if (!schemaFieldTypes.TryGetValue(fieldType.Name, out existingFieldType))
            {
                return false;
            }

            return fieldType.Equals(existingFieldType);
        }

        private bool CheckNeededFieldsTypes(bool update)
        {
            List<SolrFieldType> toDelete = new List<SolrFieldType>();
            List<SolrFieldType> toAdd = new List<SolrFieldType>();

            // A type present under its name but different goes into both lists, so it is replaced.
            // An absent type is only added.
            foreach (var fieldTypePair in customFieldTypes)
            {
                if (!IsFieldTypePresent(fieldTypePair.Value))
                {
                    if (schemaFieldTypes.ContainsKey(fieldTypePair.Value.Name))
                    {
                        toDelete.Add(fieldTypePair.Value);
                    }
                    toAdd.Add(fieldTypePair.Value);
                }
            }

            if (toDelete.Count == 0 && toAdd.Count == 0)
            {
                return true;
            }

            if (!update)
            {
                HashSet<string> deleteTypeNames = new HashSet<string>(toDelete.Select(s => s.Name));
                HashSet<string> addTypeNames = new HashSet<string>(toAdd.Select(s => s.Name));

                Logger?.WriteLine("");

                // The union lists each failing type once: as incorrect if it exists under that
                // name, otherwise as absent.
                foreach (var fieldTypeName in new HashSet<string>(deleteTypeNames.Concat(addTypeNames)))
                {
                    if (deleteTypeNames.Contains(fieldTypeName))
                    {
                        Logger?.WriteLine(MessageType.Error, "Field type \"" + fieldTypeName + "\" is not correct");
                    }
                    else
                    {
                        Logger?.WriteLine(MessageType.Error, "Field type \"" + fieldTypeName + "\" does not exist in Solr");
                    }
                }

                return false;
            }

            if (toDelete.Count > 0)
            {
                HashSet<string> deleteTypeNames = new HashSet<string>(toDelete.Select(s => s.Name));
                foreach (var fieldTypeName in deleteTypeNames)
                {
                    Logger?.WriteLine(MessageType.Error, "Deleting field type \"" + fieldTypeName + "\"");
                }

                // Regular fields using a type being deleted are removed before the type itself, so
                // no field is left referring to it. Of these, only fields among the collected item
                // fields are recreated afterwards, as missing fields in CheckNeededFields.
                var fieldsToDeleteByType = schemaFields.Where(s => deleteTypeNames.Contains(s.Value.Type)).ToList();

                SolrClient.DeleteSchemaFields(fieldsToDeleteByType.Select(s => s.Value).ToList(), false);

                SolrClient.DeleteSchemaFieldTypes(toDelete);
            }

            foreach (var fieldTypeName in toAdd)
            {
                Logger?.WriteLine(MessageType.Error, "Creating field type \"" + fieldTypeName.Name + "\"");
            }
            // Every type in toDelete was also put in toAdd, so at this point there is always at
            // least one type to add.
            SolrClient.AddSchemaFieldTypes(toAdd);

            // Reloads so that IsFieldTypePresent compares against what Solr now holds; any type
            // that still differs makes the result false.
            ReloadSchema();

            foreach (var fieldTypePair in customFieldTypes)
            {
                if (!IsFieldTypePresent(fieldTypePair.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This is the main method for using Solr. It will check that everything that we expects is presented in Solr schema.
        /// If something is wrong method will through an error! In case update parameter was set method will try to fix it itself.
        /// </summary>
        /// <param name="update">Can solr request try to fix schema itself</param>
        /// <returns>True on valid schema, false overwise</returns>
        public bool CheckShema(bool update)
        {
            // Schema is null when the constructor's load got nothing; one reload is tried before
            // giving up.
            if (Schema == null)
            {
                ReloadSchema();
                if (Schema == null)
                {
                    return false;
                }
            }

            bool isOk = true;

            // &= does not short-circuit, so all three passes run even after one fails. In update
            // mode every problem is fixed, and in report mode every problem is logged.
            isOk &= CheckNeededFieldsTypes(update);

            // check indexed fields
            var neededFields = collectNeededFields();
            isOk &= CheckNeededFields(neededFields, false, update);

            // chech dynamic fields
            var neededDynamicFields = collectNeededDynamicFields();
            isOk &= CheckNeededFields(neededDynamicFields, true, update);

            return isOk;
        }
    }
}
