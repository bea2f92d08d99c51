/*
 * Provides the base for DAOs, with a settable Name and defaults that report the DAO as available
 * and as reconnecting successfully. Also defines two QualaraException subtypes that carry the name
 * of the method they concern.
 */
using Qualara.Exceptions;

namespace NorveRel
{
    public abstract class NorveRelBase : IDao
    {
        public string Name { get; set; }
        public virtual bool IsAvailable => true;
        /// <summary>
        /// Reconnect does no work here and simply reports success; subclasses may override it.
        /// </summary>
        public virtual bool Reconnect() => true;
    }
    public class MethodDisabledException:QualaraException
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; the same holds for
        /// UnsupportedArgumentException below.
        /// </summary>
        public readonly string MethodName;

        public MethodDisabledException() { }
        public MethodDisabledException(string methodName, string message) : base(message) => MethodName = methodName;
        public MethodDisabledException(string methodName) { MethodName = methodName; }
        public MethodDisabledException(string methodName, string message, System.Exception innerException) : base(message, innerException) { MethodName = methodName; }
    }

    public class UnsupportedArgumentException:QualaraException
    {
        public readonly string MethodName;
        public UnsupportedArgumentException() { }
        public UnsupportedArgumentException(string methodName, string message) : base(message) { MethodName = methodName; }
        public UnsupportedArgumentException(string methodName) {MethodName = methodName; }
        public UnsupportedArgumentException(string methodName, string message, System.Exception innerException) : base(message, innerException) { MethodName = methodName; }
    }
}
