/*
 * Reads and writes members of a wrapped object by name through reflection, and caches one getter,
 * setter and type lookup per name. The cached delegates read the current Object each time they
 * run, so they stay valid when Object is replaced by another instance of the same type. Assigning
 * an object of a different runtime type clears every cache. Names containing a dot or bracket are
 * read through an OgnlExpression built over the item type. In lenient mode, missing members and a
 * null object give null or a silent no-op instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Qualara.Collections.Generic;
using Qualara.OGNL;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Qualara.Common
{
	public class PropertyBag
	{
		private readonly IDictionary<string, Func<object>> getters;
		private readonly IDictionary<string, Type> types;
		private readonly IDictionary<string, Action<object>> setters;
		/// <summary>
		/// The type the caches were built for. It can be set by the constructor without any sample
		/// object.
		/// </summary>
		private Type itemType;
		private readonly bool lenient;
		private IList<PropertyInfo> orderedProps;
		private object obj;

		public object Object
		{
			get => obj;
			set
			{
				if (obj != value)
				{
					obj = value;
					if (obj != null)
					{
						var newType = value.GetType();
						// The caches are keyed by name only, so they must be dropped when the
						// runtime type changes. Setting Object to null keeps them and the old
						// itemType.
						if (itemType != newType)
						{
							itemType = newType;
							getters.Clear();
							setters.Clear();
							types.Clear();
							orderedProps = null;
						}
					}
				}
			}
		}

		public Type ItemType => itemType;

		public PropertyBag(object item, bool lenient = true)
			: this(item == null ? null : item.GetType(), item, lenient) { }

		/// <summary>
		/// Passing itemType without an instance lets callers query property types and ordered
		/// properties before any object is assigned.
		/// </summary>
		public PropertyBag(Type itemType, [CanBeNull] object sampleItem, bool lenient = true)
		{
			obj = sampleItem;
			this.lenient = lenient;
			this.itemType = itemType;
			getters = new ArrayListDictionary<string, Func<object>>();
			setters = new ArrayListDictionary<string, Action<object>>();
			types = new Dictionary<string, Type>();
			orderedProps = null;
		}

		public object this[string propertyName]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				// Reads return null for a null object in either mode. Only a missing getter
				// throws, and only when not lenient.
				if (obj == null)
					return null;
				var getter = TryGetGetter(propertyName);
				if (getter == null)
				{
					if (!lenient)
						throw new ArgumentException(
							$"Getter for property \"{propertyName}\" not found in type {itemType}");
					return null;
				}

				return getter();
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				if (obj == null)
				{
					if (!lenient)
						throw new ArgumentException("Tried to set a property of a null object");
					return;
				}

				var setter = TryGetSetter(propertyName);
				if (setter == null)
				{
					if (!lenient)
						throw new ArgumentException(
							$"Setter for property \"{propertyName}\" not found in type {itemType}");
					return;
				}

				setter(value);
			}
		}

		public T Get<T>(string propertyName) => (T)this[propertyName];

		public void Set<T>(string propertyName, T value) => this[propertyName] = value;

		public IList<PropertyInfo> GetOrderedProperties()
		{
			if (itemType == null)
				return null;
			// Computed once per item type and reset when Object switches to a different type.
			return orderedProps ?? (orderedProps = ReflectionUtils.GetOrderedProperties(itemType));
		}

		private Func<object> TryGetGetter(string key)
		{
			if (itemType == null)
				return null;

			if (getters.TryGetValue(key, out var result))
				return result;

			// Paths such as "Address.City" or "Items[0]" go through the expression evaluator
			// instead of a single member lookup.
			if (key.Contains(".") || key.Contains("["))
			{
				var ognl = new OgnlExpression(itemType, key);
				result = () => ognl.Get(Object);
			}
			else
			{
				// A property hides a field of the same name. A property without a public getter
				// yields no getter, and the field is then not tried.
				var prop = itemType.GetProperty(key);
				if (prop != null)
				{
					var method = prop.GetGetMethod();
					if (method != null)
					{
						result = () => method.Invoke(Object, ReflectionUtils.EMPTY_ARGS);
					}
				}
				else
				{
					var field = itemType.GetField(key);
					if (field != null)
						result = () => field.GetValue(Object);
				}
			}

			// A null result is cached too, so a name that matches no readable member is not
			// searched again for this type.
			getters[key] = result;
			return result;
		}

		private Action<object> TryGetSetter(string key)
		{
			if (itemType == null)
				return null;

			if (setters.TryGetValue(key, out var result))
				return result;

			// Dotted names throw here regardless of lenient mode.
			if (key.Contains("."))
				throw new NotImplementedException("Complex property setters are not implemented yet");
			PropertyInfo prop = itemType.GetProperty(key);
			if (prop != null)
			{
				var method = prop.GetSetMethod();
				if (method != null)
				{
					result = o => { method.Invoke(Object, new[] { o }); };
				}
			}
			else
			{
				var field = itemType.GetField(key);
				if (field != null)
					result = o => { field.SetValue(Object, o); };
			}

			setters[key] = result;
			return result;
		}

		public Type GetPropertyType(string propName)
		{
			if (itemType == null)
				return null;

			// Results, including null for unknown names, are cached per name. Plain names are
			// resolved against properties only.
			if (!types.TryGetValue(propName, out var result))
			{
				if (propName.Contains("."))
				{
					var ognl = new OgnlExpression(itemType, propName);
					result = ognl.ValueType;
				}
				else
				{
					PropertyInfo prop = itemType.GetProperty(propName);
					result = prop == null ? null : prop.PropertyType;
				}

				types[propName] = result;
			}

			return result;
		}
	}
}
