/*
 * Declares a marker attribute with no members, allowed once per class, struct or method, and not
 * inherited.
 */
using System;
using NorveRel.Auth;
using NorveRel.Blast;
using NorveRel.Search;

namespace NorveRel.Config {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class AppConfigAttribute : Attribute {
    }
}
