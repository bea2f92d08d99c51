using System.Runtime.Serialization;
using Qualara.Db;
using Utf8Json;
using Utf8Json.Resolvers;

namespace NorveRel.Tracks
{
    public class TrackSearchOptions
    {
        /// <summary>
        /// The DataMember names fix the JSON keys, so "skip_indexing" and "enable_wildcard" must
        /// match the stored JSON.
        /// </summary>
        [DataMember(Name = "skip_indexing")]
        public bool SkipIndexing;

        [DataMember(Name = "enable_wildcard")]
        public bool EnableWildcard;

        public static TrackSearchOptions FromJsonString(string json)
        {
            // Null or empty JSON yields null options rather than a default object.
            if (string.IsNullOrEmpty(json))
                return null;
            return JsonSerializer.Deserialize<TrackSearchOptions>(json);
        }

        public string ToJsonString()
        {
            // Null members are left out of the output.
            return JsonSerializer.ToJsonString(this, StandardResolver.ExcludeNull);
        }
    }

    public class SearchOptions
    {
        public NumId Id { get; set; }

        public string TrackName { get; set; }

        public NumId? MapSetId { get; set; }
        public TrackSearchOptions Options { get; set; }
    }
}
