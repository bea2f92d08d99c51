/*
 * Converts parsed BLAST searches into the application's hit and HSP objects, and rewrites saved
 * BLAST text reports so they show names instead of ids. PartitionMapHits and
 * PartitionRealTimeBlast regroup HSPs into chained hits that get negative placeholder ids.
 * PartitionRealTimeBlast also returns, in its out sets, the annotation and genome DNA ids named in
 * subject headers. ToBlastResults flattens searches into one BlastResult per HSP. For the friendly
 * report, ProcessBlastResponseToFriendly builds an id-to-name table from those results and streams
 * the report through ProcessBlastFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Qualara;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;

using NorveRel.CommonModels;
using NorveRel.Plate;

namespace NorveRel.Blast
{
	using Blast = Qualara.Blast.Blast;
	using BlastHsp = Qualara.Blast.BlastHsp;

	public static class BlastUtils
	{
		/// <summary>
		/// Matches any character outside the allowed set (letters, decimal digits, underscore, '=',
		/// space, '-' and the other characters listed in the class). SanitizeBlastParameters
		/// deletes every match, so "-word_size 11 (x)" becomes "-word_size 11 x".
		/// </summary>
		private static readonly Regex RX_PARAMS = new Regex("[^\\p{L}\\p{Nd}_\\=\\ \\-&#x20;" +
				"&#x25;]", RegexOptions.Compiled | RegexOptions.Multiline);
		private static readonly char[] DEFAULT_DELIMITERS = { '|' };

		public static string SanitizeBlastParameters(string rawParams)
			=> RX_PARAMS.Replace(rawParams, string.Empty);

		/// <summary>
		/// Merges the HSPs of all hits on the same aligned sequence, chains each merged set with
		/// ChainManager, and emits one new hit per chain.
		/// </summary>
		public static IList<BlastHit> PartitionMapHits(ICollection<BlastHit> hits)
		{
			// Null or empty input returns a new empty list, never null.
			if (hits == null || hits.Count == 0)
			{
				return new List<BlastHit>();
			}

			var hspMap = new Dictionary<NumId, HspBag>();
			// Every output hit takes the RunId of the first input hit.
			NumId runId = hits.FirstOrDefault().RunId;
			foreach (var hit in hits)
			{
				if (!hspMap.TryGetValue(hit.AlignedSequenceId, out HspBag hspBag))
				{
					hspBag = new HspBag(hit.AlignedSequenceId.ToString());
					hspMap.Add(hit.AlignedSequenceId, hspBag);
				}

				hspBag.Hsps.AddRange(hit.Hsps);
			}

			// Ids are pre-decremented, so the first new hit gets -3 and the next gets -4.
			long id = -2;
			var outList = new List<BlastHit>();
			foreach (var entry in hspMap)
			{
				var chainMgr = new ChainManager<BlastHspBase>();
				chainMgr.AddChains(entry.Value, 0, 1, 0);
				var chains = chainMgr.AllChains;
				foreach (var chain in chains)
				{
					var newHit = new BlastHit
					{
						AlignedSequenceId = entry.Key,
						Hsps = new List<BlastHspBase>(),
						Id = new NumId(--id),
						Name = entry.Value.CdnaName,
						RunId = runId,
					};
					newHit.Hsps.AddRange(chain.NodeList.Select(node => node.Hsp));
					outList.Add(newHit);
				}
			}

			return outList;
		}

		/// <summary>
		/// Builds RealTimeBlastData from parsed searches alone. The run, each query, each hit and
		/// each HSP draw distinct negative ids from one counter.
		/// </summary>
		public static RealTimeBlastData PartitionRealTimeBlast(IEnumerable<Blast> blastList,
				IDictionary<string, string> queries, out ICollection<NumId> pendingAnnotIds,
				out ICollection<NumId> pendingGenomeDnaIds, ICancellableTask status = null)
		{
			// Post-decremented, so the run gets -2 and the first query sequence gets -3.
			long dummyId = -2;
			var blastData = new RealTimeBlastData
			{
				BlastRun = new BlastRun
				{
					Id = new NumId(dummyId--),
					Name = "Real-time blast",
					IsPartitioned = true,
				},
				AllResults = new List<BlastHspResult>(),
				AllHits = new List<BlastHitResult>(),
				HitsById = new LinkedDictionary<NumId, BlastHitResult>(),
				HspsById = new LinkedDictionary<NumId, BlastHspResult>(),
			};

			// The out sets are assigned before the loop, so they are non-null even when the list
			// is empty or the task is cancelled.
			pendingAnnotIds = new HashSet<NumId>();
			pendingGenomeDnaIds = new HashSet<NumId>();
			// These factors are declared outside the loop, so once a search sets one to 3 it stays
			// 3 for every later search in the list, except that a BlastP search sets sFactor to 1.
			int qFactor = 1, sFactor = 1;
			foreach (Blast b in blastList.Where(b => b != null))
			{
				bool isVsDna = false, isVsProt = false, isNcbi = false;
				// Each search rewrites SequenceType, so the last search wins, while BlastType
				// keeps the first. A type outside these five leaves all flags false: no id is
				// parsed and single chains are used.
				switch (b.BlastType)
				{
				case Blast.BlastTypes.TblastN:
					sFactor = 3;
					isVsDna = true;
					blastData.BlastRun.SequenceType = SequenceType.Nucleotide;
					break;
				case Blast.BlastTypes.BlastX:
				case Blast.BlastTypes.TblastX:
					qFactor = 3;
					isVsProt = true;
					blastData.BlastRun.SequenceType = SequenceType.Nucleotide;
					break;
				case Blast.BlastTypes.BlastN:
					isVsDna = true;
					blastData.BlastRun.SequenceType = SequenceType.Nucleotide;
					isNcbi = true;
					break;
				case Blast.BlastTypes.BlastP:
					isVsProt = true;
					blastData.BlastRun.SequenceType = SequenceType.Protein;
					sFactor = 1;
					isNcbi = true;
					break;
				}

				if (!blastData.BlastRun.BlastType.HasValue)
				{
					blastData.BlastRun.BlastType = b.BlastType;
				}

				var seqInfo = new BlastAlignedSeqInfo
				{
					Metadata = new BlastAlignedSequence
					{
						Id = new NumId(dummyId--),
						Accession = b.QueryName,
						Name = b.QueryName,
						Length = b.QuerySize,
					},
					SeqText = GetQueryWithSimilarName(queries, b.QueryName),
				};
				// Each search gets its own entry, even when two searches share a query name.
				blastData.AlignedSeqs.Add(seqInfo.Metadata.Id, seqInfo);

				// BlastN and BlastP subjects are chained. Other types get one chain per subject
				// that holds all of its HSPs.
				var blasts = isNcbi ? BuildChains(b, status) : MakeSingleChains(b, status);
				foreach (var chainSet in blasts)
				{
					// On cancellation the method returns what it has built so far, and AllResults
					// is left unsorted.
					if (status != null && status.IsCancelled())
					{
						return blastData;
					}

					var set = chainSet.HspSet;
					var allChains = chainSet.AllChains;
					NumId annotId = NumId.INVALID_ID, dnaId = NumId.INVALID_ID;
					int mapFrom = 0, mapTo = 0;
					if (isVsProt)
					{
						// The first run of digits in the subject name is the annotation id, so
						// "gene_482 kinase" gives "482". A name with no digits, or digits that
						// fail to parse, skips the subject.
						string idStr = Regex.Match(set.Name, @"\d+").Value;
						if (!NumId.TryParse(idStr, out annotId))
						{
							continue;
						}

						if (annotId.IsValid)
						{
							pendingAnnotIds.Add(annotId);
						}
					}
					else if (isVsDna)
					{
						// A header that ParseDnaHeader rejects skips the subject. On success it
						// yields the DNA id and the offset mapFrom.
						if (!set.ParseDnaHeader(out dnaId, out mapFrom, out mapTo))
						{
							continue;
						}

						if (dnaId.IsValid)
						{
							pendingGenomeDnaIds.Add(dnaId);
						}
					}

					foreach (var hitNode in allChains)
					{
						var hit = new BlastHit
						{
							Id = new NumId(dummyId--),
							Name = hitNode.Name,
							AlignedSequenceId = seqInfo.Metadata.Id,
							Hsps = new List<BlastHspBase>(),
							RunId = blastData.BlastRun.Id,
						};
						var hitResult = new RealTimeBlastHitResult
						{
							Hit = hit,
							Seq = seqInfo.Metadata,
							AnnotId = annotId,
							GeneName = isVsProt ? set.Name : null,
						};
						blastData.HitsById[hit.Id] = hitResult;
						if (dnaId.IsValid)
						{
							hitResult.MapItem = new MapItem
							{
								GenomeDnaId = dnaId,
							};
						}

						foreach (var srcHsp in hitNode.Hsps)
						{
							// The genome span is the subject span shifted by mapFrom, so 11..40
							// with offset 1000 becomes 1011..1040. A zero E-value or P-value gives
							// a Log10 of negative infinity.
							var newHspBase = new Plate.BlastHsp
							{
								AlignedSequenceSpan = srcHsp.TopSpan,
								Alignment = RenderAdjustedAlignment(srcHsp, qFactor, sFactor),
								EValue = srcHsp.Evalue,
								Frame = srcHsp.Frame,
								GenomeSpan = new Interval(srcHsp.BottomSpan.Start + mapFrom,
										srcHsp.BottomSpan.End + mapFrom, srcHsp.BottomSpan.Ori),
								Id = new NumId(dummyId--),
								Log10EValue = Math.Log10(srcHsp.Evalue),
								Log10PValue = Math.Log10(srcHsp.Pvalue),
								PValue = srcHsp.Pvalue,
								PercentIdentity = srcHsp.IdentityPct,
								Score = srcHsp.Score,
							};
							hit.Hsps.Add(newHspBase);

							// The format "+0;-0" turns 2 into "+2" and -1 into "-1". The
							// unknown-frame marker becomes null.
							var newHittedHsp = new BlastHspResult
							{
								Parent = hitResult,
								HspBase = newHspBase,
								TopAlignmentLine = srcHsp.TopAlign,
								MiddleAlignmentLine = srcHsp.Alignment,
								BottomAlignmentLine = srcHsp.BottomAlign,
								Frame = srcHsp.Frame == BlastHsp.UNKNOWN_FRAME ? null : srcHsp.Frame.ToString("+0;-0"),
								OrderNo = srcHsp.OrderNo,
							};
							blastData.HspsById[newHspBase.Id] = newHittedHsp;
							blastData.AllResults.Add(newHittedHsp);
							blastData.AlignmentCache[newHspBase.Id] = srcHsp.TopAlign + "\n" +
									srcHsp.AlignmentLine + "\n" + srcHsp.BottomAlign;
						}

						blastData.AllHits.Add(hitResult);
					}
				}
			}

			// All HSP results from every search are sorted once, after the loop.
			blastData.AllResults.Sort(BlastHspResult.CompareByOrder);

			return blastData;
		}

		/// <summary>
		/// An exact key match wins. Otherwise the key with the largest
		/// LongestCommonStartingSubstring length is used, and an earlier key wins a tie. Null
		/// inputs, or no key scoring above zero, give null.
		/// </summary>
		private static string GetQueryWithSimilarName(IDictionary<string, string> queries, string queryName)
		{
			if (queries == null || queryName == null)
			{
				return null;
			}

			string value = null;
			if (queries.TryGetValue(queryName, out value))
			{
				return value;
			}

			if (queryName.Length > 0)
			{
				int bestMatchLength = 0;
				foreach (var kvp in queries)
				{
					int thisMatchLength = kvp.Key.LongestCommonStartingSubstring(queryName);
					if (thisMatchLength > bestMatchLength)
					{
						bestMatchLength = thisMatchLength;
						value = kvp.Value;
					}
				}
			}

			return value;
		}

		private struct ChainSet<T> where T : IExonHsp
		{
			public readonly BlastHspSet HspSet;
			public readonly IEnumerable<HspHitList<T>> AllChains;

			public ChainSet(BlastHspSet hspSet, IEnumerable<HspHitList<T>> chains)
			{
				this.HspSet = hspSet;
				this.AllChains = chains;
			}
		}

		private struct HspHitList<T> where T : IExonHsp
		{
			public readonly string Name;
			public readonly IEnumerable<T> Hsps;

			public HspHitList(string name, IEnumerable<T> hsps)
			{
				this.Name = name;
				this.Hsps = hsps;
			}
		}

		/// <summary>
		/// Chains each subject's HSPs separately through ParallelExecute, honouring the caller's
		/// status.
		/// </summary>
		private static IEnumerable<ChainSet<BlastHsp>> BuildChains(Blast blast, ICancellableTask status)
			=> blast.HspSetList.ParallelExecute((hspSet, s) =>
				{
					var mgr = new ChainManager<BlastHsp>();
					mgr.AddChains(new BlastExonHspSet(hspSet, CdnaIs.DnaMultiplesOfThree), 0, 1, 0);
					return new ChainSet<BlastHsp>(hspSet,
							mgr.AllChains.Select(c => new HspHitList<BlastHsp>(c.Name,
							c.NodeList.Select(n => n.Hsp))));
				}, status);

		private static IEnumerable<ChainSet<BlastHsp>> MakeSingleChains(Blast blast,
				ICancellableTask status)
			=> blast.HspSetList.Select(set => new ChainSet<BlastHsp>(set,
					new[] { new HspHitList<BlastHsp>(set.Name, set.HspList), }));

		/// <summary>
		/// Lets ChainManager chain a merged HSP list. CdnaName is the aligned sequence id as text,
		/// and the length is always 0.
		/// </summary>
		private class HspBag : IExonHspSet<BlastHspBase>
		{
			public string CdnaName { get; private set; }
			public IList<BlastHspBase> Hsps { get; private set; }
			public int CdnaSeqLength { get { return 0; } }

			public HspBag(string cdnaName)
			{
				this.CdnaName = cdnaName;
				this.Hsps = new List<BlastHspBase>();
			}
		}

		private class FriendlyInfo
		{
			public QualaraDictionary<NumId, string> dictNames;
			public string explainingLabel;
		}

		/// <summary>
		/// Fixed name in the temp folder. MakeBlastFriendlyReportPath appends ".fr", giving
		/// BlastResult.txt.fr.
		/// </summary>
		public static string GetBlastReportPath()
		{
			return Path.Combine(Path.GetTempPath(), "BlastResult.txt");
		}

		public static string MakeBlastFriendlyReportPath(string path)
		{
			return path + ".fr";
		}

		/// <summary>
		/// The output file is opened, and so created or truncated, before the report is opened.
		/// </summary>
		public static void CreateFriendlyFile<T>(IEnumerable<T> results, bool isVsNucs,
				string reportPath = null, string friendlyPath = null, bool multiMapSets = false)
				where T : IBlastResult
		{
			reportPath = reportPath ?? BlastUtils.GetBlastReportPath();
			friendlyPath = friendlyPath ?? BlastUtils.MakeBlastFriendlyReportPath(reportPath);
			using (var outStream = new StreamWriter(friendlyPath))
			using (var inStream = new StreamReader(reportPath))
			{
				BlastUtils.ProcessBlastResponseToFriendly(results, isVsNucs, inStream, outStream, multiMapSets);
			}
		}

		/// <summary>
		/// After a "Sequences producing" line, that line and the next are copied unchanged. Each
		/// later line goes through subjectLineProcessor until an empty line, which is copied and
		/// ends the block. Lines starting with '&gt;' go through resultHeaderLineProcessor. All
		/// other lines are copied unchanged.
		/// </summary>
		public static void ProcessBlastFile(TextReader inStream, TextWriter outStream,
				Func<string, string> subjectLineProcessor, Func<string, string> resultHeaderLineProcessor)
		{
			string iLine = null;
			while ((iLine = inStream.ReadLine()) != null)
			{
				if (iLine.StartsWith("Sequences producing"))
				{
					outStream.WriteLine(iLine);
					if ((iLine = inStream.ReadLine()) == null)
					{
						break;
					}

					outStream.WriteLine(iLine);
					while ((iLine = inStream.ReadLine()) != null)
					{
						if (iLine.Length == 0)
						{
							outStream.WriteLine(iLine);
							break;
						}

						outStream.WriteLine(subjectLineProcessor(iLine));
					}
				}
				else if (iLine.StartsWith(">"))
				{
					outStream.WriteLine(resultHeaderLineProcessor(iLine));
				}
				else
				{
					outStream.WriteLine(iLine);
				}
			}
		}

		public static void ProcessBlastResponseToFriendly<T>(IEnumerable<T> results,
				bool isVsNucs, TextReader inStream, TextWriter outStream, bool multiMapSets)
				where T : IBlastResult
		{
			var friendlyInfo = new FriendlyInfo
			{
				dictNames = new QualaraDictionary<NumId, string>(),
				explainingLabel = string.Empty,
			};

			// With null results the report is copied with no names substituted.
			results = results ?? Enumerable.Empty<T>();
			if (isVsNucs)
			{
				foreach (T result in results)
				{
					// With several map sets the name is "set, map". A later result with the same
					// DNA id replaces the earlier name.
					friendlyInfo.dictNames[result.GenomeDnaId] = multiMapSets ? result.MapSetName + ", " + result.MapName : result.MapName;
				}

				friendlyInfo.explainingLabel = "GENOME_DNA_ID";
			}
			else
			{
				foreach (T result in results)
				{
					if (result.SubjectName != null)
					{
						friendlyInfo.dictNames[result.AnnotId] = result.SubjectName;
					}
				}

				friendlyInfo.explainingLabel = "ANNOT_ID";
			}

			ProcessBlastFile(inStream, outStream, iLine =>
			{
				// Summary rows take the id from the first digits of their first word. A named row
				// is trimmed, overwritten from column 0 by the name, and padded with spaces up to
				// column 63, so the text after that column stays in place. ASCII encoding turns
				// non-ASCII characters into '?'. Unnamed rows are returned untouched.
				string line = iLine.Trim();
				NumId id = default;
				if (NumId.TryParse(Regex.Match(line.GetWordToSeparator(" \t"), @"\d+").Value, out id))
				{
					string name = null;
					friendlyInfo.dictNames.TryGetValue(id, out name);
					if (!string.IsNullOrEmpty(name))
					{
						byte[] lineBytes = Encoding.ASCII.GetBytes(line);
						Buffer.BlockCopy(Encoding.ASCII.GetBytes(name), 0, lineBytes, 0, name.Length);
						for (int i = name.Length; i < 63; i++)
						{
							lineBytes[i] = (byte)' ';
						}

						return Encoding.ASCII.GetString(lineBytes);
					}
				}

				return iLine;
			}, iLine =>
			{
				// Detail headers are tried first by their first word against the names, then by
				// each run of digits in turn. With label ANNOT_ID and id 77 named "kinA", the
				// result is ">kinA (ANNOT_ID:" followed by the id. With no match the label is
				// prefixed to the original text.
				string line = iLine.Substring(1).Trim();
				NumId id = default;
				// A database headed by map name (MapNameIncludedSeqHeaderParser) names the subject itself.
				var named = friendlyInfo.dictNames.FirstOrDefault(kv => kv.Value == line.GetWordToSeparator(" \t"));
				if (named.Value != null)
					return string.Format(">{0} ({1}:{2})", named.Value, friendlyInfo.explainingLabel, named.Key);
				foreach (System.Text.RegularExpressions.Match ma in Regex.Matches(line, @"\d+"))
				{
					if (ma.Success && NumId.TryParse(ma.Value, out id))
					{
						string name;
						friendlyInfo.dictNames.TryGetValue(id, out name);
						if (!string.IsNullOrEmpty(name))
						{
							return string.Format(">{0} ({1}:{2})", name, friendlyInfo.explainingLabel, id);
						}
					}
				}

				return ">" + friendlyInfo.explainingLabel + ":" + line;
			});
		}

		/// <summary>
		/// Parse the blast results provided by the web server
		/// </summary>
		public static IList<BlastResult> ToBlastResults(IEnumerable<Blast> blastList, bool isVsNucs,
				bool isNcbi)
		{
			// Null lists, null searches and subjects without HSPs add nothing to the result.
			var results = new List<BlastResult>();
			if (blastList != null)
			{
				foreach (var blast in blastList)
				{
					if (blast == null)
					{
						continue;
					}

					foreach (var hspSet in blast.HspSetList)
					{
						if (hspSet.HspList.Count == 0)
						{
							continue;
						}

						// NCBI results keep the report's order. Other results are sorted by
						// descending score, but only within each subject.
						if (isNcbi)
						{
							results.AddRange(hspSet.HspList.Select(hsp => BlastUtils.CreateBlastResult(hsp, isVsNucs)));
						}
						else
						{
							results.AddRange(hspSet.HspList.OrderByDescending(hsp => hsp.Score)
									.Select(hsp => BlastUtils.CreateBlastResult(hsp, isVsNucs)));
						}
					}
				}
			}

			return results;
		}

		public static BlastResult CreateBlastResult(BlastHsp hsp, bool isVsNucs)
		{
			if (hsp == null)
			{
				throw new ArgumentNullException("hsp");
			}

			var result = new BlastResult
			{
				QueryName = hsp.HspSet.ParentBlast.QueryName,
				QueryLength = hsp.HspSet.ParentBlast.QuerySize,
				Score = hsp.Score,
				Identity = hsp.IdentityPct,
				QueryStart = hsp.Query.Start,
				QueryEnd = hsp.Query.End,
				Length = hsp.ConsensusLength,
				EValue = hsp.Evalue,
				Frame = hsp.Frame,
				SubjectName = hsp.HspSet.Name,
				SubjectStart = hsp.Subj.Start,
				SubjectEnd = hsp.Subj.End,
				BlastHsp = hsp,
			};
			// Nucleotide subjects shift the subject start and end by the header offset, so 11..40
			// with offset 1000 becomes 1011..1040.
			if (!isVsNucs)
			{
				result.AnnotId = new NumId(hsp.HspSet.Name);
			}
			else
			{
				int mapFrom, mapTo;
				NumId dnaId;
				hsp.ParseDnaHeader(out dnaId, out mapFrom, out mapTo);
				result.GenomeDnaId = dnaId;
				result.SubjectStart += mapFrom;
				result.SubjectEnd += mapFrom;
				result.GenomeDnaStart = result.SubjectStart;
				result.GenomeDnaEnd = result.SubjectEnd;
			}

			// The strand is "-" if either side is opposite, "+" only if both sides are direct, and
			// empty for any other combination.
			if (hsp.SStrand == ORI.OPP || hsp.QStrand == ORI.OPP)
			{
				result.Strand = "-";
			}
			else if (hsp.SStrand == ORI.DIR && hsp.QStrand == ORI.DIR)
			{
				result.Strand = "+";
			}
			else
			{
				result.Strand = string.Empty;
			}

			return result;
		}

		private static string RenderAdjustedAlignment(BlastHsp rawHsp, int topMultiplier,
				int bottomMultiplier)
		{
			return rawHsp.ToString(topMultiplier, bottomMultiplier, 60);
		}

		#region Results parsing algorithms

		/// <summary>
		/// Parses the textual blast response from the web server into structured objects.
		/// </summary>
		/// <param name="reportPath">The file path for the text of the blast report returned
		/// by the web server.  Used as an input parameter.</param>
		/// <returns>A detailed structured set of blast responses.</returns>
		public static IList<Blast> ParseBlastResponseFile(string reportPath)
			=> new WebBlastProcessor(Path.GetTempFileName(), 10485760)
					.ParseWebResponseFile(reportPath);

		/// <summary>
		/// The flush moves the buffered text into the stream, and resetting the position lets the
		/// parser read from the start. Each call creates a new temporary file.
		/// </summary>
		public static IList<Blast> ParseBlastResponseString(string response)
		{
			using (var reportStream = new MemoryStream())
			{
				var invariantWriter = new StreamWriter(reportStream);
				invariantWriter.Write(response);
				invariantWriter.Flush();
				reportStream.Position = 0;
				return new WebBlastProcessor(Path.GetTempFileName(),
						10485760).ParseWebResponseFile(reportStream, reportStream.Length);
			}
		}

		/// <summary>
		/// Splits on '|' by default, so "a|b|c" with index 1 gives "b". A null line, a negative
		/// index or an index of 3 or more gives null.
		/// </summary>
		public static string ParseMapNameFromSeqName(string line, int index, char[] delimiters = null)
		{
			if (line == null)
			{
				return null;
			}

			var delims = DEFAULT_DELIMITERS;
			if (delimiters != null)
			{
				delims = delimiters;
			}

			string[] tokens = line.Split(delims);
			if (tokens.Count() <= index || index < 0)
			{
				return null;
			}

			return tokens[index];
		}
		#endregion
	}
}
