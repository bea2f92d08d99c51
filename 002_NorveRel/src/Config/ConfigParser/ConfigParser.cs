/*
 * Turns configuration text in a JSON-like syntax into a typed object graph rooted at TResult.
 * Parse runs a grammar-built parser over the input and turns its syntax errors into line-tagged
 * messages. It then walks the value tree through DoConvertJson, which sends literals, nulls, lists
 * and objects to Resolve methods that recurse with each child's expected type. Objects take their
 * concrete type from a "__type" full name or a "type" code registered through RegisterType, or
 * else from the expected type, and are filled through PropertyBag objects cached per type. Every
 * step returns a ConfigJsonResult, the first error stops the walk, and the messages gathered so
 * far travel up into the ConfigParseResult.
 */
using Qualara.Common;
using Qualara.Config;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.Config.ConfigJsonParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cons = NorveRel.Config.ConfigJsonParser.ConfigJsonModel;
using Slex = NorveRel.Config.SlyAdapted.Lexer;
using Spar = NorveRel.Config.SlyAdapted.Parser;
using Sprog = NorveRel.Config.SlyAdapted.Parser.Parser;

namespace NorveRel.Config.ConfigParser
{
    /// <summary>
    /// One instance keeps its lexer, parser, type registries and property-bag cache for its whole
    /// lifetime, so registrations and cached bags carry over from one Parse call to the next.
    /// </summary>
    public class ConfigParser<TResult> : IConfigParser<TResult>
    {
        #region Constant(s)

        /// <summary>
        /// Open generic definitions, closed at run time with MakeGenericType to build or recognise
        /// concrete list and dictionary types.
        /// </summary>
        private static readonly Type genericIDictionaryType = typeof(System.Collections.Generic.IDictionary<,>);
        private static readonly Type genericDictionaryType = typeof(System.Collections.Generic.Dictionary<,>);
        private static readonly Type genericListType = typeof(System.Collections.Generic.List<>);

        /// <summary>
        /// Reserved object keys: ResolveType reads them to choose the concrete type, and
        /// ResolveObject skips them instead of treating them as property names.
        /// </summary>
        public static readonly string TYPE_CODE_KEY = "type";
        public static readonly string FULL_TYPE_KEY = "__type";

        #endregion

        #region Variable(s)

        /// <summary>
        /// Cache of one PropertyBag per concrete type, filled lazily by ResolvePropertyBag and
        /// reused for every later object of that type.
        /// </summary>
        private readonly IDictionary<Type, PropertyBag> typePropertyBags;
        /// <summary>
        /// Lookup tables that RegisterType fills; ResolveType and ResolveFullTypeName read them
        /// while resolving "type" and "__type".
        /// </summary>
        private readonly IDictionary<string, Type> typeCodes;
        private readonly IDictionary<string, Type> typeFullNames;
        private readonly ConfigJsonLexer lexer;
        private readonly Sprog.Parser<ConfigJsonToken, Cons.IConfigJsonValue> parser;

        #endregion

        #region Constructor(s)

        public ConfigParser(bool useEscapeBackslashes = true)
        {
            // The delimiter characters given here are what CreateExpectedValueMessage quotes back
            // in syntax errors. Backslash escapes are on by default, and turning them off puts the
            // NUL character in the escape slot instead.
            this.lexer = new ConfigJsonLexer('[', ']', ',', ':', '{', '}', '"', '"', useEscapeBackslashes ? '\\' : '\0');
            var ebnfParser = new EbnfConfigJsonParser();
            var parserBuilder = new Spar.Generator.ParserBuilder<ConfigJsonToken, Cons.IConfigJsonValue>();
            // Builds a recursive-descent parser from the EBNF grammar object, starting at the rule
            // named "root", and keeps the parser from the build result.
            this.parser = parserBuilder.BuildParser(ebnfParser,
                                                    Spar.Generator.ParserType.EBNF_LL_RECURSIVE_DESCENT,
                                                    "root").Result;
            this.parser.Lexer = this.lexer;
            this.ReturnType = typeof(TResult);

            this.typePropertyBags = new Dictionary<Type, PropertyBag>();
            this.typeCodes = new Dictionary<string, Type>();
            this.typeFullNames = new Dictionary<string, Type>();
        }

