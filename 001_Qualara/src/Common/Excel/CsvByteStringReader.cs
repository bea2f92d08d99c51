/*
 * Splits a byte stream into CSV records and yields each record as an array of PosLenLink fields.
 * GetRecords reads line by line. The first line may name the delimiter with "sep=", or the
 * delimiter is guessed from that line unless FieldDelimiter was set. Unquoted fields point at a
 * span of the current line. Quoted fields that hold doubled quotes or line breaks are built up in
 * a ByteStringBuilder. Fields are gathered in the shared fieldsBuffer and copied out once per
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Common.ByteString;

namespace Qualara.Common.Excel
{
	public class CsvByteStringReader
	{
		public byte FieldDelimiter
		{
			get { return _fieldDelimiter; }
			// Setting a delimiter explicitly turns off guessing from the first line.
			set { _fieldDelimiter = value; guessDelimiter = false; }
		}
		private Byte _fieldDelimiter;
		private Boolean guessDelimiter;

		private PosLenLink[] fieldsBuffer;

		private const byte DOUBLE_QUOTE_BYTE = 34;

		private const int FIELDS_BUFFER_SIZE = 128;

		public CsvByteStringReader()
		{
			guessDelimiter = true;
			fieldsBuffer = new PosLenLink[FIELDS_BUFFER_SIZE];
		}

		public CsvByteStringReader(Byte delimiter)
			: this()
		{
			FieldDelimiter = delimiter;
		}

		public IEnumerable<PosLenLink[]> GetRecords(Stream stream)
		{
			// Works on a local copy, so a delimiter read from "sep=" or guessed applies only to
			// this enumeration and is never stored back.
			byte delimiter = _fieldDelimiter;
			var fieldString = new ByteStringBuilder(65536);
			var lineNum = 0;
			using (var sr = new ByteStringReader(stream, detectEncodingFromByteOrderMarks: false, bufferSize: 131072))
			{
				Qualara.Common.ByteString.ByteString line;

				while ((line = sr.ReadLine()) != null)
				{
					if (lineNum++ == 0)
					{
						// http://msdn.microsoft.com/en-us/library/96t52z8h%28v=vs.80%29.aspx
						if (line.StartsWith("sep=") && line.Length == 5)
						{
							// A first line of exactly "sep=" plus one byte names the delimiter, so
							// "sep=;" gives ';'. That line is skipped rather than returned as a
							// record.
							delimiter = line[4];
							continue;
						}
						if (guessDelimiter)
						{
							delimiter = GuessFieldDelimiter(line);
						}
					}

					// temp result location
					int resultsCount = 0;

					// Lexing
					var lptr = -1;   // scanning pointer into line
					do
					{
						fieldString.Reset();    // clear buffer

						var fieldStart = lptr + 1;
						// Returns -1 when no delimiter follows. The field then runs to the end of
						// the line, and the do-while ends after it.
						lptr = line.IndexOf(delimiter, fieldStart, -1);
						var fieldEnd = lptr == -1 ? line.Length : lptr;
						var c = -1;

						if (fieldStart != fieldEnd)
						{
							c = line.IndexOf(DOUBLE_QUOTE_BYTE, fieldStart, fieldEnd - 1);
						}

						// Trace for a,"b""c",d: the quote at 2 moves the start to 3. The pair at 4
						// and 5 appends b" and jumps to 6. The quote at 7 closes the field,
						// appending c to give b"c, and the delimiter search restarts after it, at
						// 8.
						if (c != -1)     // Quote encountered -- multiline field
						{
							fieldStart = c + 1;
							var i = fieldStart;
							while (true)
							{
								// Handle Quotes
								c = line.IndexOf(DOUBLE_QUOTE_BYTE, i);
								if (c != -1)
								{
									if (c + 1 < line.Length && line[c + 1] == DOUBLE_QUOTE_BYTE)
									{
										// Append chars up to and including the doubled double-quote
										// Move index to after the  two
										fieldString.Append(line.Substring(i, c - i + 1));
										i = c + 2;
										continue;
									}
									// With nothing buffered, the quoted text is a plain slice of
									// the line from fieldStart to the closing quote. Bytes between
									// the closing quote and the next delimiter are dropped.
									if (fieldString.Length > 0)
									{
										fieldString.Append(line.Substring(i, c - i));
									}
									else
									{
										// special for no quotes
										fieldEnd = c;
									}
									lptr = line.IndexOf(delimiter, c + 1);
									break;
								}
								fieldString.Append(line.Substring(i));
								// No Quote -- multiline field
								fieldString.Append('\n');
								// No closing quote on this line, so the rest of the line is kept
								// with a newline and scanning restarts at 0 on the next line. That
								// next line also supplies the record's remaining fields.
								c = -1;
								lptr = fieldStart = i = 0;
								line = sr.ReadLine();
								if (line == null)
								{
									break;
								}
							}
							if (c == -1)
							{
								throw new QualaraException("Error parsing quoted value, reached end of file before closing quotes");
							}
						}

						PosLenLink field;

						if (fieldString.Length == 0)
						{
							// add line occupancy
							field = new PosLenLink
							{
								PosLen = new PosLen
								{
									Pos = fieldStart,
									Length = fieldEnd - fieldStart
								},
								Data = line
							};
						}
						else
						{
							field = new PosLenLink(fieldString);
						}

						// Doubles the capacity when full, so the 129th field grows the buffer from
						// 128 to 256.
						if (resultsCount == fieldsBuffer.Length)
						{
							Array.Resize(ref fieldsBuffer, fieldsBuffer.Length * 2);
						}
						fieldsBuffer[resultsCount++] = field;
					} while (lptr != -1);

					// return result from temp after the whole line is lexed
					yield return CopyFieldsArrayFromBuffer(0, resultsCount);
				}
			}
		}

		/// <summary>
		/// Copies into a new array sized to the record, so the yielded array isn't overwritten when
		/// the next record reuses fieldsBuffer.
		/// </summary>
		private PosLenLink[] CopyFieldsArrayFromBuffer(int startIndex, int length)
		{
			var fieldsArray = new PosLenLink[length];
			for (int i = 0; i < length; i++)
			{
				fieldsArray[i] = fieldsBuffer[startIndex + i];
			}

			return fieldsArray;
		}

		private static byte[] POSSIBLE_DELIMITERS = new byte[] { (byte)',', (byte)'\t', (byte)';' };

		/// <summary>
		/// Tries comma, tab and semicolon in that order and keeps the one whose split yields the
		/// most entries. Ties keep the earlier candidate, and comma wins when none occurs because
		/// any count beats the starting -1.
		/// </summary>
		private byte GuessFieldDelimiter(Qualara.Common.ByteString.ByteString line)
		{
			int maxFieldCount = -1;
			byte fieldDelimiter = 0;
			foreach (var delimiter in POSSIBLE_DELIMITERS)
			{
				var matches = new bool[256];
				matches[delimiter] = true;
				var fields = line.SplitToIndices(matches);
				if (maxFieldCount < fields.Length)
				{
					maxFieldCount = fields.Length;
					fieldDelimiter = delimiter;
				}
			}
			return fieldDelimiter;
		}
	}
}
