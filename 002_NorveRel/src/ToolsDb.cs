/*
 * Collects FASTA text for a list of annotation ids from PropertyStore, either as protein or as
 * spliced sequence. It counts successes in nSeq, records failed ids, and reports progress on a
 * BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using EvvoLia.Sequence;
using Qualara.Db;
using NorveRel.Annot;
using NorveRel.DataStore;
using JetBrains.Annotations;

namespace NorveRel
{
	public class ToolsDb
	{
		public NorveRel.DataStore.PropertyStore PropertyStore { get; set; }

		[CanBeNull]
		public StringBuilder GetAnnotSeq([CanBeNull] BackgroundWorker worker, List<NumId> annots, bool isProtein,
			ref int nSeq, List<string> failedAnnots)
		{
			var result = new StringBuilder();
			int i = 0;
			// With no worker nothing is fetched and an empty builder is returned. Cancellation
			// returns null and drops the text, while nSeq and failedAnnots keep what was already
			// added.
			if (worker != null)
			{
				foreach (NumId annotId in annots)
				{
					if (worker.CancellationPending) return null;
					if (isProtein)
					{
					    int status = PropertyStore.GetAnnotProtein(out EvvoLia.Sequence.Protein aP, annotId, true, false);
					    // A protein counts only when the call returns status 0 and a non-null
					    // protein; otherwise the id goes to failedAnnots.
					    if (aP != null && status == 0)
						{
							result.Append(aP.FormatFasta());
							nSeq++;
						}
						else
						{
							failedAnnots.Add(annotId.ToString());
						}
					}
					else
					{
						SplicedSeq splicedSeq = PropertyStore.GetSplicedSeq(annotId, true);
						if (splicedSeq != null)
						{
							result.Append(splicedSeq.FormatFasta());
							nSeq++;
						}
						else
						{
							failedAnnots.Add(annotId.ToString());
						}
					}

					// Percent of annots processed, with integer division: the 3rd of 8 reports
					// 100*3/8 = 37.
					worker.ReportProgress(100 * ++i / annots.Count);
				}
			}
			return result;
		}
	}
}
