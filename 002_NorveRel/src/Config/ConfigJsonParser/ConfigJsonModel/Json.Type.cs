/*
 * Node types for a parsed configuration JSON tree, each keeping the token where it starts through
 * ConfigJsonValue. ConfigJsonList and ConfigJsonObject wrap a private List and Dictionary and
 * forward their collection members to it. ConfigJsonLiteral reads its string, int, double or bool
 * value from its token on demand, and ConfigJsonNull marks a null literal. The parser builds these
 * nodes bottom-up, and objects grow through Merge.
 */
using NorveRel.Config.SlyAdapted.Lexer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Config.ConfigJsonParser.ConfigJsonModel
{
    public class ConfigJsonList : ConfigJsonValue, IList<IConfigJsonValue>
    {
        private readonly IList<IConfigJsonValue> list;
        public ConfigJsonList(Token<ConfigJsonToken> startingToken, IConfigJsonValue item) : base(startingToken)
        {
            // A null item yields an empty list rather than a list holding null.
            list = item == null ? new List<IConfigJsonValue>() : new List<IConfigJsonValue>() { item };
        }
        public ConfigJsonList(Token<ConfigJsonToken> startingToken, IEnumerable<IConfigJsonValue> items = null) : base(startingToken)
        {
            // The items are copied into a new List, so later changes to the source sequence do not
            // show here.
            list = items != null ? new List<IConfigJsonValue>(items) : new List<IConfigJsonValue>();
        }

        public IConfigJsonValue this[int index] { get => list[index]; set => list[index] = value; }

        public int Count => list.Count;

        public bool IsReadOnly => list.IsReadOnly;

        public void Add(IConfigJsonValue item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(IConfigJsonValue item)
        {
            return list.Contains(item);
        }

        public void CopyTo(IConfigJsonValue[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IConfigJsonValue> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public int IndexOf(IConfigJsonValue item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, IConfigJsonValue item)
        {
            list.Insert(index, item);
        }

        public bool Remove(IConfigJsonValue item)
        {
            return list.Remove(item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class ConfigJsonLiteral : ConfigJsonValue
    {
        public Token<ConfigJsonToken> Token => StartToken;
        /// <summary>
        /// Every value is read from the token on each access; nothing is cached on the literal.
        /// </summary>
        public string StringValue => Token.StringWithoutQuotes;
        public int? IntValue => Token.IntValue;
        public double? DoubleValue => Token.DoubleValue;
        public bool? BoolValue => Token.BoolValue;

        public ConfigJsonLiteral(Token<ConfigJsonToken> token) : base(token)
        {
        }
    }

    public class ConfigJsonNull : ConfigJsonValue
    {
        public ConfigJsonNull(Token<ConfigJsonToken> token) : base(token)
        {
        }
    }

    public class ConfigJsonObject : ConfigJsonValue, IDictionary<string, IConfigJsonValue>
    {
        private readonly IDictionary<string, IConfigJsonValue> members;

        public ConfigJsonObject(Token<ConfigJsonToken> startToken, IDictionary<string, IConfigJsonValue> members = null) : base(startToken)
        {
            // The given dictionary is copied; keys use the default string comparer, so matching is
            // ordinal and case-sensitive.
            this.members = members != null ? new Dictionary<string, IConfigJsonValue>(members) : new Dictionary<string, IConfigJsonValue>();
        }

        public ConfigJsonObject(Token<ConfigJsonToken> startToken, string propertyName, IConfigJsonValue propertyValue) : base(startToken)
        {
            // Single-member object, as built for one parsed property.
            members = new Dictionary<string, IConfigJsonValue>() { { propertyName, propertyValue } };
        }

        public IConfigJsonValue this[string key] { get => members[key]; set => members[key] = value; }

        public ICollection<string> Keys => members.Keys;

        public ICollection<IConfigJsonValue> Values => members.Values;

        public int Count => members.Count;

        public bool IsReadOnly => members.IsReadOnly;

        public void Add(string key, IConfigJsonValue value)
        {
            // Throws on a duplicate key, whereas the indexer and Merge overwrite.
            members.Add(key, value);
        }

        public void Add(KeyValuePair<string, IConfigJsonValue> item)
        {
            members.Add(item);
        }

        public void Clear()
        {
            members.Clear();
        }

        public bool Contains(KeyValuePair<string, IConfigJsonValue> item)
        {
            return members.Contains(item);
        }

        public bool ContainsKey(string key)
        {
            return members.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, IConfigJsonValue>[] array, int arrayIndex)
        {
            members.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, IConfigJsonValue>> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        public bool Remove(string key)
        {
            return members.Remove(key);
        }

        public bool Remove(KeyValuePair<string, IConfigJsonValue> item)
        {
            return members.Remove(item);
        }

        public bool TryGetValue(string key, out IConfigJsonValue value)
        {
            return members.TryGetValue(key, out value);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return members.GetEnumerator();
        }

        /// <summary>
        /// Copies each of other's members into this object, and other wins on key clashes: {"a":1}
        /// merged with {"a":2,"b":3} gives a=2, b=3. Values are shared, not cloned.
        /// </summary>
        public void Merge(ConfigJsonObject other)
        {
            foreach (KeyValuePair<string, IConfigJsonValue> item in other)
                this[item.Key] = item.Value;
        }
    }

    /// <summary>
    /// Base of every node; holds the token where the value begins, which the parser reuses as the
    /// start token for lists and objects.
    /// </summary>
    public abstract class ConfigJsonValue : IConfigJsonValue
    {
        public Token<ConfigJsonToken> StartToken { get; }

        protected ConfigJsonValue(Token<ConfigJsonToken> startToken)
        {
            StartToken = startToken;
        }
    }
}
