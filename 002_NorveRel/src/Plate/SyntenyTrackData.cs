/*
 * Holds a track's synteny ribbon lists and can swap them for a compressed byte form through
 * SyntenyCodec and back. HasHighRes and ElementCount look only at the uncompressed list, so while
 * compressed the data reports no high-resolution content.
 */
using System.Collections.Generic;
using System.IO;
using Qualara.Cache;
using Qualara.Cache.Object;

namespace NorveRel.Plate {
	public class SyntenyTrackData : TrackData, IStreamSerializable, IHasCacheCategory {
		public override bool HasHighRes => Syntenys != null;

		public IList<TrackRibbonList> Syntenys { get; set; }

		public byte[] CompressedSyntenys { get; set; }

		public override int? ElementCount => Syntenys?.Count;

		public string CacheCategory { get; set; }

		public void ReadBytes(Stream inputStream) { }
		public void WriteBytes(Stream outputStream) { }

		/// <summary>
		/// Existing compressed bytes are reused rather than re-encoded, and the list is dropped in
		/// every case.
		/// </summary>
		public override void Compress() {
			if (CompressedSyntenys == null)
				CompressedSyntenys = NorveRel.Synteny.SyntenyCodec.Compress(this);

			Syntenys = null;
		}

		/// <summary>
		/// With no compressed bytes the current list is left as it is.
		/// </summary>
		public override void Decompress() {
			if (CompressedSyntenys != null) {
				var result = NorveRel.Synteny.SyntenyCodec.Decompress(CompressedSyntenys);
				Syntenys = result.Syntenys;
			}
			CompressedSyntenys = null;
		}
	}
}
