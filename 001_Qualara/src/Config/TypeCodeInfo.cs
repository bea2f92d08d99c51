/*
 * Immutable record tying a type code to a full type name and its resolved Type. The two-argument
 * constructor leaves TypeCode empty.
 */
using System;

namespace Qualara.Config
{
	public struct TypeCodeInfo
	{
		public readonly string TypeCode;
		public readonly string FullTypeName;
		public readonly Type Type;

		public TypeCodeInfo(string typeCode, string fullTypeName, Type type)
		{
			TypeCode = typeCode;
			FullTypeName = fullTypeName;
			Type = type;
		}

		public TypeCodeInfo(string fullTypeName, Type type)
		{
			TypeCode = string.Empty;
			FullTypeName = fullTypeName;
			Type = type;
		}
	}
}