        #endregion

        #region Properites

        /// <summary>
        /// Represents a mapping of type codes into types. Use the
        /// RegisterType method to add new type codes.
        /// </summary>
        public IDictionary<string, Type> TypeCodes
        {
            get {
                // makes a copy of dictionary so user cannot change actual dictionary.
                // Use the RegisterType method instead of modifying the returned dictionary.
                return typeCodes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }

        /// <summary>
        /// Represents a mapping of full type names into types. Use the
        /// RegisterType method to add new full type names.
        /// </summary>
        public IDictionary<string, Type> TypeFullNames {
            get {
                // makes a copy of dictionary so user cannot change actual dictionary.
                // Use the RegisterType method instead of modifying the returned dictionary.
                return typeFullNames.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }

        /// <summary>
        /// Whether or not to be in lenient mode. If in lenient mode then unknown
        /// properties will just be warnings instead of erros
        /// </summary>
        public bool Lenient {
            get;
            set;
        }

        /// <summary>
        /// Underlying type of the generic parameter
        /// </summary>
        protected Type ReturnType { get; }

        #endregion

        #region Method(s)

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so registering the same full type name twice
        /// fails. A type code is optional: a null or empty code registers only the full name, and a
        /// repeated non-empty code also throws.
        /// </summary>
        public void RegisterType(TypeCodeInfo typeCodeInfo)
        {
            typeFullNames.Add(typeCodeInfo.FullTypeName, typeCodeInfo.Type);
            if (!String.IsNullOrEmpty(typeCodeInfo.TypeCode))
            {
                typeCodes.Add(typeCodeInfo.TypeCode, typeCodeInfo.Type);
            }
        }

        /// <summary>
        /// Runs in two phases. Syntax errors from the parser become Error messages first, and if
        /// the parse failed, conversion never starts. Otherwise conversion messages are appended
        /// after any parser messages, and the conversion's error flag becomes the result's flag.
        /// </summary>
        public ConfigParseResult<TResult> Parse(string input)
        {
            var messages = new List<FileParseMessage>();
            var parseResult = this.parser.Parse(input, null);

            if (parseResult.Errors != null && parseResult.Errors.Count > 0)
            {
                foreach (var error in parseResult.Errors)
                {
                    string errorMessage = error.ErrorMessage;

                    // Unexpected-token errors get a rebuilt message that names the offending token
                    // and lists the expected ones; other errors keep the parser's own text.
                    if (error is Sprog.UnexpectedTokenSyntaxError<ConfigJsonToken> unexpectedTokenError)
                    {
                        errorMessage = CreateErrorMessage(unexpectedTokenError);
                    }

                    messages.Add(new FileParseMessage(error.Line, ErrorSeverity.Error, errorMessage));
                }
            }

            // On a failed parse the result carries default(TResult), so callers must check Error
            // before using Result.
            if (parseResult.IsError)
            {
                return new ConfigParseResult<TResult>(messages,
                                                      default(TResult),
                                                      true);
            }

            ConfigJsonResult configJsonResult = ConvertJson(parseResult.Result);
            // A null converted value becomes default(TResult); otherwise the value is cast, which
            // throws if the converted object is not a TResult.
            TResult result = (configJsonResult.Value == null) ? default(TResult) : (TResult)configJsonResult.Value;
            messages.AddRange(configJsonResult.Messages);
            return new ConfigParseResult<TResult>(messages,
                                                  result,
                                                  configJsonResult.Error);
        }

        protected ConfigJsonResult ConvertJson(Cons.IConfigJsonValue json)
        {
            return DoConvertJson(this.ReturnType, json);
        }

        /// <summary>
        /// Central dispatch for the recursive walk; every Resolve method calls back into it for
        /// child values, passing the type the child must become.
        /// </summary>
        protected ConfigJsonResult DoConvertJson(Type expectedType, Cons.IConfigJsonValue json)
        {
            if (json is Cons.ConfigJsonLiteral literal)
            {
                return ResolveLiteral(literal, expectedType);
            }

            if (json is Cons.ConfigJsonNull nullValue)
            {
                return ResolveNull(nullValue, expectedType);
            }

            if (json is Cons.ConfigJsonList list)
            {
                return ResolveList(list, expectedType);
            }

            // Any value kind besides literal, null, list or object falls through to here and fails
            // with an error at its start line.
            if (!(json is Cons.ConfigJsonObject obj))
            {
                var message = new FileParseMessage(json.StartToken.Position.Line, ErrorSeverity.Error, "Unexpected JSON value");
                return new ConfigJsonResult(null, new[] { message }, true);
            }

            return ResolveObject(obj, expectedType);
        }

        /// <summary>
        /// Stops at the first failing element and returns the messages gathered up to and including
        /// it. Exceptions, such as an expected type with no generic argument, are turned into one
        /// error message at the list's start.
        /// </summary>
        protected ConfigJsonResult ResolveList(Cons.ConfigJsonList jsonList, Type expectedType)
        {
            try
            {
                // The instance built is always a List<T> of the expected type's first generic
                // argument. For example, an expected IEnumerable<string> yields a List<string>,
                // each element is converted as string, and that List<string> must fit the property
                // it is assigned to.
                Type elementType = ResolveListType(expectedType);
                Type listType = genericListType.MakeGenericType(elementType);

                var messages = new List<FileParseMessage>();
                object list = CreateInstance(listType);

                foreach (var item in jsonList)
                {
                    ConfigJsonResult result = DoConvertJson(elementType, item);
                    messages.AddRange(result.Messages);

                    if (result.Error)
                    {
                        return new ConfigJsonResult(null, messages, true);
                    }

                    // The list's type is known only at run time, so Add is called through
                    // reflection.
                    listType.InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, list, new object[] { result.Value });
                }

                return new ConfigJsonResult(list, messages, false);
            }
            catch (Exception ex)
            {
                var message = new FileParseMessage(jsonList.StartToken.Position.Line, ErrorSeverity.Error, $"Exception while converting JSON list. {ex.Message} @ {jsonList.StartToken.Position}");
                var messages = new[] { message };
                return new ConfigJsonResult(null, messages, true);
            }
        }

        /// <summary>
        /// Reads only the first generic argument. A non-generic expected type such as an array
        /// yields an empty array here, and the index throws; ResolveList catches that and reports
        /// it.
        /// </summary>
        protected Type ResolveListType(Type expectedType)
        {
            return expectedType.GetGenericArguments()[0];
        }

        /// <summary>
        /// Each property value is converted recursively with the property's declared type as the
        /// expected type. Any exception from type resolution, instance creation or setting a
        /// property becomes a single error at the object's start position.
        /// </summary>
        protected ConfigJsonResult ResolveObject(Cons.ConfigJsonObject obj, Type expectedType)
        {
            try
            {
                Type instanceType = ResolveType(obj, expectedType);

                // Exact IDictionary<K,V> or Dictionary<K,V> targets are filled as dictionaries,
                // keyed by the JSON keys, instead of through properties.
                if (IsDictionary(instanceType))
                {
                    return ResolveDictionary(obj, expectedType);
                }

                var messages = new List<FileParseMessage>();
                object instance = CreateInstance(instanceType);
                PropertyBag propertyBag = ResolvePropertyBag(instanceType, instance);

                foreach (KeyValuePair<string, Cons.IConfigJsonValue> kvp in obj)
                {
                    // These keys were already used by ResolveType to choose instanceType and are
                    // not properties of the target.
                    if (kvp.Key.Equals(ConfigParser<TResult>.TYPE_CODE_KEY) ||
                        kvp.Key.Equals(ConfigParser<TResult>.FULL_TYPE_KEY))
                    {
                        continue;
                    }

                    Type propType = propertyBag.GetPropertyType(kvp.Key);

                    // An unknown property is a warning that is skipped in lenient mode. Otherwise
                    // it is an error that ends this object's conversion.
                    if (propType == null)
                    {
                        if (this.Lenient)
                        {
                            messages.Add(new FileParseMessage(kvp.Value.StartToken.Position.Line, ErrorSeverity.Warning, $"Unable to find property named \"{kvp.Key}\" for type {expectedType.FullName} @ {kvp.Value.StartToken.Position}."));

                            continue;
                        }
                        else
                        {
                            messages.Add(new FileParseMessage(kvp.Value.StartToken.Position.Line, ErrorSeverity.Error, $"Unable to find property named \"{kvp.Key}\" for type {expectedType.FullName} @ {kvp.Value.StartToken.Position}."));

                            return new ConfigJsonResult(null, messages, true);
                        }
                    }

                    ConfigJsonResult child = DoConvertJson(propType, kvp.Value);
                    messages.AddRange(child.Messages);

                    if (child.Error)
                    {
                        return new ConfigJsonResult(null, messages, true);
                    }

                    // The bag is shared per type, so converting a nested object of the same type
                    // points it at the nested instance. Re-pointing it here before each Set keeps
                    // the value on this object.
                    propertyBag.Object = instance;
                    propertyBag.Set(kvp.Key, child.Value);
                }

                return new ConfigJsonResult(instance, messages, false);
            }
            catch (Exception ex)
            {
                // QualaraExceptions thrown by ResolveType and CreateInstance land here, so an
                // unknown type code or a missing constructor is reported as a conversion error and
                // not thrown out of Parse.
                var message = new FileParseMessage(obj.StartToken.Position.Line, ErrorSeverity.Error, $"Error while convert JSON object. {ex.Message} @ {obj.StartToken.Position}");
                var messages = new[] { message };
                return new ConfigJsonResult(null, messages, true);
            }
        }

        /// <summary>
        /// Unlike ResolveObject, this does not skip the "type" and "__type" keys, so any present
        /// become ordinary entries. Keys are converted from their string form, and values recurse
        /// with the value type.
        /// </summary>
        protected ConfigJsonResult ResolveDictionary(Cons.ConfigJsonObject obj, Type expectedType)
        {
            try
            {
                // The expected type's two generic arguments are reused to close Dictionary<,>. For
                // example, an expected IDictionary<int, List<string>> yields a Dictionary<int,
                // List<string>>, where the key "7" converts to 7 and each value is converted as a
                // List<string>.
                Type[] types = expectedType.GenericTypeArguments;
                Type mappedDictionaryType = genericDictionaryType.MakeGenericType(types);

                object dictionary = CreateInstance(mappedDictionaryType);
                var messages = new List<FileParseMessage>();

                foreach (KeyValuePair<string, Cons.IConfigJsonValue> kvp in obj)
                {
                    ConfigJsonResult child = DoConvertJson(types[1], kvp.Value);
                    messages.AddRange(child.Messages);

                    if (child.Error)
                    {
                        return new ConfigJsonResult(null, messages, true);
                    }

                    // Add throws on a key that converts to one already present, for example "1"
                    // and "01" both becoming the int 1; the catch below turns that into an error.
                    mappedDictionaryType.InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, dictionary, new object[] { kvp.Key.ConvertString(types[0], true), child.Value });
                }

                return new ConfigJsonResult(dictionary, messages, false);
            }
            catch (Exception ex)
            {
                var message = new FileParseMessage(obj.StartToken.Position.Line, ErrorSeverity.Error, $"Error while converting JSON object to dictionary. {ex.Message} @ {obj.StartToken.Position}");
                var messages = new[] { message };
                return new ConfigJsonResult(null, messages, true);
            }
        }

