/*
 * Reads CSV text in sections, where any line containing one of SectionDelimiters ends a section.
 * Initialize scans the text once and records each section's line range. OpenSection re-reads from
 * the start, copies the chosen section's lines into a UTF-8 memory stream and opens a strict
 * CsvReader over it, which the indexers, FieldCount, GetFieldHeaders, CopyCurrentRecordTo and
 * ReadNextRecord use. Calls must go Initialize, then OpenSection, then reads, or a
 * QualaraException is thrown. The factory must return a new reader on each call, since every use
 * disposes it.
 */
using Qualara.Exceptions;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Qualara.Common.Excel
{
	[Obsolete]
	public class QualaraCsvReader : IDisposable
	{
		private static readonly string CSV_READER_NULL_ERROR_MESSAGE = "csvReader has not bee initialized. Make sure you call Initialize before you use this class and that there is actually data to be read.";

		private Int32 currentSection = 0;
		private Boolean isInitialized = false;
		private Func<TextReader> textReaderFunction;

		private MemoryStream memoryStream;
		private CsvReader csvReader;

		private TextReader csvTextReader;
		private QualaraCsvSectionInfo[] sections;

		/// <summary>
		/// Set to 1 when the format has a header row, so that line numbers step past it.
		/// </summary>
		private Int32 lineNumberDifference = 0;
		/// <summary>
		/// Records read since the current section was opened. Only successful reads count.
		/// </summary>
		private Int64 currentSectionLineNumber;

		// --------------------------------------------------------------------------------
		// PUBLIC PROPERTIES
		// --------------------------------------------------------------------------------
		#region PUBLIC PROPERTIES

		public Int32 NumberOfSections
		{
			get
			{
				return sections.Length;
			}
		}

		public Int64 CurrentLineNumber
		{
			get
			{
				return sections[currentSection].LineNumberStart + currentSectionLineNumber + lineNumberDifference;
			}
		}

		public Int64 NumberOfLines
		{
			get
			{
				// The last section ends at the total number of lines read, so this is the text's
				// line count.
				return sections[sections.Length - 1].LineNumberEnd;
			}
		}

		public String[] SectionDelimiters { get; private set; }

		public CsvFormatDescriptor FormatDescriptor { get; private set; }

		public virtual String this[Int32 fieldIndex]
		{
			get
			{
				if (csvReader == null)
				{
					throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
				}
				return csvReader[fieldIndex];
			}
		}

		/// <summary>
		/// Gets a field value by its name.
		/// </summary>
		public virtual String this[String fieldName]
		{
			get
			{
				if (csvReader == null)
				{
					throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
				}
				return csvReader[fieldName];
			}
		}

		public Int32 FieldCount
		{
			get
			{
				if (csvReader == null)
				{
					throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
				}
				return csvReader.FieldCount;
			}
		}
		#endregion

		// --------------------------------------------------------------------------------
		// CONSTRUCTORS
		// --------------------------------------------------------------------------------
		#region CONSTRUCTORS
		public QualaraCsvReader(Func<TextReader> textReaderFunction, CsvFormatDescriptor formatDescriptor, String[] sectionDelimiters)
		{
			this.textReaderFunction = textReaderFunction;
			SectionDelimiters = sectionDelimiters;
			FormatDescriptor = formatDescriptor;

			lineNumberDifference = formatDescriptor.FirstRowHeaders ? 1 : 0;
		}

		#endregion

		// --------------------------------------------------------------------------------
		// PUBLIC METHODS
		// --------------------------------------------------------------------------------
		#region PUBLIC METHODS

		public void Initialize()
		{
			// Repeat calls do nothing, so the text is scanned only once.
			if (isInitialized)
			{
				return;
			}

			TextReader textReader = null;
			try
			{
				textReader = textReaderFunction();
			}
			catch (Exception e)
			{
				throw new QualaraException("Unable to create text reader: " + e.FullMessage(), e);
			}

			try
			{
				List<QualaraCsvSectionInfo> sections = new List<QualaraCsvSectionInfo>();

				Int64 sectionStartLine = 0;
				Int64 currentLine = 0;

				String currentLineText = String.Empty;

				while ((currentLineText = textReader.ReadLine()) != null)
				{
					if (SectionDelimiters != null)
					{
						foreach (String sectionDelimiter in SectionDelimiters)
						{
							if (currentLineText.IndexOf(sectionDelimiter) >= 0)
							{
								sections.Add(
										new QualaraCsvSectionInfo(sectionStartLine, currentLine)
									);
								sectionStartLine = currentLine + 1;
							}
						}
					}
					currentLine++;
				}
				// always add the "last" section
				sections.Add(
					new QualaraCsvSectionInfo(sectionStartLine, currentLine)
				);

				// The trailing section is always added, so with no delimiter one section covers
				// the whole text. A delimiter on the last line leaves an empty final section.
				this.sections = sections.ToArray();
			}
			catch (Exception e)
			{
				throw new QualaraException("Unable to read file sections: " + e.FullMessage(), e);
			}
			finally
			{
				if (textReader != null)
				{
					textReader.Dispose();
				}
			}

			isInitialized = true;
		}

		public Boolean ReadNextRecord()
		{
			if (csvReader == null)
			{
				throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
			}

			if (!csvReader.ReadNextRecord())
			{
				return false;
			}

			// Incremented only after a successful read, which CurrentLineNumber relies on.
			currentSectionLineNumber++;

			return true;
		}

		public String[] GetFieldHeaders()
		{
			if (csvReader == null)
			{
				throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
			}

			return csvReader.GetFieldHeaders();
		}

		public void CopyCurrentRecordTo(String[] array)
		{
			if (csvReader == null)
			{
				throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
			}

			csvReader.CopyCurrentRecordTo(array);
		}

		public void OpenSection(Int32 sectionNumber)
		{
			if (!isInitialized)
			{
				throw new QualaraException(CSV_READER_NULL_ERROR_MESSAGE);
			}

			if (sectionNumber < 0 || sectionNumber >= sections.Length)
			{
				throw new IndexOutOfRangeException("sectionNumber must be between 0 and " + (sections.Length - 1) + ". The value provided was " + sectionNumber);
			}

			currentSection = sectionNumber;
			currentSectionLineNumber = 0;

			Int64 logicalSectionStart = sections[sectionNumber].LineNumberStart;
			Int64 logicalSectionEnd = sections[sectionNumber].LineNumberEnd;

			TextReader textReader = null;
			try
			{
				// initialize the textReader
				textReader = textReaderFunction();

				// advance to the beginning of the section we care about
				Int64 i = 0;
				// Skips lines up to the section start. The loop stops early if the text is
				// shorter.
				for (; i < logicalSectionStart && textReader.ReadLine() != null; i++);

				// Releases the previous section's reader and streams before new ones replace them.
				ResetMemoryStream();
				ResetCsvTextReader();
				ResetCvsReader();

				memoryStream = new MemoryStream();

				// copy the data in this section to the memoryStream
				String lineOfText;
				while (i < logicalSectionEnd && (lineOfText = textReader.ReadLine()) != null)
				{
					// Each line is re-encoded as UTF-8 and ended with Environment.NewLine, so the
					// original line endings and encoding are not kept.
					Byte[] lineOfTextAsBytes = Encoding.UTF8.GetBytes(lineOfText + Environment.NewLine);
					memoryStream.Write(lineOfTextAsBytes, 0, lineOfTextAsBytes.Length);
					i++;
				}

				memoryStream.Seek(0, SeekOrigin.Begin);
				csvTextReader = new StreamReader(memoryStream);
				// Parsing is strict: values are not trimmed, empty lines are kept, and a record
				// with missing fields makes reading throw.
				csvReader = new CsvReader(
					csvTextReader,
					FormatDescriptor.FirstRowHeaders,
					FormatDescriptor.Delimeter,
					FormatDescriptor.Quote,
					FormatDescriptor.Escape,
					FormatDescriptor.Comment,
					ValueTrimmingOptions.None
				)
				{
					SkipEmptyLines = false,
					MissingFieldAction = MissingFieldAction.ParseError,
					DefaultParseErrorAction = ParseErrorAction.ThrowException
				};
			}
			catch (Exception e)
			{
				throw new QualaraException("Unable to open section number " + sectionNumber + ": " + e.Message, e);
			}
			finally
			{
				if (textReader != null)
				{
					textReader.Dispose();
				}
			}
		}

		/// <summary>
		/// Releases the open section: the CsvReader first, then the text reader and the memory
		/// stream beneath it.
		/// </summary>
		public void Dispose()
		{
			ResetCvsReader();
			ResetCsvTextReader();
			ResetMemoryStream();
		}

		private void ResetCvsReader()
		{
			if (csvReader == null)
			{
				return;
			}
			csvReader.Dispose();
			csvReader = null;
		}

		private void ResetCsvTextReader()
		{
			if (csvTextReader == null)
			{
				return;
			}
			csvTextReader.Dispose();
			csvTextReader = null;
		}

		private void ResetMemoryStream()
		{
			if (memoryStream == null)
			{
				return;
			}
			memoryStream.Dispose();
			memoryStream = null;
		}
		#endregion
	}

	/// <summary>
	/// The line range of one section, with the start inclusive and the end exclusive, so Length is
	/// its number of lines.
	/// </summary>
	internal struct QualaraCsvSectionInfo
	{
		public Int64 LineNumberStart;
		public Int64 LineNumberEnd;

		public Int64 Length
		{
			get
			{
				return LineNumberEnd - LineNumberStart;
			}
		}

		public QualaraCsvSectionInfo(Int64 lineNumberStart, Int64 lineNumberEnd)
		{
			LineNumberStart = lineNumberStart;
			LineNumberEnd = lineNumberEnd;
		}
	}
}
