/*
 * Reads back the records that QualifierOutputStream writes. Each record is an 8-byte NumId
 * followed by a 4-byte length and that many encoded bytes. The base ObjectInputStream calls
 * ReadPair for each object it reads.
 */
using Qualara.Db;
using Qualara.IO;
using Qualara.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace EvtaTo.Util {
	/// <summary>
	/// Input stream for reading ID,qualifier pairs.
	/// </summary>
	public class QualifierInputStream : ObjectInputStream<KeyValuePair<NumId, string>> {

		public const int ID_LENGTH = 8;
		public const int LEN_LENGTH = 4;

		public static readonly Encoding ENCODING = QualifierOutputStream.ENCODING;

		public QualifierInputStream(Stream inputStream, ICancellableTask status = null, bool streamOwner = true)
			: base(inputStream, new Func<Stream, KeyValuePair<NumId, string>>(ReadPair), status, streamOwner) {
		} //cons

		private static KeyValuePair<NumId, string> ReadPair(Stream stream) {
			var ID_BUFFER = new byte[ID_LENGTH];
			stream.ReadBuffer(ID_BUFFER);
			// BitConverter uses the machine's byte order, the same as the writer, so both sides
			// must share endianness.
			NumId id = new NumId(BitConverter.ToInt64(ID_BUFFER, 0));
			var LEN_BUFFER = new byte[LEN_LENGTH];
			string value = null;
			stream.ReadBuffer(LEN_BUFFER);
			uint len = BitConverter.ToUInt32(LEN_BUFFER, 0);
			// A length of zero gives a null value. This means an empty string that was written out
			// comes back as null.
			if (len > 0) {
				var STR_BUFFER = new byte[len];
				var remainder = (int)len;
				int position = 0, cnt;
				// Stream.Read may return fewer bytes than asked for, so the loop keeps reading
				// until the buffer is full or Read returns 0.
				do {
					cnt = stream.Read(STR_BUFFER, position, remainder);
					position += cnt;
					remainder -= cnt;
				} while (remainder > 0 && cnt > 0);
				// A record cut short raises EndOfStreamException instead of returning a partial
				// string.
				if (position < len) throw new EndOfStreamException();
				value = ENCODING.GetString(STR_BUFFER);
			}
			return new KeyValuePair<NumId, string>(id, value);
		} //ReadPair
	}//QualifierInputStream
}//EvtaTo.Util
