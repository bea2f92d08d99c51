// Stand-in for ServiceStack.ProtoBuf: a service client whose requests and answers are protocol
// buffers, written and read with protobuf-net, and the byte[] to object helper.
using System.IO;

namespace ServiceStack.ProtoBuf
{
    public class ProtoBufServiceClient : ServiceClientBase
    {
        public ProtoBufServiceClient() { }

        public ProtoBufServiceClient(string baseUri) : base(baseUri) { }

        public override string Format => "x-protobuf";

        public override string ContentType => "application/x-protobuf";

        protected override void SerializeToStream(object requestDto, Stream stream) =>
            global::ProtoBuf.Serializer.NonGeneric.Serialize(stream, requestDto);

        protected override T DeserializeFromStream<T>(Stream stream) => global::ProtoBuf.Serializer.Deserialize<T>(stream);
    }

    public static class ProtoBufExtensions
    {
        public static T FromProtoBuf<T>(this byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
                return global::ProtoBuf.Serializer.Deserialize<T>(stream);
        }
    }
}
