/*
 * Splits a sequence lazily into lists that each close once they reach BatchCount items or once
 * their summed EstimatedSizeBytes exceeds BatchSizeBytes. Any items left over at the end are
 * returned as a final, smaller batch.
 */
using System.Collections.Generic;
using Qualara.Common;

namespace Qualara.Collections.Generic
{
	public class BulkBatcher<T> where T : ISizeAware
	{
		public const int DEFAULT_BATCH_COUNT = 1000;
		public const long DEFAULT_BATCH_SIZE_BYTES = 5_242_880; // 5 MiB

		public int BatchCount { get; set; }
		public long BatchSizeBytes { get; set; }

		public BulkBatcher(int batchCount = DEFAULT_BATCH_COUNT, long batchSizeBytes = DEFAULT_BATCH_SIZE_BYTES)
		{
			BatchCount = batchCount;
			BatchSizeBytes = batchSizeBytes;
		}

		public IEnumerable<IEnumerable<T>> Batch(IEnumerable<T> items)
		{
			List<T> batch = new List<T>(BatchCount);
			long sizeBytes = 0;
			foreach(var item in items)
			{
				batch.Add(item);
				sizeBytes += item.EstimatedSizeBytes;
				// The item that pushes the size over the limit stays in the batch it closes. For
				// example, with a 10-byte limit and items of 4 bytes each, the third item brings
				// the total to 12 and closes a batch of three. An item larger than the limit on
				// its own forms a batch by itself.
				if (batch.Count >= BatchCount || sizeBytes > BatchSizeBytes)
				{
					yield return batch;
					batch = new List<T>(BatchCount);
					sizeBytes = 0;
				}
			}
			if (batch.Count > 0)
				yield return batch;
		}

	}
}
