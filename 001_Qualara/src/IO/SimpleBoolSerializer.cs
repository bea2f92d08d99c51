/*
 * Binary serializers for bool and bool?; each hands its base template a stream-reading lambda and
 * a stream-writing lambda from SerializationUtils.
 */
using System.IO;

namespace Qualara.IO
{
	public class SimpleBoolSerializer : SimpleTemplateTypeSerializer<bool>
	{
		public SimpleBoolSerializer() : base(
		   (Stream stream) => SerializationUtils.ReadBool(stream),
		   (bool boolObj, Stream stream) => SerializationUtils.WriteBool(stream, boolObj) )
		{
		}
	}

	public class SimpleNullableBoolSerializer : SimpleTemplateTypeSerializer<bool?>
	{
		/// <summary>
		/// The bool? argument selects which WriteBool overload binds.
		/// </summary>
		public SimpleNullableBoolSerializer() : base(
				   (Stream stream) => SerializationUtils.ReadBool( stream ),
				   (bool? boolObj, Stream stream) => SerializationUtils.WriteBool( stream, boolObj ) )
		{
		}
	}
}
