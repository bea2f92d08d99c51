/*
 * String serializer delegating to SerializationUtils; a reference type needs no separate nullable
 * variant.
 */
using System.IO;

namespace Qualara.IO
{
	public class SimpleStringSerializer : SimpleTemplateTypeSerializer<string>
	{
		public SimpleStringSerializer() : base(
		   (Stream stream) => SerializationUtils.ReadString(stream),
		   (string strObj, Stream stream) => SerializationUtils.WriteString(stream, strObj) )
		{
		}
	}
}
