using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Collections.Generic;
using Qualara.IO;
using JetBrains.Annotations;

namespace Qualara.Common
{

  /// <summary>
  /// Various utility methods for performing reflection style operations in the Markup
  /// context.
  /// </summary>
  public static class ReflectionUtils
  {

    private static readonly object SyncRoot = new object();
    /// <summary>
    /// NullableTypes is a copy-on-write map from a value type to its Nullable&lt;T&gt;. It is read
    /// without a lock and replaced as a whole under SyncRoot.
    /// </summary>
    private static IDictionary<Type, Type> NullableTypes = new Dictionary<Type, Type>();

    /// <summary>
    /// An empty collection of parameters (can be used in all methods that have an "args"
    /// array).
    /// </summary>
    public static readonly object[] EMPTY_ARGS = new object[0];

    /// Matches full or partial type names including possible generic type arguments.
    /// Examples: MyNamespace.MyClass`4
    ///           MyNamespace.MyClass`4[[System.Int32],[System.Double],[System.Single],[System.String]]
    private static readonly Regex RX_TYPE_NAME =
                new Regex(@"(?<typeName>[a-zA-Z_]\w*[\.\+]?)+(`\w+)?(\[(?<genericArgs>[^:]+)\])?(:in:\[\],ex:\[])*",
                          RegexOptions.Compiled);

    /// <summary>
    /// Matches type parameters of T&lt;T2&gt; or T&lt;T2[]&gt;.
    /// </summary>
    private static readonly Regex RX_TYPE_PARAM =
                new Regex(@"((?<typeParam>\[.*?\])|(?<typeParam>[\w\.`]+(\[.*?\])?))(:in:\[\],ex:\[\])*",
                          RegexOptions.Compiled);

    /// A cache of readable type names, because these are computationally expensive to
    /// compute
    private static IDictionary<Type, string> readableTypeNames =
      new Dictionary<Type, string>();



    /// <summary>
    /// Gets a default value for the specified type.  For reference types and
    /// <see cref="Nullable{T}"/> types, <c>null</c> is always retrieved.  For structs, an
    /// instance is created by invoking the default constructor.
    /// </summary>
    /// <param name="type">The type for which to get a default value.</param>
    /// <returns>The default value or <c>null</c> if the value could not be determined.
    /// </returns>
    [CanBeNull]
    public static object GetDefaultValue([CanBeNull] Type type)
    {
      // A null type gives null instead of throwing, so callers can pass an unresolved type.
      if (type == null)
      {
        return null; // can happen while parsing types dynamically
      }
      // Enums and user structs pass IsStructOrPrimitive as well as primitives, so each of them
      // gets its zeroed instance through the parameterless constructor.
      if (IsStructOrPrimitive(type))
      {
        return Activator.CreateInstance(type);
      }
      else
      {
        return null; // Reference type - unconditional NULL
      }
    }

    /// <summary>
    /// Retrieves all types in the specified assembly that have the specified attribute type.
    /// </summary>
    /// <param name="assembly">The assembly to search for the types.</param>
    /// <param name="attributeType">The attribute type that identifies the desired types.</param>
    /// <returns>A collection of matching types.</returns>
    public static IEnumerable<Type> GetAllTypesWithAttributes(
          [NotNull] Assembly assembly, [NotNull] Type attributeType)
    {
      // GetTypes throws when any type in the assembly fails to load. Here that exception reaches
      // the caller during enumeration, unlike GetAllSubclasses, which logs and skips it.
      foreach (var t in assembly.GetTypes())
      {
        // Passing true includes attributes inherited from base classes, so subclasses of a marked
        // type match too.
        var attrs = t.GetCustomAttributes(attributeType, true);
        if (attrs.Length <= 0)
        {
          continue;
        }
        yield return t;
      }
    }

    /// <summary>
    /// Retrieves all types in the specified assemblies that have the specified attribute type.
    /// </summary>
    /// <param name="assemblies">The assemblies to search for the types.</param>
    /// <param name="attributeType">The attribute type that identifies the desired types.</param>
    /// <returns>A collection of matching types.</returns>
    public static IEnumerable<Type> GetAllTypesWithAttributes(
            [NotNull] IEnumerable<Assembly> assemblies, [NotNull] Type attributeType)
    {
      foreach (var assembly in assemblies)
      {
        foreach (var t in GetAllTypesWithAttributes(assembly, attributeType))
        {
          yield return t;
        }
      }
    }

    /// <summary>
    /// Retrieves all types in the specified assembly that have the specified attribute type.
    /// </summary>
    /// <param name="assembly">The assembly to search for the types.</param>
    /// <param name="attributeType">The attribute type that identifies the desired types.</param>
    /// <returns>
    /// A collection of matching type - attribute value entries. The value is taken from
    /// the first property of the attribute type other than <c>TypeId</c>. Nothing is
    /// returned if the attribute type has no such property.
    /// </returns>
    public static IEnumerable<TypeAttributeValue> GetAllTypeAttributeValues(
          [NotNull] Assembly assembly, [NotNull] Type attributeType)
    {
      // The attribute's value is read from the first public property other than TypeId. If TypeId
      // is the only property, the sequence is empty.
      var property = attributeType.GetProperties().FirstOrDefault(p => !p.Name.Equals("TypeId"));
      if (null == property)
      {
        yield break;
      }
      foreach (var t in assembly.GetTypes())
      {
        var attrs = t.GetCustomAttributes(attributeType, true);
        if (attrs.Length <= 0)
        {
          continue;
        }
        // Only the first matching attribute instance is used, even when the attribute is declared
        // several times or inherited.
        yield return GetTypeAtributeValue(t, attributeType, attrs[0], property);
      }
    }