        /// <summary>
        /// Priority is "__type" first, then "type", then the expected type itself. Unknown names
        /// and codes, and values that are not literals, throw QualaraException for ResolveObject to
        /// report.
        /// </summary>
        protected Type ResolveType(Cons.ConfigJsonObject obj, Type expectedType)
        {
            Type instanceType = ResolveFullTypeName(obj);

            if (instanceType != null)
            {
                // A registered full type name passes without the assignability check; an
                // unregistered type must be assignable to the expected type.
                if (!this.typeFullNames.Values.Contains(instanceType) && !expectedType.IsAssignableFrom(instanceType))
                {
                    throw new QualaraException($"The type '{instanceType.FullName}' is not compatible with the expected type {expectedType.FullName}. {GenerateTokenPositionMessage(obj.StartToken.Position)}");
                }

                return instanceType;
            }

            // The type code is looked up only among registered codes; with neither key present,
            // the object is built as the expected type.
            if (obj.TryGetValue(TYPE_CODE_KEY, out var json))
            {
                if (json is Cons.ConfigJsonLiteral typeValue)
                {
                    string typeCode = typeValue.StringValue;

                    if (!this.TypeCodes.TryGetValue(typeCode, out instanceType))
                    {
                        throw new QualaraException($"The type code \"{typeCode}\" is not recognized. Please make sure you are using the correct type code. {GenerateTokenPositionMessage(typeValue.Token.Position)}");
                    }
                }
                else
                {
                    throw new QualaraException($"Expected property {TYPE_CODE_KEY} to be a literal. {GenerateTokenPositionMessage(json.StartToken.Position)}");
                }
            }
            else
            {
                instanceType = expectedType;
            }

            return instanceType;
        }

