// Stand-in for Utf8Json's JsonSerializer (Utf8Json is not served here): the members that the
// project's files call, handing the work on to Newtonsoft.Json. As in Utf8Json, public fields and
// properties are written under their own names, or under [DataMember(Name = ...)] where given.
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Utf8Json.Resolvers;

namespace Utf8Json
{
    /// <summary>Chooses how values are written; see <see cref="StandardResolver"/>.</summary>
    public interface IJsonFormatterResolver
    {
        bool ExcludeNull { get; }
    }

    public static class JsonSerializer
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings(StandardResolver.Default));
        }

        public static string ToJsonString<T>(T value, IJsonFormatterResolver resolver = null)
        {
            return JsonConvert.SerializeObject(value, Settings(resolver ?? StandardResolver.Default));
        }

        private static JsonSerializerSettings Settings(IJsonFormatterResolver resolver)
        {
            return new JsonSerializerSettings
            {
                ContractResolver = DataMemberNameResolver.Instance,
                NullValueHandling = resolver.ExcludeNull ? NullValueHandling.Ignore : NullValueHandling.Include
            };
        }

        private class DataMemberNameResolver : DefaultContractResolver
        {
            public static readonly DataMemberNameResolver Instance = new DataMemberNameResolver();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var dataMember = member.GetCustomAttribute<DataMemberAttribute>();
                if (!string.IsNullOrEmpty(dataMember?.Name))
                    property.PropertyName = dataMember.Name;
                return property;
            }
        }
    }
}

namespace Utf8Json.Resolvers
{
    public sealed class StandardResolver : IJsonFormatterResolver
    {
        public static readonly IJsonFormatterResolver Default = new StandardResolver(false);
        public static readonly IJsonFormatterResolver ExcludeNull = new StandardResolver(true);

        private StandardResolver(bool excludeNull)
        {
            ExcludeNull_ = excludeNull;
        }

        private readonly bool ExcludeNull_;

        bool IJsonFormatterResolver.ExcludeNull => ExcludeNull_;
    }
}
