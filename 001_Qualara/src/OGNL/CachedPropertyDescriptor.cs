/*
 * Describes one read-only property, identified by a path string, to System.ComponentModel
 * consumers. Values come from the supplied getter delegate rather than from reflection. The
 * descriptor also carries the item type, the value type and a pair of comparisons, all handed in
 * at construction.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Qualara.OGNL
{
    /// <summary>
    /// A read-only PropertyDescriptor whose value is read through a cached getter.
    /// </summary>
    public class CachedPropertyDescriptor<T> : PropertyDescriptor
    {
        public readonly string Path;
        public readonly Type ListItemType;
        public readonly Type ValueType;
        public readonly Func<object, object> Getter;
        public readonly Comparison<T> AscComparison;
        public readonly Comparison<T> DescComparison;
        private readonly EventDescriptor propChangedEvent;
        /// <summary>
        /// The path doubles as the descriptor name passed to the base class, with no attributes.
        /// The other arguments are stored as given, without null checks.
        /// </summary>
        public CachedPropertyDescriptor(Type listItemType, string path, Type propertyType, Func<object, object> getter, Comparison<T> ascComparison, Comparison<T> descComparison, EventDescriptor propChangedEvent)
            : base(path, null)
        {
            ListItemType = listItemType;
            Path = path;
            ValueType = propertyType;
            Getter = getter;
            AscComparison = ascComparison;
            DescComparison = descComparison;
            this.propChangedEvent = propChangedEvent;
        }

        /// <summary>
        /// Change notifications are advertised only when a change event descriptor was supplied.
        /// </summary>
        public override bool SupportsChangeEvents { get { return propChangedEvent != null; } }
        public override string DisplayName { get { return Path; } }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            // Whatever the getter returns or throws for the component is passed through unchanged.
            return Getter(component);
        }

        public override void ResetValue(object component) { }

        /// <summary>
        /// Writes are silently ignored, which matches IsReadOnly returning true and CanResetValue
        /// returning false.
        /// </summary>
        public override void SetValue(object component, object value) { }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return ListItemType; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return ValueType; }
        }
    }
}
