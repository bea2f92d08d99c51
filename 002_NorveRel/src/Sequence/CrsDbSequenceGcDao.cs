/*
 * Serves GC-content lookups by opening a read-only connection for each call, delegating to
 * CrsDbGcContent and disposing the connection before returning; as a result, IsGcAvailable runs a
 * column-existence query every time it is read.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace NorveRel.Sequence
{
	/// <summary>
	/// Remote GC content dao: uses remote database to access GC info
	/// </summary>
	public class CrsDbSequenceGcDao : CrsDbDao, ISequenceGcDao
	{
		public bool IsGcAvailable {
			get {
				using (var docm = OpenConnection(readOnly: true)) {
					return CrsDbGcContent.GcContentColumnExist(docm.Db);
				}
			}
		}

		public GcHistogram GetGcContent(NumId genomeDnaId)
		{
			using (var docm = OpenConnection(readOnly: true)) {
				return CrsDbGcContent.LoadGcHistogram(docm.Db, genomeDnaId);
			}
		}

		public ICollection<GcHistogramWithIds> LoadGcHistogramsForMapSet(NumId mapSetId, bool loadHeadersOnly)
		{
			using (var docm = OpenConnection(readOnly: true)) {
				return CrsDbGcContent.LoadGcHistogramsForMapSet(docm.Db, mapSetId, loadHeadersOnly);
			}
		}
	}
}
