// Stand-in for ServiceStack.Web (ServiceStack.Interfaces): results that write themselves to a
// response stream, with the HTTP headers they need.
using System.Collections.Generic;
using System.IO;

namespace ServiceStack.Web
{
    public interface IStreamWriter
    {
        void WriteTo(Stream responseStream);
    }

    public interface IHasOptions
    {
        IDictionary<string, string> Options { get; }
    }
}
