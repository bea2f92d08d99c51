/*
 * Returns the sequence for an annotation's range and keeps one fetcher for the most recent genome
 * DNA id. Consecutive requests on the same DNA reuse that fetcher. A request for a different DNA
 * builds a new fetcher from the storage settings in the request and replaces the cached one.
 */
using System;
using Qualara.Db;
using NorveRel;
using NorveRel.Sequence;
using NorveRel.Storage;
using NorveRel.Export;

namespace NorveRel.Export {
	public class DbAnnotSequenceLoader : IAnnotSequenceLoader {
		
		private IExportSequenceFetcher currentSequenceFetcher;
		private NumId currentGenomeDnaId;
		
		public SequenceStore SequenceStore { get; set; }
		
		public string LoadAnnotSequence(LoadAnnotSequenceInfo info) {
			
			// Start and End may arrive in either order, so they are normalised so that left <=
			// right before fetching.
			var left = Math.Min(info.Start, info.End);
			var right = Math.Max(info.Start, info.End);
			if(currentGenomeDnaId == info.GenomeDnaId) {
				return currentSequenceFetcher.FetchSequence(left, right);
			}
			currentSequenceFetcher = GetSequenceFetcher(info);
			currentGenomeDnaId = info.GenomeDnaId;
			return currentSequenceFetcher.FetchSequence(left, right);
			
		}
		
		private IExportSequenceFetcher GetSequenceFetcher(LoadAnnotSequenceInfo info) {
			StorageType type;
			// An empty StorageType means Database. An unparseable name leaves type at
			// Enum.TryParse's failure value, which is the enum's default.
			if(string.IsNullOrEmpty(info.StorageType)) { type = StorageType.Database; }
			else { Enum.TryParse(info.StorageType, out type); }
			var sInfo = new StorageInfo(type, info.StorageConfigValue);
			
			return new ExportSequenceFetcher(info.GenomeDnaId, info.GenomeDnaLength, SequenceStore.SequenceDaoFactory.GetStorageHandler(sInfo));
		}
	}
}
