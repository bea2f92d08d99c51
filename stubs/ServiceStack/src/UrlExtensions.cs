// Stand-in for ServiceStack's request URL builder (ServiceStack.Client's UrlExtensions): the URL
// of a request object is the path of its Route attribute whose {Variables} the request fills best,
// with those properties put in; for GET, the other set properties follow as the query string. A
// property's name on the wire is its ApiMember Name, else its DataMember Name, else its own.
// Without a Route attribute the path is /{format}/reply/{TypeName}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using ServiceStack.Text;

namespace ServiceStack
{
    public static class UrlExtensions
    {
        private static readonly Regex Variable = new Regex(@"\{(\w+)\*?\}");

        public static string ToUrl(this object requestDto, string httpMethod = "GET", string formatFallbackToPredefinedRoute = null)
        {
            var type = requestDto.GetType();
            var props = WireProperties(type).ToList();
            var values = props.ToDictionary(p => p.Property.Name, p => p.Property.GetValue(requestDto, null));

            var routes = type.GetCustomAttributes(typeof(RouteAttribute), true).Cast<RouteAttribute>()
                             .Where(r => r.Verbs == null || r.Verbs.Split(',').Any(v => v.Trim().Equals(httpMethod, StringComparison.OrdinalIgnoreCase)))
                             .ToList();
            string path;
            var inPath = new HashSet<string>();
            if (routes.Count == 0)
            {
                path = "/" + (formatFallbackToPredefinedRoute ?? "json") + "/reply/" + type.Name;
            }
            else
            {
                // The route whose variables are all set and that takes the most of them; when no
                // route is fully set, the one needing the fewest.
                var route = routes.Select(r => new { Route = r, Vars = Variable.Matches(r.Path).Cast<Match>().Select(m => m.Groups[1].Value).ToList() })
                                  .OrderByDescending(r => r.Vars.All(v => IsSet(values, v)))
                                  .ThenBy(r => r.Vars.All(v => IsSet(values, v)) ? -r.Vars.Count : r.Vars.Count)
                                  .First();
                path = Variable.Replace(route.Route.Path, m => {
                    var name = m.Groups[1].Value;
                    inPath.Add(name);
                    values.TryGetValue(name, out object value);
                    return Uri.EscapeDataString(FormatValue(value));
                });
                if (!path.StartsWith("/"))
                    path = "/" + path;
            }

            if (!httpMethod.Equals("GET", StringComparison.OrdinalIgnoreCase) && !httpMethod.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
                return path;
            var query = new StringBuilder();
            foreach (var prop in props)
            {
                var value = values[prop.Property.Name];
                if (value == null || inPath.Contains(prop.Property.Name))
                    continue;
                query.Append(query.Length == 0 ? "?" : "&")
                     .Append(Uri.EscapeDataString(prop.WireName)).Append('=')
                     .Append(Uri.EscapeDataString(FormatValue(value)));
            }
            return path + query;
        }

        private static bool IsSet(IDictionary<string, object> values, string name)
        {
            if (!values.TryGetValue(name, out object value) || value == null)
                return false;
            var type = value.GetType();
            return !type.IsValueType || !value.Equals(Activator.CreateInstance(type));
        }

        private class WireProperty
        {
            public PropertyInfo Property;
            public string WireName;
        }

        /// <summary>The public readable properties; of a DataContract type, its DataMembers only.</summary>
        private static IEnumerable<WireProperty> WireProperties(Type type)
        {
            bool contract = type.GetCustomAttributes(typeof(DataContractAttribute), true).Length > 0;
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0
                    || prop.IsDefined(typeof(IgnoreDataMemberAttribute), true))
                    continue;
                var dataMember = (DataMemberAttribute) prop.GetCustomAttributes(typeof(DataMemberAttribute), true).FirstOrDefault();
                if (contract && dataMember == null)
                    continue;
                var apiMember = (ApiMemberAttribute) prop.GetCustomAttributes(typeof(ApiMemberAttribute), true).FirstOrDefault();
                yield return new WireProperty {
                    Property = prop,
                    WireName = apiMember?.Name ?? dataMember?.Name ?? prop.Name
                };
            }
        }

        /// <summary>Text as it is, a list as its items joined by commas, anything else as JSV.</summary>
        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case string text:
                    return text;
                case Enum _:
                    return value.ToString();
                case bool flag:
                    return flag ? "true" : "false";
                case IEnumerable items:
                    return string.Join(",", items.Cast<object>().Select(FormatValue));
                default:
                    return TypeSerializer.SerializeToString(value, value.GetType());
            }
        }
    }
}
