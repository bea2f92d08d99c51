/*
 * Writes NumId/qualifier pairs to a stream as fixed-size binary records. Each record is 8 bytes of
 * id, a 4-byte unsigned length and then the UTF-8 bytes, and QualifierInputStream reads this same
 * layout back. The base ObjectOutputStream calls WritePair for each object.
 */
using Qualara.Db;
using Qualara.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EvtaTo.Util {
	/// <summary>
	/// Output stream for streaming out ID,qualifier pairs.
	/// </summary>
	public class QualifierOutputStream : ObjectOutputStream<KeyValuePair<NumId, string>> {
		public const int ID_LENGTH = 8;
		public const int LEN_LENGTH = 4;

		public static readonly Encoding ENCODING = Encoding.UTF8;

		public QualifierOutputStream(Stream outputStream, int objectCount = -1, bool closeStreamWhenDone = true)
			: base(outputStream, new Action<KeyValuePair<NumId, string>, Stream>(WritePair), objectCount, closeStreamWhenDone) {
		}//cons

		private static void WritePair(KeyValuePair<NumId, string> kvp, Stream stream) {
			NumId id = kvp.Key;
			byte[] buffer = BitConverter.GetBytes(id.Value);
			stream.Write(buffer, 0, ID_LENGTH);

			// Null is written as length 0, and so is an empty string, so a reader cannot tell the
			// two apart.
			if (kvp.Value == null) { // key exists without a qualifier
				buffer = BitConverter.GetBytes((uint)0);
				stream.Write(buffer, 0, LEN_LENGTH);
			} else {
				var bytes = ENCODING.GetBytes(kvp.Value);
				// The length counts encoded bytes, not characters: "é" is 1 character but is
				// written with a length of 2.
				buffer = BitConverter.GetBytes((uint)bytes.Length);
				stream.Write(buffer, 0, LEN_LENGTH);
				stream.Write(bytes, 0, bytes.Length);
			}
		}//WritePair
	}//QualifierOutputStream
}//EvtaTo.Util
