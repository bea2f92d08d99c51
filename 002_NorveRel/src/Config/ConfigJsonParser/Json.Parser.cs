/*
 * Defines the configuration JSON grammar as production rules, one per method. The Production
 * attribute gives the rule, and the method receives the matched tokens and sub-results in rule
 * order. Scalar tokens become literal or null nodes. Lists are assembled from a head and a tail of
 * extra values. An object is built as one single-member object per property, and these are merged
 * left to right, so a repeated key keeps its last value. A trailing comma before a closing brace
 * or bracket is accepted through the EndObject and EndList rules, whose results are discarded.
 */
using NorveRel.Config.ConfigJsonParser.ConfigJsonModel;
using NorveRel.Config.SlyAdapted.Lexer;
using NorveRel.Config.SlyAdapted.Parser.Generator;
using System;
using System.Collections.Generic;

namespace NorveRel.Config.ConfigJsonParser
{
    public class EbnfConfigJsonParser
    {
        [Production("root : value")]
        public IConfigJsonValue Root(IConfigJsonValue value)
        {
            return value;
        }

        [Production("value : String")]
        public IConfigJsonValue StringValue(Token<ConfigJsonToken> stringToken)
        {
            return new ConfigJsonLiteral(stringToken);
        }

        [Production("value : Int")]
        public IConfigJsonValue IntValue(Token<ConfigJsonToken> intToken)
        {
            return new ConfigJsonLiteral(intToken);
        }

        [Production("value : Double")]
        public IConfigJsonValue DoubleValue(Token<ConfigJsonToken> doubleToken)
        {
            return new ConfigJsonLiteral(doubleToken);
        }

        [Production("value : Boolean")]
        public IConfigJsonValue BooleanValue(Token<ConfigJsonToken> boolToken)
        {
            return new ConfigJsonLiteral(boolToken);
        }

        [Production("value : Null")]
        public IConfigJsonValue NullValue(Token<ConfigJsonToken> nullToken)
        {
            return new ConfigJsonNull(nullToken);
        }

        /// <summary>
        /// The object rule already yields the finished node, so it passes straight through.
        /// </summary>
        [Production("value : object")]
        public IConfigJsonValue ObjectValue(IConfigJsonValue value)
        {
            return value;
        }

        [Production("value : list")]
        public IConfigJsonValue ListValue(ConfigJsonList list)
        {
            return list;
        }

        /// <summary>
        /// Because EndObject may begin with a separator, this rule also accepts "{,}" as an empty
        /// object.
        /// </summary>
        [Production("object: ObjectStart EndObject")]
        public IConfigJsonValue EmptyObjectValue(Token<ConfigJsonToken> objectStart, Token<ConfigJsonToken> objectEnd)
        {
            return new ConfigJsonObject(objectStart);
        }

        [Production("object: ObjectStart members EndObject")]
        public IConfigJsonValue AttributesObjectValue(Token<ConfigJsonToken> objectStart, ConfigJsonObject members, Token<ConfigJsonToken> objectEnd)
        {
            return members;
        }

        /// <summary>
        /// Returns null because only the match matters; callers ignore this result.
        /// </summary>
        [Production("EndObject: Seperator ObjectEnd")]
        public IConfigJsonValue EndObjectDanglingComma(Token<ConfigJsonToken> discardedComma, Token<ConfigJsonToken> objectEnd)
        {
            return null;
        }

        [Production("EndObject: ObjectEnd")]
        public IConfigJsonValue EndObject(Token<ConfigJsonToken> objectEnd)
        {
            return null;
        }

        /// <summary>
        /// Like the empty object, "[,]" is accepted here as an empty list.
        /// </summary>
        [Production("list: ListStart EndList")]
        public IConfigJsonValue EmptyList(Token<ConfigJsonToken> listStart, Token<ConfigJsonToken> listEnd)
        {
            return new ConfigJsonList(listStart);
        }

        [Production("list: ListStart listElements EndList")]
        public IConfigJsonValue List(Token<ConfigJsonToken> listStart, ConfigJsonList elements, Token<ConfigJsonToken> listEnd)
        {
            return elements;
        }

        [Production("EndList: Seperator ListEnd")]
        public IConfigJsonValue EndListDanglingComma(Token<ConfigJsonToken> discardedComma, Token<ConfigJsonToken> listEnd)
        {
            return null;
        }

        [Production("EndList: ListEnd")]
        public IConfigJsonValue EndList(Token<ConfigJsonToken> listEnd)
        {
            return null;
        }

        [Production("listElements: value additionalValue*")]
        public IConfigJsonValue ListElements(IConfigJsonValue head, List<IConfigJsonValue> tail)
        {
            // The list's start token is its first element's token, not the opening bracket; for
            // [1,2] it is the token of 1.
            ConfigJsonList elements = new ConfigJsonList(head.StartToken, head);
            foreach (IConfigJsonValue item in tail)
                elements.Add(item);
            return elements;
        }

        [Production("additionalValue: Seperator value")]
        public IConfigJsonValue ListElementsOne(Token<ConfigJsonToken> discardedComma, IConfigJsonValue value)
        {
            return value;
        }

        [Production("members: property additionalProperty*")]
        public IConfigJsonValue Members(ConfigJsonObject head, List<IConfigJsonValue> tail)
        {
            // Copies the head property's member into a new object, so the start token is the first
            // key's string token.
            ConfigJsonObject members = new ConfigJsonObject(head.StartToken, head);
            foreach (IConfigJsonValue item in tail)
                members.Merge((ConfigJsonObject)item);
            return members;
        }

        [Production("additionalProperty : Seperator property")]
        public IConfigJsonValue property(Token<ConfigJsonToken> seperator, ConfigJsonObject property)
        {
            return property;
        }

        [Production("property: String ValueSeperator value")]
        public IConfigJsonValue property(Token<ConfigJsonToken> key, object colon, IConfigJsonValue value)
        {
            return new ConfigJsonObject(key, key.StringWithoutQuotes, value);
        }
    }
}
