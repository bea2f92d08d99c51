using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Qualara.Blast;
using Qualara.Exceptions;
using Qualara.IO;

namespace NorveRel.Blast
{
	using Blast = Qualara.Blast.Blast;

	/// <summary>
	/// Reads the text a BLAST web server returns: one or more reports, each opening with its
	/// program line ("BLASTN 2.2.23+"), and in each one result per "Query=" section. A response
	/// larger than the memory limit is first spooled to the temporary file; that file is deleted
	/// once the response has been read.
	/// </summary>
	public class WebBlastProcessor
	{
		private readonly string tempFileName;
		private readonly long maxInMemoryBytes;

		public WebBlastProcessor(string tempFileName, long maxInMemoryBytes)
		{
			this.tempFileName = tempFileName;
			this.maxInMemoryBytes = maxInMemoryBytes;
		}

		public IList<Blast> ParseWebResponseFile(string reportPath)
		{
			try
			{
				using (var reader = new StreamReader(reportPath, Encoding.UTF8, true))
				{
					return Parse(reader);
				}
			}
			finally
			{
				DeleteTempFile();
			}
		}

		public IList<Blast> ParseWebResponseFile(Stream response, long length)
		{
			try
			{
				if (length <= maxInMemoryBytes)
				{
					return Parse(new StreamReader(response, Encoding.UTF8, true));
				}

				using (var spool = File.Create(tempFileName))
				{
					response.CopyTo(spool);
				}

				using (var reader = new StreamReader(tempFileName, Encoding.UTF8, true))
				{
					return Parse(reader);
				}
			}
			finally
			{
				DeleteTempFile();
			}
		}

		private void DeleteTempFile()
		{
			if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
			{
				File.Delete(tempFileName);
			}
		}

		/// <summary>
		/// Each "Query=" section is parsed on its own, behind the report's "Database:" line when
		/// the section holds none (a report from BLAST+ names its database once, before the
		/// first query). Text before any program line is skipped; a program with no parser here
		/// is an error.
		/// </summary>
		private static IList<Blast> Parse(TextReader reader)
		{
			var results = new List<Blast>();
			string program = null, databaseLine = null;
			var section = new StringBuilder();
			int sectionLine = 0, lineNo = 0;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				lineNo++;
				string header = ProgramOf(line);
				if (header != null || (program != null && line.StartsWith("Query=")))
				{
					ParseSection(program, databaseLine, section, sectionLine, results);
					section.Clear();
					sectionLine = lineNo;
					if (header != null)
					{
						program = header;
						databaseLine = null;
						continue;
					}
				}

				if (section.Length > 0 || (program != null && line.StartsWith("Query=")))
				{
					section.AppendLine(line);
				}
				else if (line.StartsWith("Database:"))
				{
					databaseLine = line;
				}
			}

			ParseSection(program, databaseLine, section, sectionLine, results);
			return results;
		}

		private static void ParseSection(string program, string databaseLine, StringBuilder section,
				int firstLine, List<Blast> results)
		{
			if (program == null || section.Length == 0)
			{
				return;
			}

			string text = section.ToString();
			if (databaseLine != null && !text.Contains("\nDatabase:") && !text.StartsWith("Database:"))
			{
				text = databaseLine + "\n" + text;
			}

			Blast blast = CreateBlast(program, firstLine);
			if (blast.Parse(new QualaraInFile(new StringReader(text))))
			{
				results.Add(blast);
			}
		}

		private static string ProgramOf(string line)
		{
			int end = line.IndexOf(' ');
			string word = end < 0 ? line : line.Substring(0, end);
			switch (word)
			{
			case NcbiBlastN.Header:
			case NcbiBlastP.Header:
			case NcbiBlastX.Header:
			case NcbiTBlastN.Header:
			case "TBLASTX":
				return word;
			default:
				return null;
			}
		}

		private static Blast CreateBlast(string program, int lineNo)
		{
			switch (program)
			{
			case NcbiBlastN.Header:
				return new NcbiBlastN();
			case NcbiBlastP.Header:
				return new NcbiBlastP();
			case NcbiBlastX.Header:
				return new NcbiBlastX();
			case NcbiTBlastN.Header:
				return new NcbiTBlastN();
			default:
				throw new QualaraBlastException("Unsupported BLAST program: " + program) { LineNo = lineNo };
			}
		}
	}
}
