/*
 * Binary serializers for NumId and NumId?, pairing SerializationUtils read and write helpers as
 * delegates for the base template.
 */
using Qualara.Db;
using System.IO;

namespace Qualara.IO
{
	public class SimpleNumIdSerializer : SimpleTemplateTypeSerializer<NumId>
	{
		public SimpleNumIdSerializer() : base(
		   (Stream stream) => SerializationUtils.ReadNumId(stream),
		   (NumId numIdObj, Stream stream) => SerializationUtils.WriteNumId(stream, numIdObj) )
		{
		}
	}

	public class SimpleNullableNumIdSerializer : SimpleTemplateTypeSerializer<NumId?>
	{
		/// <summary>
		/// As with the other nullable serializers, the NumId? argument picks the WriteNumId
		/// overload.
		/// </summary>
		public SimpleNullableNumIdSerializer() : base(
			(Stream stream) => SerializationUtils.ReadNumId( stream ),
			(NumId? numIdObj, Stream stream) => SerializationUtils.WriteNumId( stream, numIdObj ))
		{
		}
	}
}
