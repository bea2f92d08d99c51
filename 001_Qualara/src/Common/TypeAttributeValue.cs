/*
 * Immutable triple that ties a type to an attribute type and an associated value, all stored as
 * given.
 */
using System;
using JetBrains.Annotations;

namespace Qualara.Common
{
	public struct TypeAttributeValue
	{
		public readonly Type Type;
		public readonly Type AttributeType;
		public readonly object AttributeValue;

		public TypeAttributeValue(Type type, Type attributeType, object attributeValue)
		{
			Type = type;
			AttributeType = attributeType;
			AttributeValue = attributeValue;
		}
	}
}