    /// <summary>
    /// Retrieves all types in the specified assemblies that have the specified attribute type.
    /// </summary>
    /// <param name="assemblies">The assemblies to search for the types.</param>
    /// <param name="attributeType">The attribute type that identifies the desired types.</param>
    /// <returns>
    /// A collection of matching type - attribute value entries. The value is taken from
    /// the first property of the attribute type other than <c>TypeId</c>. Nothing is
    /// returned if the attribute type has no such property.
    /// </returns>
    public static IEnumerable<TypeAttributeValue> GetAllTypeAttributeValues(
            [NotNull] IEnumerable<Assembly> assemblies, [NotNull] Type attributeType)
    {
      var property =
        attributeType.GetProperties().FirstOrDefault(p => !p.Name.Equals("TypeId"));
      if (null == property)
      {
        yield break;
      }
      // Distinct prevents the same assembly from yielding its types twice. The assemblies overload
      // of GetAllTypesWithAttributes has no such step, so it repeats types when an assembly is
      // listed twice.
      foreach (var assembly in assemblies.Distinct())
      {
        foreach (var t in assembly.GetTypes())
        {
          var attrs = t.GetCustomAttributes(attributeType, true);
          if (attrs.Length <= 0)
          {
            continue;
          }
          yield return GetTypeAtributeValue(t, attributeType, attrs[0], property);
        }
      }
    }





    /// <summary>
    /// Returns the specified type-attribute pair.
    /// </summary>
    /// <param name="type">The main type.</param>
    /// <param name="attributeType">The attribute type.</param>
    /// <param name="attributeInstance">The attribute value.</param>
    /// <param name="property">The property that contains the return value that identifies
    /// the <paramref name="attributeInstance"/>.
    /// </param>
    /// <returns>A type-attribute pair.</returns>
    private static TypeAttributeValue GetTypeAtributeValue(
     Type type, Type attributeType, object attributeInstance, PropertyInfo property)
    {

      return new TypeAttributeValue(type, attributeType, property.GetValue(attributeInstance));
    }

    /// <summary>
    /// Checks if a given type is a struct or a primitive value (e.g. <code>float</code>, or
    /// <code>int</code>). This method does NOT check for <see cref="Nullable{T}"/>
    /// value types!
    /// </summary>
    /// <param name="type">The type to check (may not be <code>null</code>).</param>
    /// <returns>
    /// <code>true</code> if the type is a primitive or struct, otherwise
    /// <code>false</code>.
    /// </returns>
    public static bool IsStructOrPrimitive(Type type)
    {
      // Primitive types (such as int, float, ushort, byte, etc.) are all structs so we
      // need to separately test for them.
      if (type.IsPrimitive)
      {
        return true;
      }
      // Value types are non-interface, non-abstract, non-class
      return !type.IsClass && !type.IsInterface && !type.IsAbstract;
    }

    /// <summary>
    /// Resolves a nullable type for a given object. For classes this will simply retrieve
    /// the type of the given object. For structs (and primitives) the
    /// <see cref="Nullable{T}"/> type will instead be resolved and returned.
    /// </summary>
    /// <param name="obj">The object instance for which to resolve the type (may not be
    /// <code>null</code>).</param>
    /// <returns>If <code>obj</code> is a class, the type of <code>obj</code> is returned.
    /// For structs and primitives, the <code>Nullable{T}</code> type is returned.
    /// </returns>
    public static Type ResolveNullableType([NotNull] object obj)
    {
      var type = obj.GetType();
      // Classes, interfaces and abstract types are returned unchanged. Only structs, enums and
      // primitives go on to the Nullable<T> lookup.
      if (!IsStructOrPrimitive(type))
      {
        return type;
      }
      // This read is lock-free. A miss builds a copy that includes the new entry, so readers never
      // see a dictionary that is half-updated.
      if (!NullableTypes.TryGetValue(type, out Type result))
      {
        lock (SyncRoot)
        {
          var newNullableTypes = new Dictionary<Type, Type>(NullableTypes);
          result = typeof(Nullable<>).MakeGenericType(new[] { type });
          newNullableTypes[type] = result;
          NullableTypes = newNullableTypes;
        }
      }
      // The Nullable type is returned only when this check passes; otherwise the object's own
      // runtime type is returned.
      if (result.IsInstanceOfType(obj))
      {
        return result;
      }
      else
      {
        return type;
      }
    }

    /// <summary>
    /// Retrieves the first attribute instance on the specified type, or <code>null</code>
    /// if the type doesn't have an attribute of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of attribute to retrieve.</typeparam>
    /// <param name="type">The type whose attribute to inspect.</param>
    /// <returns>The attribute instance or <code>null</code> if no attribute of the
    /// specified type is defined. If the attribute is defined multiple times, the first
    /// instance will be returned.</returns>
    public static T GetFirstAttribute<T>(Type type) where T : Attribute
    {
      return type.GetCustomAttributes(typeof(T), true).FirstOrDefault() as T;
    }

    /// <summary>
    /// Retrieves the first attribute instance on the specified member, or <code>null</code>
    /// if the member doesn't have an attribute of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of attribute to retrieve.</typeparam>
    /// <param name="member">The member whose attribute to inspect.</param>
    /// <returns>The attribute instance or <code>null</code> if no attribute of the
    /// specified type is defined. If the attribute is defined multiple times, the first
    /// instance will be returned.</returns>
    public static T GetFirstAttribute<T>(MemberInfo member) where T : Attribute
    {
      return member.GetCustomAttributes(typeof(T), true).FirstOrDefault() as T;
    }

    /// <summary>
    /// Retrieves the first enum value attribute instance on the specified enum value, or
    /// <c>null</c> if the enum value doesn't have an attribute of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of attribute to retrieve.</typeparam>
    /// <typeparam name="TEnum">The enum type.</typeparam>
    /// <param name="enumValue">The enum value whose attribute to inspect.</param>
    /// <returns>The attribute instance or <c>null</c> if no attribute of the
    /// specified type is defined. If the attribute is defined multiple times, the first
    /// instance will be returned.</returns>
    public static T GetFirstAttribute<T, TEnum>(TEnum enumValue)
      where T : Attribute where TEnum : struct, IConvertible
    {
      // The TEnum constraint cannot require an enum, so other IConvertible structs are filtered
      // out here.
      if (!typeof(TEnum).IsEnum)
      {
        return null;
      }
      // Boxing through "as Enum" gives the runtime Enum that GetEnumAttribute needs.
      return GetEnumAttribute<T>(enumValue as Enum);
    }

