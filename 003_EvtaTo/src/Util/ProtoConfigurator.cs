/*
 * Serves as a base for registering types with a protobuf-net RuntimeTypeModel. A subclass
 * implements Configure and calls the two helpers. Add numbers the members it is given by their
 * position in the list. AddType takes the numbers from DataMember attributes.
 */
using Qualara.Common;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.SessionState;

namespace EvtaTo.Util {
	/// <summary>
	/// Protobuf configurator.
	/// </summary>
	public abstract class ProtoConfigurator {

		public abstract void Configure(ProtoBuf.Meta.RuntimeTypeModel model);

		/// <summary>
		/// Members are numbered in argument order: ("Id", "Name") gives Id = 1 and Name = 2. A name
		/// that matches no property or field throws, after the type itself has already been added
		/// to the model.
		/// </summary>
		protected ProtoBuf.Meta.MetaType Add(ProtoBuf.Meta.RuntimeTypeModel model, Type type, params string[] properties) {
			var result = model.Add(type, applyDefaultBehaviour: true);
			int count = 1;
			foreach (var prop in properties) { // add properties in order
				if (type.GetProperty(prop) == null && type.GetField(prop) == null) {
					throw new ArgumentException(String.Format("Type {0} does not contain a property or field named {1}", type.Name, prop), "properties");
				}
				result.Add(count++, prop);
			}
			return result;
		}

		protected void AddType(ProtoBuf.Meta.RuntimeTypeModel model, Type type) {
			// Abstract types and interfaces are not registered.
			if (type.IsAbstract || type.IsInterface) return; // skip abstract types
			var result = model.Add(type, applyDefaultBehaviour: true);
			var properties = ReflectionUtils.GetOrderedProperties(type);
			foreach (var prop in properties) { // add properties in order
				var getter = prop.GetGetMethod();
				var setter = prop.GetSetMethod();
				// GetGetMethod() and GetSetMethod() without arguments return only public
				// accessors, so a property that is read-only or has a non-public setter is
				// skipped.
				if (getter == null || setter == null) continue;
				var dcAtt = ReflectionUtils.GetFirstAttribute<DataMemberAttribute>(prop);
				if (dcAtt == null) continue;
				result.AddField(dcAtt.Order, prop.Name).IsRequired = dcAtt.IsRequired;
			}
		}

	} // class ProtoConfigurator
} // namespace EvtaTo.Util
