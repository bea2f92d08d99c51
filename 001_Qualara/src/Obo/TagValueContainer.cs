/*
 * Stores a record's tag:value pairs in a dictionary keyed by tag, with lookups that return null
 * when a key is missing.
 */
using System.Collections.Generic;
using Qualara.Db.Query;

namespace Qualara.Obo
{
    public class TagValueContainer : IQualifierEnabled<TagValuePair>
    {
        public IDictionary<string, TagValuePair> Qualifiers { get; private set; }

        public TagValueContainer()
        {
            Qualifiers = new Dictionary<string, TagValuePair>();
        }

        public TagValueContainer(IEnumerable<TagValuePair> pairs)
            : this()
        {
            foreach (var tag in pairs)
            {
                // Keys are lower-cased; when a tag repeats, the last pair wins.
                Qualifiers[tag.Tag.ToLowerInvariant()] = tag;
            }
        }

        public IEnumerable<TagValuePair> GetTags()
        {
            return Qualifiers.Values;
        }

        /// <summary>
        /// Lookup uses the dictionary's default case-sensitive comparison, so the key must match
        /// the stored case exactly.
        /// </summary>
        public TagValuePair GetTagOrNull(string key)
        {
            TagValuePair ret;
            return Qualifiers.TryGetValue(key, out ret) ? ret : null;
        }

        public string GetTagValueOrNull(string key)
        {
            TagValuePair tag;
            return Qualifiers.TryGetValue(key, out tag) ? tag.Value : null;
        }
    }
}