        /// <summary>
        /// Returns null only when "__type" is absent. Only names registered through RegisterType
        /// resolve, and any other name throws.
        /// </summary>
        protected Type ResolveFullTypeName(Cons.ConfigJsonObject obj)
        {
            if (!obj.TryGetValue(FULL_TYPE_KEY, out var json))
            {
                return null;
            }

            if (!(json is Cons.ConfigJsonLiteral fullTypeValue))
            {
                throw new QualaraException($"Expected property {FULL_TYPE_KEY} to be a literal. {GenerateTokenPositionMessage(json.StartToken.Position)}");
            }

            if (this.typeFullNames.TryGetValue(fullTypeValue.StringValue, out var fullTypeName))
            {
                return fullTypeName;
            }

            // A failed TryGetValue leaves the out value null, so an unregistered name always
            // reaches this throw.
            if (null == fullTypeName)
            {
                throw new QualaraException($"Unable to find type '{fullTypeValue.StringValue}'. {GenerateTokenPositionMessage(fullTypeValue.StartToken.Position)}");
            }

            return fullTypeName;
        }

        /// <summary>
        /// The first instance of a type creates that type's bag, and later calls reuse it. Object
        /// is re-pointed on every call, so the bag always refers to the most recently requested
        /// instance.
        /// </summary>
        protected PropertyBag ResolvePropertyBag(Type type, object instance)
        {
            if (!this.typePropertyBags.TryGetValue(type, out PropertyBag propertyBag))
            {
                propertyBag = new PropertyBag(instance, true);
                this.typePropertyBags.Add(type, propertyBag);
            }

            propertyBag.Object = instance;

            return propertyBag;
        }

