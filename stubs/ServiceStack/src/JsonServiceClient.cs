// Stand-in for ServiceStack's JsonServiceClient (ServiceStack.Client): a service client whose
// requests and answers are JSON, written and read with ServiceStack.Text.
using System.IO;
using ServiceStack.Text;

namespace ServiceStack
{
    public class JsonServiceClient : ServiceClientBase
    {
        public JsonServiceClient() { }

        public JsonServiceClient(string baseUri) : base(baseUri) { }

        public override string Format => "json";

        public override string ContentType => "application/json";

        protected override void SerializeToStream(object requestDto, Stream stream) =>
            JsonSerializer.SerializeToStream(requestDto, requestDto.GetType(), stream);

        protected override T DeserializeFromStream<T>(Stream stream) => JsonSerializer.DeserializeFromStream<T>(stream);
    }
}
