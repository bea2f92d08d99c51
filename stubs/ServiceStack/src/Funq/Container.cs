// Stand-in for Funq, ServiceStack's IoC container: services registered by type (and name) as an
// instance or a factory, resolved once per container (ReuseScope.Container, the default) or on
// each call (ReuseScope.None); auto-wired types are built through their widest constructor whose
// arguments resolve, and get their public settable properties from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Funq
{
    /// <summary>
    /// This stub has only Container and None, while Funq's ReuseScope also has Hierarchy.
    /// </summary>
    public enum ReuseScope
    {
        Container,
        None
    }

    public interface IRegistration
    {
        void ReusedWithin(ReuseScope scope);
    }

    public class ResolutionException : Exception
    {
        public ResolutionException(Type type, string name)
            : base("Required dependency of type " + type.FullName + (name != null ? " named '" + name + "'" : "") + " could not be resolved.") { }
    }

    public class Container : IDisposable
    {
        private class Entry : IRegistration
        {
            public Func<Container, object> Factory;
            public ReuseScope Scope = ReuseScope.Container;
            public bool HasInstance;
            public object Instance;

            public void ReusedWithin(ReuseScope scope) => Scope = scope;
        }

        private readonly Dictionary<(Type, string), Entry> entries = new Dictionary<(Type, string), Entry>();
        private readonly List<object> created = new List<object>();
        private readonly object sync = new object();

        public void Register<T>(T instance)
        {
            lock (sync)
                entries[(typeof(T), null)] = new Entry { HasInstance = true, Instance = instance };
        }

        public IRegistration Register<T>(Func<Container, T> factory) => Register(null, factory);

        public IRegistration Register<T>(string name, Func<Container, T> factory)
        {
            var entry = new Entry { Factory = c => factory(c) };
            lock (sync)
                entries[(typeof(T), name)] = entry;
            return entry;
        }

        public IRegistration RegisterAutoWired<T>() => Register<T>(c => (T) c.CreateAutoWired(typeof(T)));

        public IRegistration RegisterAutoWiredAs<T, TAs>() where T : TAs =>
            Register<TAs>(c => (TAs) c.CreateAutoWired(typeof(T)));

        public T Resolve<T>() => ResolveNamed<T>(null);

        public T ResolveNamed<T>(string name)
        {
            if (!TryGet(typeof(T), name, out object value))
                throw new ResolutionException(typeof(T), name);
            return (T) value;
        }

        public T TryResolve<T>() => TryResolveNamed<T>(null);

        public T TryResolveNamed<T>(string name) => TryGet(typeof(T), name, out object value) ? (T) value : default(T);

        public object TryResolve(Type type) => TryGet(type, null, out object value) ? value : null;

        /// <summary>Sets each public settable property of a reference type that the container can resolve;
        /// on an existing instance, as in Funq, only those that hold null.</summary>
        public void AutoWire(object instance) => AutoWire(instance, true);

        private void AutoWire(object instance, bool keepSet)
        {
            foreach (var prop in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanWrite || prop.GetSetMethod() == null || prop.GetIndexParameters().Length > 0
                    || prop.PropertyType.IsValueType || prop.PropertyType == typeof(string)
                    || (keepSet && prop.GetGetMethod() != null && prop.GetValue(instance, null) != null))
                    continue;
                var value = TryResolve(prop.PropertyType);
                if (value != null)
                    prop.SetValue(instance, value, null);
            }
        }

        private object CreateAutoWired(Type type)
        {
            object instance = null;
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var pars = ctor.GetParameters();
                var args = pars.Select(p => TryResolve(p.ParameterType)).ToArray();
                if (args.Where((a, i) => a == null && !pars[i].IsOptional).Any())
                    continue;
                instance = ctor.Invoke(args);
                break;
            }
            if (instance == null)
                throw new ResolutionException(type, null);
            AutoWire(instance, false);
            return instance;
        }

        private bool TryGet(Type type, string name, out object value)
        {
            Entry entry;
            lock (sync)
                entries.TryGetValue((type, name), out entry);
            value = null;
            if (entry == null)
                return false;
            if (entry.HasInstance)
            {
                value = entry.Instance;
                return true;
            }
            if (entry.Scope == ReuseScope.None)
            {
                value = entry.Factory(this);
                return true;
            }
            lock (entry)
            {
                if (!entry.HasInstance)
                {
                    entry.Instance = entry.Factory(this);
                    entry.HasInstance = true;
                    lock (sync)
                        created.Add(entry.Instance);
                }
                value = entry.Instance;
            }
            return true;
        }

        /// <summary>Disposes the services that the container's factories built, the last one first.</summary>
        public void Dispose()
        {
            List<object> toDispose;
            lock (sync)
            {
                toDispose = created.Distinct().Reverse().ToList();
                created.Clear();
                entries.Clear();
            }
            foreach (var disposable in toDispose.OfType<IDisposable>())
                disposable.Dispose();
        }
    }

    public static class ContainerExtensions
    {
        /// <summary>Registers each type as itself, auto-wired.</summary>
        public static void RegisterAutoWiredTypes(this Container container, IEnumerable<Type> types)
        {
            var method = typeof(Container).GetMethod(nameof(Container.RegisterAutoWired));
            foreach (var type in types)
                method.MakeGenericMethod(type).Invoke(container, null);
        }

        /// <summary>A resolver to call later, when the service is first needed.</summary>
        public static Func<T> LazyResolve<T>(this Container container) => () => container.Resolve<T>();
    }
}