        /// <summary>
        /// True only when the type is exactly IDictionary&lt;K,V&gt; or Dictionary&lt;K,V&gt;. For
        /// example, a SortedDictionary&lt;string,int&gt; also has two generic arguments but matches
        /// neither, so it is treated as an ordinary object with properties.
        /// </summary>
        protected bool IsDictionary(Type type)
        {
            Type[] types = type.GenericTypeArguments;

            if (types == null || types.Length != 2)
            {
                return false;
            }

            Type dict = genericIDictionaryType.MakeGenericType(types);

            return dict == type || genericDictionaryType.MakeGenericType(types) == type;
        }

        /// <summary>
        /// All literals, numbers and booleans included, reach the target type through their string
        /// text and ConvertString. A failed conversion becomes an error that carries the
        /// converter's exception message.
        /// </summary>
        protected static ConfigJsonResult ResolveLiteral(Cons.ConfigJsonLiteral literal, Type expectedType)
        {
            try
            {
                return new ConfigJsonResult(literal.StringValue.ConvertString(expectedType, true), null, false);
            }
            catch (Exception ex)
            {
                // The newlines around the message are cut by Trim, so only the inner line breaks
                // between text, reason and position remain.
                var message = new FileParseMessage(literal.Token.Position.Line, ErrorSeverity.Error, $"\r\nUnable to convert string \"{literal.StringValue}\" to type {expectedType.FullName}.\r\n{ex.Message}\r\n{literal.Token.Position}\r\n".Trim());
                var fileMessages = new[] { message };
                return new ConfigJsonResult(null, fileMessages, true);
            }
        }

