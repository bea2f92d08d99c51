using System;
using System.Linq.Expressions;

namespace Garvanor.Common
{
	/// <summary>
	/// Names a property of T from a lambda (x => x.Name gives "Name"), so field lists follow renames.
	/// </summary>
	public static class TypeProperty<T>
	{
		public static string Name<TValue>(Expression<Func<T, TValue>> property)
		{
			var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
			return ((MemberExpression)body).Member.Name;
		}
	}
}