    /// <summary>
    /// Retrieves the first attribute of the specified type that is defined on the named
    /// member (e.g. field, property or method) of the class <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of the class on which to look for the member.</typeparam>
    /// <typeparam name="TAttribute">The type of attribute to retrieve.</typeparam>
    /// <param name="memberName">The name of the class member.</param>
    /// <returns>The attribute or <c>null</c> if no member with the given name exists or if
    /// no attribute of the specified type is defined. If the member name matches multiple
    /// members (for multiple different overloaded methods), the first member is inspected.
    /// </returns>
    public static TAttribute GetMemberAttribute<T, TAttribute>(string memberName)
            where T : class where TAttribute : Attribute
    {
      // GetMember returns public members only. Of overloads, only the first is inspected.
      var members = typeof(T).GetMember(memberName);
      if (members.Length == 0)
      {
        return null;
      }
      return GetFirstAttribute<TAttribute>(members[0]);
    }

    /// <summary>
    /// Retrieves a defined attribute from an assembly.
    /// </summary>
    /// <typeparam name="T">The type of the attribute to retrieve.</typeparam>
    /// <param name="assembly">The assembly from whose metadata the attribute should be retrieved.
    /// </param>
    /// <returns>The attribute instance or <c>null</c> if the assembly does not define an attribute of the
    /// specified type.</returns>
    [CanBeNull]
    public static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
    {
      var objs = assembly.GetCustomAttributes(typeof(T), true);
      if (objs == null || objs.Length == 0)
      {
        return null;
      }
      else
      {
        // GetCustomAttributes(typeof(T)) returns only T or subclasses, so this cast holds.
        return (T)(objs[0]);
      }
    }

    /// <summary>
    /// Retrieves all properties of the specified item class, but ordered by the
    /// <see cref="OrderAttribute"/> for each property. Properties with the same order attribute
    /// number are further ordered by the property name. Properties without an order attribute are
    /// taken as being the same as a property with an order attribute number of 0.
    /// </summary>
    /// <param name="itemType">The item type.</param>
    /// <returns>A list of all properties ordered by their order attribute numbers. The
    /// list is never <c>null</c> but may be empty.</returns>
    [NotNull]
    public static IList<PropertyInfo> GetOrderedProperties([NotNull] Type itemType)
    {
      var orderedProperties = new List<KeyValuePair<int, PropertyInfo>>();
      foreach (var p in itemType.GetProperties())
      {
        // Unannotated properties sort as 0, so negative order numbers come before them and
        // positive numbers after.
        var orderNo = 0;
        var order = GetFirstAttribute<OrderAttribute>(p);
        if (order != null)
        {
          orderNo = order.OrderNo;
        }
        orderedProperties.Add(
          new KeyValuePair<int, PropertyInfo>(orderNo, p));
      }
      orderedProperties.Sort(
        (kvp1, kvp2) =>
        {
          var cmp = kvp1.Key.CompareTo(kvp2.Key);
          if (cmp == 0)
          {
            // Equal order numbers fall back to a name comparison, so the result does not depend on
            // the order returned by GetProperties.
            return QualaraUtil.NaturalCompare(kvp1.Value.Name, kvp2.Value.Name, true);
          }
          return cmp;
        });
      return orderedProperties.Select(p => p.Value).ToList();
    }

    /// <summary>
    /// Encapsulates an enum type and a boxed value of that type.
    /// </summary>
    private struct EnumValue : IEquatable<EnumValue>
    {
      [NotNull]
      public readonly Type EnumType;

      [NotNull]
      public readonly object Value;

      public EnumValue(Type enumType, object value)
      {
        EnumType = enumType;
        Value = value;
      }

      public bool Equals(EnumValue other)
      {
        // Value is the boxed enum, and its Equals compares the underlying number. Two types with
        // the same number therefore differ only through EnumType.
        return EnumType == other.EnumType && Value.Equals(other.Value);
      }

      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }
        return obj is EnumValue value && Equals(value);
      }