        /// <summary>
        /// Null is accepted as-is for any type where IsValueType is false.
        /// </summary>
        protected ConfigJsonResult ResolveNull(Cons.ConfigJsonNull nullValue, Type expectedType)
        {
            if (!expectedType.IsValueType)
            {
                return new ConfigJsonResult(null, null, false);
            }

            // In lenient mode the problem is only a warning and the result is not flagged, so the
            // caller goes on with a null value for the value-type target.
            ErrorSeverity severity = this.Lenient ? ErrorSeverity.Warning : ErrorSeverity.Error;
            var message = new FileParseMessage(nullValue.StartToken.Position.Line, severity, $"Value type cannot be set to null @ {nullValue.StartToken.Position}");
            var messages = new[] { message };

            return new ConfigJsonResult(null, messages, severity == ErrorSeverity.Error);
        }

        private static string GenerateTokenPositionMessage(Slex.TokenPosition position)
        {
            return $"At line {position.Line}, column {position.Column}";
        }

        /// <summary>
        /// Activator.CreateInstance needs a parameterless constructor. Any failure, including one
        /// thrown inside the constructor, is rethrown with the default-constructor text and the
        /// original exception as the inner exception.
        /// </summary>
        private object CreateInstance(Type expectedType)
        {
            try
            {
                return Activator.CreateInstance(expectedType);
            }
            catch (Exception ex)
            {
                throw new QualaraException($"Type {expectedType.FullName} does not have a default constructor", ex);
            }
        }

