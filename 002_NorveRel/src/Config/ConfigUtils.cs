using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Config;

namespace NorveRel.Config
{
    /// <summary>
    /// Type codes of resource configs, read from their <see cref="TypeCodeAttribute"/>.
    /// </summary>
    public static class ConfigUtils
    {
        /// <summary>
        /// The code a resource config type is written under, or null when it has none.
        /// </summary>
        public static string TypeToTypeCode(Type type)
        {
            return ReflectionUtils.GetFirstAttribute<TypeCodeAttribute>(type)?.TypeCode;
        }

        /// <summary>
        /// The type codes declared in the assemblies of the given types, each assembly once.
        /// </summary>
        public static IEnumerable<TypeCodeInfo> InitTypeCodes(params Type[] assemblyTypes)
        {
            return ReflectionUtils.GetAllTypeAttributeValues(assemblyTypes.Select(t => t.Assembly), typeof(TypeCodeAttribute))
                .Select(tav => new TypeCodeInfo(tav.AttributeValue.ToString(), tav.Type.FullName, tav.Type));
        }
    }
}