      public override int GetHashCode()
      {
        // The type hash is multiplied by 397 before the XOR so that the type and the value spread
        // into different bits.
        return (EnumType.GetHashCode() * 397) ^ Value.GetHashCode();
      }
    }
    
    
    /// <summary>
    /// Retrieves all possible values for the specified flags-style enumeration, optionally
    /// removing all overlapping flags that only specify more powerful combinations of more basic
    /// flags. If overlapping flags are removed, then this method expects flag values to be
    /// defined as powers of two, i.e. each defined value has <i>at most</i> one <c>1</c>
    /// bit.
    /// </summary>
    /// <param name="enumType">A multi-flag enum type.</param>
    /// <param name="removeOverlappingFlags">Indicates whether to omit enum values that specify a
    /// combination of more basic enum values.</param>
    /// <returns>All possible values in the specified enumeration type.</returns>
    public static IEnumerable GetEnumValues(Type enumType, bool removeOverlappingFlags = false)
    {
      // When the flag is false, every defined value is returned, including zero and combined
      // values, in the order Enum.GetValues gives them.
      var enumValues = Enum.GetValues(enumType);
      if (!removeOverlappingFlags)
      {
        return enumValues;
      }
      // Optimization: materialize a list of key-object pairs (each object is a Boxed value)
      var boxedValues = new List<KeyValuePair<long, object>>(enumValues.OfType<object>()
                          .Select(v => new KeyValuePair<long, object>(Convert.ToInt64(v), v))
                          .Where(kvp => kvp.Key != 0));
      // O(NlogN)
      boxedValues.Sort((v1, v2) => v1.Key.CompareTo(v2.Key));
      // O(N^2)
      var filteredValues = new List<object>(boxedValues.Count);
      // The loop walks from the largest value to the smallest and drops a value if it shares a bit
      // with any smaller value. For Read=1, Write=2, ReadWrite=3, the value 3 overlaps 1 and is
      // removed, which leaves Write and Read. The result is therefore in descending numeric order.
      for (var i = boxedValues.Count - 1; i >= 0; i--)
      {
        var boxedValue = boxedValues[i];
        var hasOverlaps = false;
        // Only values below i are compared, so the smallest value that carries a given bit is the
        // one kept.
        for (var j = 0; j < i; j ++)
        {
          if ((boxedValue.Key & boxedValues[j].Key) != 0)
          {
            hasOverlaps = true;
            break;
          }
        }
        if (!hasOverlaps)
        {
          filteredValues.Add(boxedValue.Value);
        }
      }
      // Total complexity: O(N^2)
      return filteredValues;
    }

    /// <summary>
    /// Returns a more readable type name than <code>Type.Name</code> by stripping everything
    /// after the backtick (<code>`</code>) and modifying the trailing portion to use angled
    /// brackets instead of backticks. E.g., <code>System.Collections.Generic.List`1
    /// </code> is turned into <code>List&lt;T&gt;</code>.
    /// </summary>
    /// <param name="type">The generic type name to make readable.</param>
    /// <returns>The readable type name.</returns>
    public static string GetReadableName(this Type type)
    {
      // The backtick suffix, such as "`2" in "Dictionary`2", is cut off before the arguments are
      // appended.
      var name = type.Name;
      var index = name.IndexOf("`", StringComparison.Ordinal);
      if (index != -1)
      {
        name = name.Substring(0, index);
      }
      if (!type.IsGenericType)
      {
        return name;
      }
      var sb = new StringBuilder(name);
      sb.Append("<");
      var prefix = "";
      // Arguments are named recursively. Dictionary<string, List<int>> becomes "Dictionary<String,
      // List<Int32>>". An open definition lists its parameter names, for example "List<T>".
      foreach (var parameter in type.GetGenericArguments())
      {
        sb.Append(prefix);
        sb.Append(parameter.GetReadableName());
        prefix = ", ";
      }
      sb.Append(">");
      return sb.ToString();
    }

    /// <summary>
    /// Converts the string representation of a (possibly nested generic) .NET type into a
    /// readable type name without namespaces and with angled brackets for the generic type
    /// arguments, e.g. <c>System.Collections.Generic.List`1[[System.String]]</c> becomes
    /// <c>List&lt;String&gt;</c>.
    /// </summary>
    /// <param name="typeName">The .NET type Name</param>
    /// <returns>Readable type Name</returns>
    public static string ToReadableTypeName(string typeName)
    {
      var match = RX_TYPE_NAME.Match(typeName);
      if (!match.Success)
      {
        return typeName;
      }
      // Extract base type name
      var baseType = match.Groups["typeName"].Value;
      if (string.IsNullOrEmpty(baseType))
      {
        return typeName;
      }
      // Extract generic type arguments
      var typeParams = match.Groups["genericArgs"].Value;
      if (string.IsNullOrEmpty(typeParams))
      {
        return baseType;
      }
      var sb = new StringBuilder(baseType);
      sb.Append("<");
      var prefix = "";
      // Nested generic arguments are handled by recursion. Readable arguments are joined with ","
      // without a space, unlike GetReadableName, which uses ", ".
      foreach (var paramName in SplitTypeParams(typeParams))
      {
        sb.Append(prefix);
        sb.Append(ToReadableTypeName(paramName));
        prefix = ",";
      }
      sb.Append(">");
      return sb.ToString();
    }

    /// <summary>
    /// Convert a <code>Type</code> to a more readable variant of <code>Type.Name</code>.
    /// This will strip the namespace and replace the trailing backtick (<code>`</code>)
    /// with angled brackets (<code><code>&lt;&gt;</code></code>).
    /// </summary>
    /// <param name="t">Type to change.</param>
    /// <returns>A readable representation of the type's name.</returns>
    public static string ToReadableTypeName(this Type t)
    {
      // The cache key is the Type, but the name is built from FullName through the string parser.
      if (!readableTypeNames.TryGetValue(t, out string nameval))
      {
        lock (readableTypeNames)
        {
          // FullName is null for generic parameters and some open constructed types, so the parser
          // receives whatever FullName returns for those.
          nameval = ToReadableTypeName(t.FullName);
          readableTypeNames = new Dictionary<Type, string>(readableTypeNames) { [t] = nameval };
        }
      }
      return nameval;
    }

    /// <summary>
    /// Converts the specified method to a readable name, containing the fully qualified, readable
    /// declaring type name and the simple name of the method.
    /// </summary>
    /// <param name="method">The method whose readable name is desired.</param>
    /// <returns>The readable name of the method plus declaring type</returns>
    public static string ToReadableMethodName([NotNull] MethodInfo method)
    {
      // DeclaringType is null for global methods, and those fall back to the bare method name.
      var declType = method.DeclaringType?.FullName;
      return string.IsNullOrEmpty(declType)
               ? method.Name
               : ToReadableTypeName(declType) + "." + method.Name;
    }

    /// <summary>
    /// Splits a generic argument list at commas that sit at bracket depth zero. For example,
    /// "[System.Int32],[System.Collections.Generic.List`1[[System.String]]]" yields two items, and
    /// the inner list stays whole.
    /// </summary>
    private static IEnumerable<string> SplitTypeParams(string genericArgs)
    {
      var bracketCount = 0;
      int startInd = 0, len;
      // Parse nested generic type names as well, e.g. from nested Dictionaries, etc.
      for (var i = 0; i < genericArgs.Length; i++)
      {
        var c = genericArgs[i];
        var doYield = false;
        switch (c)
        {
          case '[':
            bracketCount++;
            break;
          case ']':
            bracketCount--;
            break;
          case ',':
            if (bracketCount == 0)
            {
              doYield = true;
            }
            break;
          // A colon at depth zero ends the scan. Setting i to the length stops the loop, and only
          // the text before it can still be yielded by the tail step.
          case ':':
            // AssemblyQualifiedName indicators
            if (bracketCount == 0)
            {
              i = genericArgs.Length;
            }
            break;
        }
        if (!doYield)
        {
          continue;
        }
        len = i - startInd;
        // Empty pieces, such as those between two adjacent commas, are not yielded.
        if (len > 0 && startInd < genericArgs.Length - 1)
        {
          yield return genericArgs.Substring(startInd, len);
        }
        startInd = i + 1;
      }
      // The tail after the last top-level comma is yielded here, because the loop only yields when
      // it reaches a comma.
      len = genericArgs.Length - startInd;
      if (len > 0 && startInd < genericArgs.Length - 1)
      {
        yield return genericArgs.Substring(startInd, len);
      }
    }

    /// <summary>
    /// Returns a value indicating whether the specified type is nullable, i.e. whether it is a
    /// class or a Nullable value type.
    /// </summary>
    /// <param name="t">Type to check if it can assume a null value.</param>
    /// <returns>Whether an instance of this type can assume a null value</returns>
    /// <summary>
    /// Whether the type is an integral type whose every value a long holds: all but ulong.
    /// </summary>
    public static bool IsInteger(this Type t)
    {
      switch (Type.GetTypeCode(t))
      {
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Int64:
          return !t.IsEnum;
      }
      return false;
    }

    /// <summary>
    /// Whether the type is an unsigned integral type: byte, ushort, uint or ulong.
    /// </summary>
    public static bool IsUnSignedInteger(this Type t)
    {
      switch (Type.GetTypeCode(t))
      {
        case TypeCode.Byte:
        case TypeCode.UInt16:
        case TypeCode.UInt32:
        case TypeCode.UInt64:
          return !t.IsEnum;
      }
      return false;
    }

    /// <summary>
    /// Whether the type is a binary floating point type: float or double.
    /// </summary>
    public static bool IsFloatingPoint(this Type t)
    {
      return t == typeof(float) || t == typeof(double);
    }

    public static bool IsNullableType(this Type t)
    {
      return t.IsClass ||
             (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
    }

    /// <summary>
    /// Returns the property type declared in type <typeparamref name="T"/> with a name
    /// matching <paramref name="property"/>.
    /// </summary>
    /// <typeparam name="T">The type in which to look for the property named by
    /// <paramref name="property"/>.</typeparam>
    /// <param name="property">The name of the property to look for.</param>
    /// <returns>The property type if the property is found, otherwise <code>null</code>.
    /// </returns>
    public static Type GetPropertyType<T>(string property) where T : class
    {
      return typeof(T).GetProperty(property)?.PropertyType;
    }

    /// <summary>
    /// Determines whether a generic type definition is assignable from a constructed generic type.
    /// This is hugely useful when checking to see if a type implements a generic interface.
    /// </summary>
    /// <param name="definition">An unconstructed generic "type" definition.
    /// e.g. <c>typeof(ISomeType&lt;,&gt;)</c>.</param>
    /// <param name="type">the type you wish to check if its generic type definition is assignable to the
    /// generic type definition.</param>
    /// <exception cref="ArgumentException"><paramref name="definition"/> is not a valid generic
    /// type definition.</exception>
    public static bool DefinitionFits(this Type definition, Type type)
    {
      // The first argument must be open, such as typeof(IDictionary<,>). A constructed type throws
      // instead of returning false.
      if (!definition.IsGenericTypeDefinition)
      {
        throw new ArgumentException("Type " + definition.GetReadableName() +
                                    "  is not a generic type definition, e.g. typeof(IDictionary<,>)",
                                    nameof(definition));
      }
      if (!type.IsGenericType)
      {
        return false;
      }
      // The type's own generic definition, its base types and its interfaces are tested here.
      for (var current = type; current != null; current = current.BaseType)
      {
        if (current.IsGenericType && current.GetGenericTypeDefinition() == definition)
        {
          return true;
        }
      }
      return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
    }

    /// <summary>
    /// Determines whether the specified sub type is a subclass or implementor of the specified
    /// type by searching all provided assemblies. If no assemblies are specified, then the
    /// assemblies of both types are searched. It is the caller's responsibility to ensure that all
    /// required assemblies have been loaded <i>before</i> invoking this method.
    /// </summary>
    /// <param name="type">The target class to find all subclasses of.</param>
    /// <param name="subType">The subclass or implementor to check existence.</param>
    /// <param name="errorLogger">An optional error logging service</param>
    /// <param name="assemblies">The assemblies to search. If no assemblies are provided,
    /// then the assemblies of <paramref name="type"/> and <paramref name="subType"/> are searched.
    /// </param>
    /// <returns><c>true</c> if the <paramref name="subType"/> is sublcass or implementor
    /// of the declared type; <c>false</c> otherwise.</returns>
    public static bool IsSubclassOf(
              Type type, Type subType, IErrorLogger errorLogger = null,
              params Assembly[] assemblies)
    {
      // Without explicit assemblies, only the assemblies of the two given types are searched. A
      // subtype defined in a third assembly is not found.
      if (assemblies == null || assemblies.Length == 0)
      {
        var typeAssembly = type.Assembly;
        var subTypeAssembly = subType.Assembly;
        assemblies = Equals(typeAssembly, subTypeAssembly)
                       ? new[] {typeAssembly}
                       : new[] {typeAssembly, subTypeAssembly};
      }
      // includeSelf is false, so a type is never reported as a subclass of itself.
      return GetAllSubclasses(type, false, errorLogger, assemblies).Contains(subType);
    }

    /// <summary>
    /// Retrieves all subclasses of the specified class by searching all provided assemblies. If no
    /// assemblies are specified, then the target class's assembly is searched. It is the caller's
    /// responsibility to ensure that all required assemblies have been loaded <i>before</i>
    /// invoking this method.
    /// </summary>
    /// <param name="superClass">The target class to find all subclasses of.</param>
    /// <param name="includeSelf">Indicates whether to include the target class or whether to
    /// return only its descendents.</param>
    /// <param name="errorLogger">An optional error logging service</param>
    /// <param name="assemblies">The assemblies to search. If no assemblies are provided,
    /// then the assembly of the specified target class is assumed to contain all subclasses.
    /// </param>
    /// <returns>All subclasses or implementations of the specified target class.</returns>
    public static IEnumerable<Type> GetAllSubclasses(
      this Type superClass, bool includeSelf = true, IErrorLogger errorLogger = null,
      params Assembly[] assemblies)
    {
      if (assemblies == null || assemblies.Length == 0)
      {
        assemblies = new[] { superClass.Assembly };
      }
      // The HashSet removes duplicates when the same assembly is passed more than once.
      var subTypes = new HashSet<Type>();
      foreach (var assembly in assemblies)
      {
        try
        {
          // If GetTypes throws for an assembly, the outer catch logs it and the whole assembly
          // contributes nothing. A failure on a single type skips only that type.
          foreach (var otherType in assembly.GetTypes())
          {
            try
            {
              // IsAssignableFrom also accepts interfaces and abstract types, so they appear in the
              // result next to concrete classes.
              if ((includeSelf || otherType != superClass) && superClass.IsAssignableFrom(otherType))
              {
                subTypes.Add(otherType);
              }
            }
            catch (Exception e)
            {
              errorLogger?.LogError("Error parsing type " + otherType, e);
            }
          }
        }
        catch (Exception e)
        {
          errorLogger?.LogError("Error loading types from assembly " + assembly, e);
        }
      }
      return subTypes;
    }

    /// <summary>
    /// Retrieves all constructors of the subclasses of the specified class by searching all
    /// provided assemblies. If no assemblies are specified, then the target class's assembly is
    /// searched. It is the caller's responsibility to ensure that all required assemblies have
    /// been loaded <i>before</i> invoking this method.
    /// </summary>
    /// <param name="superClass">The base class for the classes for which to find constructors.
    /// </param>
    /// <param name="constructorArgs">An optional set of constructor arguments to search for. If no
    /// args are specified, the default constructor is searched.</param>
    /// <param name="includeSelf">Whether to include the constructors of the specified target class
    /// or whether to only return constructors for its subclasses.</param>
    /// <param name="errorLogger">An optional error logging service</param>
    /// <param name="assemblies">The assemblies to search. If no assemblies are available, then the
    /// specified target class's assembly is assumed to hold all subclasses.</param>
    /// <returns>All constructors of classes that are subclasses of the super class and that
    /// have constructors with the specified arguments.</returns>
    public static IEnumerable<ConstructorInfo> GetAllConstructors(
                Type superClass, Type[] constructorArgs = null, bool includeSelf = true,
                IErrorLogger errorLogger = null, params Assembly[] assemblies)
    {
      var constructors = new List<ConstructorInfo>();
      // Null means the public parameterless constructor. Types without a matching public
      // constructor are left out silently.
      if (constructorArgs == null)
      {
        constructorArgs = Type.EmptyTypes;
      }
      foreach (var type in GetAllSubclasses(superClass, includeSelf, errorLogger, assemblies))
      {
        try
        {
          if (type.GetConstructor(constructorArgs) is ConstructorInfo ctor)
            constructors.Add(ctor);
        }
        catch (Exception e)
        {
          errorLogger?.LogError("Error accessing constructor for type " + type, e);
        }
      }
      return constructors;
    }

    /// <summary>
    /// Collects all assemblies for the specified types and puts them into a small, ordered array.
    /// </summary>
    /// <param name="types">One or more types whose assemblies are desired.</param>
    /// <returns>The set of assemblies in the order the types were specified.</returns>
    public static Assembly[] CollectAssemblies(params Type[] types)
    {
      var assemblies = new LinkedSet<Assembly>();
      assemblies.AddRange(types.Select(t => t.Assembly));
      return assemblies.ToArray();
    }

    /// <summary>
    /// Retrieves all public instance properties and/or fields of the specified type that have an
    /// attribute of the specified type, together with the first such attribute.
    /// </summary>
    /// <typeparam name="TAttribute">The generic attribute type.</typeparam>
    /// <param name="parentType">The type whose members to inspect.</param>
    /// <param name="includeProperties">Whether to check properties for the member attribute.</param>
    /// <param name="includeFields">Whether to check fields for the member attribute.</param>
    /// <returns>An enumerable of member-attribute value pairs for each matching attribute.
    /// </returns>
    [ItemNotNull]
    public static IEnumerable<MemberAttributeInfo<TAttribute>>
      GetPropertiesWithAttribute<TAttribute>(
        Type parentType, bool includeProperties = true, bool includeFields = true)
      where TAttribute : Attribute
    {
      var memberTypes = default(MemberTypes);

      if (includeProperties)
      {
        memberTypes |= MemberTypes.Property;
      }
      if (includeFields)
      {
        memberTypes |= MemberTypes.Field;
      }
      // With both switches off, nothing is yielded; FindMembers would otherwise receive an empty
      // filter.
      if (memberTypes == 0)
      {
        yield break;
      }
      // Only public instance members are considered. The filter delegate accepts every member that
      // FindMembers passes to it.
      foreach (var m in parentType.FindMembers(memberTypes,
                                               BindingFlags.Public | BindingFlags.Instance,
                                               (info, o) => true, null))
      {
        var attr = GetFirstAttribute<TAttribute>(m);
        if (attr != null)
        {
          yield return new MemberAttributeInfo<TAttribute>(m, attr);
        }
      }
    }



    /// <summary>
    /// Determines whether the method has the exact same signature as the specified delegate
    /// type.
    /// </summary>
    /// <typeparam name="T">A delegate type.</typeparam>
    /// <param name="method">The method whose signature to compare with the delegate type.
    /// </param>
    /// <returns>Whether the method has the exact same signature as the specified delegate.
    /// </returns>
    public static bool IsMethodCompatibleWithDelegate<T>(MethodInfo method) where T : class
    {
      var invokeMethodInfo = typeof(T).GetMethod("Invoke");
      if (invokeMethodInfo == null)
      {
        return false;
      }
      // Return types must match exactly; assignable types are not accepted.
      if (invokeMethodInfo.ReturnType != method.ReturnType)
      {
        return false;
      }
      // Parameter types are compared by exact type and order. Ref or out parameters appear as
      // by-ref types, so they must match as well.
      return invokeMethodInfo.GetParameters().Select(x => x.ParameterType).SequenceEqual(
        method.GetParameters().Select(x => x.ParameterType));
    }

    /// <summary>
    /// Retrieves the readable name of the specified boxed enum value as follows: If the enum
    /// value has a <see cref="DescriptionAttribute"/> defined, then the
    /// <see cref="DescriptionAttribute.Description"/> is returned. Otherwise, the
    /// <see cref="Enum.ToString()"/> is called on the enum value. Results are cached.
    /// </summary>
    /// <param name="enumValue">The target enum value to describe.</param>
    /// <returns>The description.</returns>
    public static string GetEnumDescription([NotNull] this Enum enumValue)
    {
      var enumType = enumValue.GetType();
      var enumValueKey = new EnumValue(enumType, enumValue);
      // The cache key is the enum type plus its boxed value, so equal numbers in different enums
      // do not collide.
      if (enumDescriptions.TryGetValue(enumValueKey, out string description))
      {
        return description;
      }
      var descriptionAttribute = GetEnumAttribute<DescriptionAttribute>(enumValue);
      if (descriptionAttribute != null)
      {
        description = descriptionAttribute.Description;
      }
      // Only a missing description falls back to ToString. An empty Description string is kept as
      // an empty string.
      if (description == null)
      {
        description = enumValue.ToString();
      }
      lock (enumDescriptionsLock)
      {
        enumDescriptions = new Dictionary<EnumValue, string>(enumDescriptions)
        {
          [enumValueKey] = description
        };
      }
      return description;
    }

    /// <summary>
    /// Retrieves the first attribute of the specified type that is defined on the specified
    /// enum value.
    /// </summary>
    /// <typeparam name="TAttribute">The type of the attribute to retrieve.</typeparam>
    /// <param name="enumValue">The enum value whose descriptive attribute to retrieve.
    /// </param>
    /// <returns>The attribute value or <c>null</c> if the enum value does not define an
    /// attribute of the specified type.</returns>
    public static TAttribute GetEnumAttribute<TAttribute>(this Enum enumValue)
      where TAttribute : Attribute
    {
      var enumType = enumValue.GetType();
      // GetName returns null for values with no defined member, such as undefined numbers or
      // combined flags. In that case there is no attribute.
      var name = Enum.GetName(enumType, enumValue);
      if (name == null)
      {
        return default;
      }
      var members = enumType.GetMember(name);
      if (members.Length == 0)
      {
        return default;
      }
      return GetFirstAttribute<TAttribute>(members[0]);
    }

    /// <summary>
    /// Copies the values of publicly writable fields and properties from one object instance
    /// to another object instance. A copier delegate is compiled once per type and cached.
    /// </summary>
    /// <typeparam name="T">The type of the object instances. Both instance must be of the
    /// same type (or at least compatible with the same common properties and fields).</typeparam>
    /// <param name="target">The target object instance whose values to set.</param>
    /// <param name="source">The source object instance.</param>
    public static void MemberwiseCopy<T>([NotNull] T target, [NotNull] T source)
    {
      // The copier is built for the static type T, not the runtime type. Members that only a
      // derived type declares are not copied.
      var type = typeof(T);
      if (!copiers.TryGetValue(type, out Action<object, object> copier))
      {
        var t = Expression.Parameter(typeof(object), "t");
        var s = Expression.Parameter(typeof(object), "s");

        // Both arguments are cast to T inside the delegate, so an instance that is not a T throws
        // InvalidCastException when the copier runs.
        var tc = Expression.Convert(t, type);
        var sc = Expression.Convert(s, type);
        var lines = new List<Expression>();

        foreach (var prop in type.GetProperties())
        {
          // Read-only properties are skipped. Indexed properties would need arguments that this
          // builder does not supply.
          if (!prop.CanWrite || prop.GetIndexParameters().Length > 0)
          {
            continue;
          }
          var left = Expression.Property(tc, prop);
          var right = Expression.Property(sc, prop);
          lines.Add(Expression.Assign(left, right));
        }
        foreach (var field in type.GetFields())
        {
          // Static and readonly fields are skipped, because assigning them is either shared state
          // or not allowed.
          if (field.IsStatic || field.IsInitOnly)
          {
            continue;
          }
          var left = Expression.Field(tc, field);
          var right = Expression.Field(sc, field);
          lines.Add(Expression.Assign(left, right));
        }

        var block = Expression.Block(lines);
        var finalLambda = Expression.Lambda<Action<object, object>>(block, t, s);
        // Compiling happens once per T. Later calls reuse the cached delegate and need no
        // reflection.
        copier = finalLambda.Compile();

        lock (copierLock)
        {
          copiers = new Dictionary<Type, Action<object, object>>(copiers) { [type] = copier };
        }
      }
      copier(target, source);
    }

    /// <summary>
    /// Copies the public writable properties from a source object to a destination object.
    /// </summary>
    /// <typeparam name="S">The source object type, can be a base class or interface.</typeparam>
    /// <typeparam name="D">The destination object type, can be a base class or interface.</typeparam>
    /// <param name="source">The source object whose values should be copied.</param>
    /// <param name="dest">The destination object for the copy. Only properties whose name
    /// match a readable property on the source type are copied, but beyond that condition
    /// the property doesn't need to exist in the source type.</param>
    public static void CopyProperties<S, D>(S source, D dest)
    {
      var sourceProperties = typeof(S).GetProperties().Where(p => p.CanRead);
      // Targets are matched by name only. ToDictionary throws if D exposes two writable properties
      // with the same name, for example one hidden by "new".
      var targetProperties = typeof(D).GetProperties().Where(p => p.CanWrite)
                                      .ToDictionary(p => p.Name);
      foreach (var prop in sourceProperties)
      {
        if (targetProperties.TryGetValue(prop.Name, out PropertyInfo targetProperty))
        {
          // Property types are not checked beforehand. A value that cannot be assigned to the
          // target type throws from SetValue.
          targetProperty.SetValue(dest, prop.GetValue(source, null), null);
        }
      }
    }

    private static readonly object copierLock = new object();

    /// <summary>
    /// These caches are copy-on-write. Readers call TryGetValue without a lock, and a writer
    /// replaces the whole dictionary under a lock instead of changing it in place. A reader
    /// therefore always sees a complete dictionary. Two threads that miss at the same time both
    /// build the entry, and the later write wins.
    /// </summary>
    private static IDictionary<Type, Action<object, object>> copiers =
                                   new Dictionary<Type, Action<object, object>>();

    /// <summary>
    /// Creates a delegate that retrieves a property or field value as a string from a specific
    /// type of object. It is the caller's responsibility to ensure that the property exists in
    /// all object instances of the specified type.
    /// </summary>
    /// <param name="t">The type of the objects for which the getter should function.</param>
    /// <param name="propertyName">The property name to query.</param>
    /// <param name="nullText">The string value to use when inspected properties are null.</param>
    /// <param name="customToString">An optional delegate to invoke as the default ToString if no
    /// ToString method is available or an optional custom ToString method complementing the
    /// specified default.</param>
    /// <returns>A function delegate that retrieves the property value</returns>
    /// https://stackoverflow.com/questions/19225195/generate-property-accessor-or-getter-delegate-at-runtime
    public static Func<object, string> MakeStringPropertyGetter(
      Type t, string propertyName, string nullText = "",
      IDictionary<Type, Func<object, string>> customToString = null)
    {
      var objectParam = Expression.Parameter(typeof(object), "obj");
      var convertObject = Expression.Convert(objectParam, t);
      Expression propGetter = null;
      Type propType = null;
      // A property is preferred over a field with the same name. Only public instance members are
      // found.
      var prop = t.GetProperty(propertyName);
      if (prop != null)
      {
        propGetter = Expression.Property(convertObject, prop);
        propType = prop.PropertyType;
      }
      else
      {
        var field = t.GetField(propertyName);
        if (field != null)
        {
          propGetter = Expression.Field(convertObject, field);
          propType = field.FieldType;
        }
      }
      if (propGetter == null)
      {
        throw new ArgumentException("Type " + ToReadableTypeName(t) +
          " does not contain a property or field named \"" + propertyName + "\"",
          nameof(propertyName));
      }

      Expression finalExpr = null;
      Expression toStringInvokeArg = propGetter;
      // For string members nothing is converted. A null value becomes nullText, or stays null when
      // nullText is null.
      if (propType == typeof(string))
      {
        if (nullText != null)
        {
          finalExpr = Expression.Condition(
            Expression.Equal(propGetter, Expression.Constant(null, propType)),
            Expression.Constant(nullText, typeof(string)),
            propGetter, typeof(string));
        }
        else
        {
          finalExpr = propGetter;
        }
      }
      else
      {
        // To Nullable, classes, or structs
        var isNullableValue = false;
        var valueType = propType;
        // Reference-typed members may be null, so they receive the null check below. Plain value
        // types never do.
        if (!propType.IsValueType)
        {
          isNullableValue = true;
          valueType = propType;
        }
        else
        {
          isNullableValue = propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(Nullable<>);
          if (isNullableValue)
          {
            valueType = propType.GenericTypeArguments.First();
            // Nullable<T> is unwrapped so that the converter and ToString see T. The null check
            // further down runs first, so this conversion never sees an empty value.
            toStringInvokeArg = Expression.Convert(propGetter, valueType);
          }
        }
        // Apply custom convert function if specified... otherwise attempt
        // to call invoke on the nested value type.
        Expression convertedexpr;
        // Custom converters are looked up by the exact value type. Base types and interfaces of
        // that type do not match.
        if (customToString != null &&
            customToString.TryGetValue(valueType, out var customConvert))
        {
          convertedexpr = Expression.Invoke(Expression.Constant(customConvert),
                                            Expression.Convert(toStringInvokeArg, typeof(object)));
        }
        else if (typeof(IConvertible).IsAssignableFrom(valueType) ||
                 valueType.IsPrimitive)
        {
          // ChangeType to string uses the current culture's formatting for IConvertible values
          // such as numbers and dates.
          convertedexpr = Expression.Call(CONVERT_CHANGE_TYPE_METHOD,
                                          Expression.Convert(toStringInvokeArg, typeof(object)),
                                          Expression.Constant(typeof(string)));
          convertedexpr = Expression.Convert(convertedexpr, typeof(string));
        }
        else
        {
          // Expect there is ToString to be defined
          var toStringMethod = valueType.GetMethod("ToString", Type.EmptyTypes);
          if (toStringMethod != null)
          {
            convertedexpr = Expression.Call(toStringInvokeArg, toStringMethod);
          }
          else
          {
            // If a property/field does not even have a ToString method available (e.g. an
            // interface type), then the ToString inherited from object is called.
            convertedexpr = Expression.Call(Expression.Convert(toStringInvokeArg, typeof(object)),
                                            typeof(object).GetMethod("ToString", Type.EmptyTypes));
          }
        }
        // Popper nullification of the final string
        if (isNullableValue)
        {
          // Condition evaluates only one branch, so convertedexpr never runs on a null member.
          finalExpr = Expression.Condition(
            Expression.Equal(propGetter, Expression.Constant(null, propType)),
            Expression.Constant(nullText, typeof(string)),
            convertedexpr, typeof(string));
        }
        else
        {
          finalExpr = convertedexpr;
        }
        // Wrap ToString
        if (finalExpr.Type != typeof(string))
        {
          finalExpr = Expression.Convert(finalExpr, typeof(string));
        }
      }
      var lambda = Expression.Lambda<Func<object, string>>(finalExpr, objectParam);
      return lambda.Compile();
    }
    /// <summary>
    /// Cached once because MakeStringPropertyGetter looks this overload up for every getter it
    /// builds. The (object, Type) overload returns object, so each call site has to cast the result
    /// to string.
    /// </summary>
    private static readonly MethodInfo CONVERT_CHANGE_TYPE_METHOD =
      typeof(Convert).GetMethod(nameof(Convert.ChangeType),
                         new[] { typeof(object), typeof(Type) });

    private static readonly object enumDescriptionsLock = new object();

    /// A cache of enum type values to their descriptions.
    private static IDictionary<EnumValue, string> enumDescriptions =
      new Dictionary<EnumValue, string>();

  }
}
