// Stand-in for ServiceStack's service model types (ServiceStack.Interfaces): the route and
// documentation attributes of request types, the error status of a response, and the marker
// interfaces. Only the members that the project's files use.
using System;
using System.Runtime.Serialization;

namespace ServiceStack
{
    /// <summary>The path of a request type on the API server; {Name} stands for the property Name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) : this(path, null) { }

        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; set; }

        /// <summary>Comma-separated HTTP methods the route answers; null for all.</summary>
        public string Verbs { get; set; }
    }

    /// <summary>Describes a request type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class ApiAttribute : Attribute
    {
        public ApiAttribute() { }

        public ApiAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; set; }
    }

    /// <summary>Describes a request property; Name, when set, is its name on the wire.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ApiMemberAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsRequired { get; set; }
    }

    /// <summary>The error part of a response, as the API server writes it.</summary>
    [DataContract]
    public class ResponseStatus
    {
        public ResponseStatus() { }

        public ResponseStatus(string errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        [DataMember(Order = 1)]
        public string ErrorCode { get; set; }

        [DataMember(Order = 2)]
        public string Message { get; set; }

        [DataMember(Order = 3)]
        public string StackTrace { get; set; }
    }

    public interface IHasResponseStatus
    {
        ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>Marks a request type.</summary>
    public interface IReturn { }

    /// <summary>Marks a request type whose answer is a T.</summary>
    public interface IReturn<T> : IReturn { }
}