        protected string CreateErrorMessage(Sprog.UnexpectedTokenSyntaxError<ConfigJsonToken> error)
        {
            var builder = new StringBuilder();

            builder.Append(!String.IsNullOrEmpty(error.UnexpectedToken.Value) ?
                                    $"unexpected \"{error.UnexpectedToken.Value}\" at line {error.Line + 1}, column {error.Column + 1}." :
                                    $"unexpected token {error.UnexpectedToken.TokenId} at line {error.Line + 1}, column {error.Column + 1}.");

            List<ConfigJsonToken> expectedTokens = error.ExpectedTokens;

            // A single expected token is appended on the same line. Several get one indented line
            // each, and a null or empty list adds nothing after the first sentence.
            if (expectedTokens != null && expectedTokens.Count > 0)
            {
                if (expectedTokens.Count == 1)
                {
                    builder.Append(" Expecting " + CreateExpectedValueMessage(expectedTokens[0]));
                }
                else
                {
                    builder.AppendLine(" Expecting one of the following: ");

                    foreach (ConfigJsonToken token in expectedTokens)
                    {
                        builder.AppendLine("   - " + CreateExpectedValueMessage(token));
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Quotes the delimiters the lexer was built with, so the messages follow whatever
        /// characters the constructor passed in.
        /// </summary>
        private string CreateExpectedValueMessage(ConfigJsonToken token)
        {
            switch (token)
            {
                case ConfigJsonToken.ListStart:
                    return $"'{lexer.ListStart}'";
                case ConfigJsonToken.ListEnd:
                    return $"'{lexer.ListEnd}'";
                case ConfigJsonToken.ObjectStart:
                    return $"'{lexer.OpenObject}'";
                case ConfigJsonToken.ObjectEnd:
                    return $"'{lexer.CloseObject}'";
                case ConfigJsonToken.Seperator:
                    return $"'{lexer.ListSeparator}'";
                case ConfigJsonToken.ValueSeperator:
                    return $"'{lexer.ValueSeparator}'";
                case ConfigJsonToken.Boolean:
                    return $"'true' or 'false'";
                case ConfigJsonToken.Null:
                    return $"'{lexer.NullString}'";
                case ConfigJsonToken.Int:
                    return "integer value (-123, 0, 123, 456, etc...)";
                case ConfigJsonToken.Double:
                    return "decimal value (-1.111, 0.0001, 1.234, 1234.567, etc...)";
                case ConfigJsonToken.String:
                    return $"text value (Hello, {lexer.OpenString}Hello{lexer.CloseString}, etc...)";
                // Token kinds not listed yield an empty description, which leaves a bare "   - "
                // line in a multi-token message.
                default:
                    return String.Empty;
            }
        }

        #endregion

        #region Inline Type(s)

        /// <summary>
        /// The value, messages and error flag passed from each Resolve step back to its caller; a
        /// set flag tells every caller up the chain to stop and return.
        /// </summary>
        protected struct ConfigJsonResult
        {
            public readonly object Value;
            public readonly IList<FileParseMessage> Messages;
            public readonly bool Error;

            public ConfigJsonResult(object value,
                                    IEnumerable<FileParseMessage> messages,
                                    bool error)
            {
                this.Value = value;
                // Messages are copied into a new list, and a null argument becomes an empty list,
                // so callers can AddRange from Messages without a null check.
                this.Messages = (messages != null) ? new List<FileParseMessage>(messages) : new List<FileParseMessage>();
                this.Error = error;
            }
        }

        #endregion
    }

    /// <summary>
    /// Extension helpers that fill a parser's type registries in bulk.
    /// </summary>
    public static class ConfigParserUtils
    {
        /// <summary>
        /// Finds all TypeCodeAttribute and sets them up in the ConfigParser
        /// </summary>
        public static void SetupConfigParserTypeCodes<TResult>(this ConfigParser<TResult> configParser, IEnumerable<System.Reflection.Assembly> assemblies)
        {
            // Each type carrying TypeCodeAttribute is registered under its full name, and under
            // the attribute value's text as its type code.
            IEnumerable<TypeCodeInfo> typeCodeInfos = from tav in ReflectionUtils.GetAllTypeAttributeValues(assemblies, typeof(TypeCodeAttribute))
                                                      select new TypeCodeInfo(tav.AttributeValue.ToString(), tav.Type.FullName, tav.Type);

            configParser.RegisterTypeCodeInfos(typeCodeInfos);
        }

        /// <summary>
        /// Registers in order through RegisterType, so a duplicate throws partway through and
        /// leaves the earlier entries in place.
        /// </summary>
        public static void RegisterTypeCodeInfos<TResult>(this ConfigParser<TResult> configParser, IEnumerable<TypeCodeInfo> typeCodeInfos)
        {
            foreach (var typeCodeInfo in typeCodeInfos)
            {
                configParser.RegisterType(typeCodeInfo);
            }
        }
    }

    /// <summary>
    /// Returned by Parse; Result holds default(TResult) whenever parsing or conversion failed, and
    /// Messages holds both warnings and errors.
    /// </summary>
    public struct ConfigParseResult<TResult>
    {
        public readonly IList<FileParseMessage> Messages;
        public readonly TResult Result;
        public readonly bool Error;

        public ConfigParseResult(IList<FileParseMessage> messages,
                                 TResult result,
                                 bool error)
        {
            this.Messages = messages;
            this.Result = result;
            this.Error = error;
        }
    }
}
