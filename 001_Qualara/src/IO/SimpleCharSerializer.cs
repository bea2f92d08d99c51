/*
 * Binary serializers for char and char?, built by passing read and write lambdas from
 * SerializationUtils to the base template.
 */
using Qualara.Exceptions;
using System.IO;

namespace Qualara.IO
{
	public class SimpleCharSerializer : SimpleTemplateTypeSerializer<char>
	{
		/// <summary>
		/// Write lambdas take the value first, then pass the stream first to the helper.
		/// </summary>
		public SimpleCharSerializer() : base(
		   (Stream stream) => SerializationUtils.ReadChar(stream),
		   (char charObj, Stream stream) => SerializationUtils.WriteChar(stream, charObj) )
		{
		}
	}

	public class SimpleNullableCharSerializer : SimpleTemplateTypeSerializer<char?>
	{
		public SimpleNullableCharSerializer() : base(
			(Stream stream) => SerializationUtils.ReadChar( stream ),
			(char? charObj, Stream stream) => SerializationUtils.WriteChar( stream, charObj ) )
		{
		}
	}
}
