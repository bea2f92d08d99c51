/*
 * Represents a block that holds no mappings: its compressed data is an empty array, compression,
 * decompression and header validation do nothing, and enumeration yields no items.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.IO;

namespace NorveRel.CompressedDataBlock
{
	[CompressedDataBlockType(CompressedDataBlockType.EmptyBlock)]
	public class EmptyDataBlock : CompressedDataBlockBase, Marker.IMarkerMappingCompressedDataBlock
	{
		public EmptyDataBlock()
		{
			CompressedData = new byte[]{ };
		}

		public override void Compress()
		{
			// No-op
		}

		public override void Decompress()
		{
			//No-op
		}

		protected override void ValidateHeaderFromStream(MemoryStream s)
		{
			// No-op
		}

		public override bool Equals(ICompressedDataBlock obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The type must be exactly EmptyDataBlock, after which only TrackId and the compressed
			// bytes are compared.
			if (obj.GetType() != typeof(EmptyDataBlock))
			{
				return false;
			}

			if (!EqualsMemberwise(obj as CompressedDataBlockBase))
			{
				return false;
			}

			return true;
		}

		public override object Clone()
		{
			// The constructor already sets an empty array, so only TrackId needs copying.
			EmptyDataBlock clone = new EmptyDataBlock();
			clone.TrackId = TrackId;
			return clone;
		}

		public IEnumerable<NorveRel.Marker.MarkerMappingSimple> GetDecompressedMappings()
		{
			return Enumerable.Empty<NorveRel.Marker.MarkerMappingSimple>();
		}

		public int Count => 0;

		public IEnumerator<NorveRel.Marker.MarkerMappingSimple> GetEnumerator()
		{
			yield break;
		}

		/// <summary>
		/// Always reads as null; assigned values are discarded.
		/// </summary>
		public IDictionary<Qualara.Db.NumId, int> MarkersDuplicatedWithinTrack { get => null; set {} }
	}
}
