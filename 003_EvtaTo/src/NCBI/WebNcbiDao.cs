/*
 * Downloads FASTA sequences from the NCBI E-utilities service and returns them as a line reader.
 * ReadFasta builds an EFetch request with RetType.fasta. ReadTextStream sends that request as a
 * GET through a ServiceStack JsonServiceClient rooted at BaseUrl and takes the raw response
 * stream. CheckForError then looks at the first non-empty line: an error wrapper is turned into an
 * NcbiWebException, and any other line is pushed back so the caller reads the data from that line
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Qualara.IO;
using NorveRel;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.NCBI
{
	public class WebNcbiDao : IDao
	{
		/// <summary>
		/// Captures the text between ERROR tags and ignores case, so "  &lt;error&gt;Empty id
		/// list&lt;/error&gt;" yields "Empty id list" in group 1.
		/// </summary>
		private static readonly Regex RX_ERROR = new Regex(@"\s*\<ERROR\>(.+)\</ERROR\>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

		public bool IsAvailable
		{
			get { return true; }
		}

		public string BaseUrl { get; set; }

		public WebNcbiDao()
		{
			BaseUrl = "http://eutils.ncbi.nlm.nih.gov/entrez/eutils";
		}

		public ProgressCrsInFile ReadFasta([NotNull] NcbiDb db, [NotNull] IList<string> uids)
		{
			var request = new EFetch
			{
				Db = db,
				Id = uids,
				RetType = RetType.fasta
			};
			return ReadTextStream(request);
		}

		private ProgressCrsInFile ReadTextStream<T>(T request)
		{
			var client = new JsonServiceClient(BaseUrl);

			var url = request.ToUrl("GET", client.Format);
			Console.WriteLine(client.GetUrl(url));
			Stream response = client.Get<Stream>(request);
			// A null response stream gives a null result, so callers have to handle both null and
			// the exception thrown by CheckForError.
			return response == null ? null : CheckForError(response);
		}

		private ProgressCrsInFile CheckForError(Stream response)
		{
			var streamReader = new ProgressCrsInFile(response, -1);
			for(;;)
			{
				string line = streamReader.ReadLine();
				if(line == null)
					break;
				if(string.IsNullOrEmpty(line))
					continue;
				// An eFetchResult wrapper is treated as an error reply, and its message is
				// expected on the very next line. The generic message is kept when that line is
				// missing or has no ERROR element.
				if(line.Contains("<eFetchResult>"))
				{
					line = streamReader.ReadLine();
					string errMsg = "An unknown error occurred while reading the NCBI response";
					if(line != null)
					{
						Match match = RX_ERROR.Match(line);
						if(match.Success)
							errMsg = match.Groups[1].Value;
					}
					// The reader wraps the response stream and is not returned on this path, so it
					// is disposed before the exception is thrown.
					streamReader.Dispose();
					throw new NcbiWebException(errMsg);
				}
				// Pushes the first data line back so the returned reader starts with it. The empty
				// lines skipped before it are not restored.
				streamReader.UnReadLine();
				break;
			}
			return streamReader;
		}

		public bool Reconnect()
		{
			return true;
		}
	}
}
