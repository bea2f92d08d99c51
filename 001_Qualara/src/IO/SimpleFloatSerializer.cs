/*
 * Binary serializers for float and float?, each giving the base template a reader and a writer
 * delegate over SerializationUtils.
 */
using Qualara.Exceptions;
using System.IO;

namespace Qualara.IO
{
	public class SimpleFloatSerializer : SimpleTemplateTypeSerializer<float>
	{
		public SimpleFloatSerializer() : base(
		   (Stream stream) => SerializationUtils.ReadFloat(stream),
		   (float floatObj, Stream stream) => SerializationUtils.WriteFloat(stream, floatObj) )
		{
		}
	}

	public class SimpleNullableFloatSerializer : SimpleTemplateTypeSerializer<float?>
	{
		/// <summary>
		/// ReadFloat's result must convert to float?, so one reader name serves both variants.
		/// </summary>
		public SimpleNullableFloatSerializer() : base(
			(Stream stream) => SerializationUtils.ReadFloat( stream ),
			(float? floatObj, Stream stream) => SerializationUtils.WriteFloat( stream, floatObj ) )
		{
		}
	}
}
