/*
 * Pairs a reflected member with one attribute instance of type TAttr found on it, and exposes
 * field- or property-specific views of that same member.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Qualara.Common
{
	public struct MemberAttributeInfo<TAttr>
		where TAttr : System.Attribute
	{
		[NotNull] public readonly MemberInfo Member;
		[NotNull] public readonly TAttr       Attribute;

		[CanBeNull] public FieldInfo    Field    => Member as FieldInfo;
		[CanBeNull] public PropertyInfo Property => Member as PropertyInfo;

		public bool IsField    => Member is FieldInfo;
		public bool IsProperty => Member is PropertyInfo;

		public string Name => Member.Name;

		/// <summary>
		/// Null when the member is neither a property nor a field, for example a method.
		/// </summary>
		public System.Type ValueType => Property?.PropertyType ?? Field?.FieldType;

		public MemberAttributeInfo([NotNull] MemberInfo member, [NotNull] TAttr attribute)
		{
			Member     = member;
			Attribute  = attribute;
		}
	}
}
