/*
 * Holds one marker mapping, kept either as a live MarkerMappingSimple or as a compact byte form.
 * Compress encodes the mapping, the block's TrackId and its duplicate count through a versioned
 * EncoderDecoderLight into CompressedData, then drops the live objects. Decompress does the
 * reverse and drops the bytes, so a block normally holds only one form at a time. Count and
 * enumeration decompress on demand, while GetDecompressedMappings does not. The byte form starts
 * with a flags byte naming which optional fields follow, so fields that are absent or at their
 * defaults take no space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.IO.Block;
using Qualara.Collections.Generic;
using Qualara.Common.ByteString;
using NorveRel.Common;
using NorveRel.Marker;

namespace NorveRel.CompressedDataBlock.Marker
{
	[CompressedDataBlockType(CompressedDataBlockType.SingleMarkerMapping)]
	public class SingleMarkerMappingDataBlock : CompressedDataBlockBase, IMarkerMappingCompressedDataBlock
	{
		/// <summary>
		/// Null while the block is compressed; rebuilt by DecodeFromStream.
		/// </summary>
		public MarkerMappingSimple MarkerMapping;

		private const int CURRENT_VERSION = 2;

		[Flags]
		private enum CompressedFields
		{
			TrackId = 0x1,
			Length = 0x2,
			Name = 0x4,
			MappingQualifiers = 0x8,
			Score = 0x10,
			DuplicateNumber = 0x20
		}

		/// <summary>
		/// Shared by all instances; version 2 is the only handler registered in the static
		/// constructor.
		/// </summary>
		private static readonly EncoderDecoderLight<SingleMarkerMappingDataBlock> EncoderDecoder;

		static SingleMarkerMappingDataBlock()
		{
			EncoderDecoder = new EncoderDecoderLight<SingleMarkerMappingDataBlock>(CURRENT_VERSION);
			EncoderDecoder.Register(2, (s, source, version) => EncodeToStream(s, source, version), (s, result, version) => DecodeFromStream(s, result, version));
		}

		public override void Compress()
		{
			// Nothing to encode, so any existing CompressedData is kept as is.
			if (MarkerMapping == null)
				return;
			using (MemoryStream s = new MemoryStream())
			{
				EncoderDecoder.Encode(s, this);
				s.Flush();
				CompressedData = s.ToArray();
			}
			// The live objects are cleared after encoding and rebuilt by Decompress, so the two
			// forms do not drift apart.
			MarkerMapping = null;
			MarkersDuplicatedWithinTrack = null;
		}

		public override void Decompress()
		{
			// The block is already decompressed or was never filled, so repeated calls from Count
			// or the enumerator do nothing.
			if (CompressedData == null)
			{
				return;
			}
			
			using (MemoryStream s = new MemoryStream(CompressedData))
			{
				EncoderDecoder.Decode(s, this, false);
			}
			CompressedData = null;
		}

		protected override void ValidateHeaderFromStream(MemoryStream s)
		{
			EncoderDecoder.ValidateHeader(s, false);
		}

		public int Count
		{
			get
			{
				// Reading Count changes state: a compressed block becomes decompressed.
				Decompress();
				return MarkerMapping == null ? 0 : 1;
			}
		}

		public IEnumerator<MarkerMappingSimple> GetEnumerator()
		{
			Decompress();
			if (MarkerMapping != null)
				yield return MarkerMapping;
		}

		public IDictionary<NumId, int> MarkersDuplicatedWithinTrack { get; set; }

		#region Serialization

		private static void EncodeToStream(Stream s, SingleMarkerMappingDataBlock source, int version)
		{
			if (source.MarkerMapping == null)
			{
				throw new Exception(nameof(SingleMarkerMappingDataBlock) + ": marker mapping instance is null");
			}

			MarkerMappingSimple mms = source.MarkerMapping;
			int markerDuplicatesWithinTrack = 0;

			// Fields serialized to stream
			CompressedFields serialized = 0;
			// A zero track id is left out and decodes back to NumId(0).
			if (source.TrackId.Value != 0)
				serialized |= CompressedFields.TrackId;
			// A length below this threshold counts as zero and is not written, so decoding leaves
			// Length unset.
			if (Math.Abs(mms.Length) >= 1.4013E-45f)
				serialized |= CompressedFields.Length;
			if (!string.IsNullOrEmpty(mms.Name))
				serialized |= CompressedFields.Name;
			if (mms.MappingQualifiers != null && mms.MappingQualifiers.Any())
				serialized |= CompressedFields.MappingQualifiers;
			if (mms.Score.HasValue)
				serialized |= CompressedFields.Score;
			if (version > 0)
			{
				// The count is written only when the dictionary holds more than 1 for this marker.
				// For example, {7: 3} for marker 7 sets DuplicateNumber and writes 3, while {7: 1}
				// writes nothing.
				if (source.MarkersDuplicatedWithinTrack != null && source.MarkersDuplicatedWithinTrack.Any() && source.MarkersDuplicatedWithinTrack.TryGetValue(mms.MarkerId, out markerDuplicatesWithinTrack))
				{
					if (markerDuplicatesWithinTrack > 1)
					{
						serialized |= CompressedFields.DuplicateNumber;
					}
				}
			}

			// Write fields to stream
			s.WriteByte((byte)serialized);  // 1 byte
			// After the flags byte the fields follow in a fixed order that DecodeFromStream must
			// match: track id, marker id, mapping id, start, then length, name, qualifiers, score
			// and duplicate count.
			if ((serialized & CompressedFields.TrackId) > 0)
				s.WriteNumId(source.TrackId);
			s.WriteNumId(mms.MarkerId);
			s.WriteNumId(mms.MappingId);
			s.WriteDouble(mms.StartPos);
			if ((serialized & CompressedFields.Length) > 0)
				s.WriteDouble(mms.Length);
			if ((serialized & CompressedFields.Name) > 0)
				s.WriteString(mms.Name);
			if ((serialized & CompressedFields.MappingQualifiers) > 0)
			{
				// Qualifiers are flattened into alternating key and value entries, e.g. {a: x, b:
				// y} becomes [a, x, b, y].
				List<ByteString> mqList = new List<ByteString>();
				foreach (var kvp in mms.MappingQualifiers)
				{
					mqList.Add(new ByteString(kvp.Key));
					mqList.Add(new ByteString(kvp.Value));
				}
				ListCompressor.Compress(s, mqList, CompressionFormat.None);
			}
			if ((serialized & CompressedFields.Score) > 0)
				s.WriteDouble(mms.Score.Value);
			if (version > 0)
			{
				if ((serialized & CompressedFields.DuplicateNumber) > 0)
					s.WriteInt32(markerDuplicatesWithinTrack);
			}
		}

		private static void DecodeFromStream(Stream s, SingleMarkerMappingDataBlock result, int version)
		{
			// Read fields from stream
			CompressedFields recognized = (CompressedFields)SerializationUtils.ReadByte(s);
			// Each optional field is read only when its flag bit is set, mirroring EncodeToStream.
			if ((recognized & CompressedFields.TrackId) > 0)
			{
				result.TrackId = s.ReadNumId();
			}
			else
			{
				result.TrackId = new NumId(0);
			}

			result.MarkerMapping = new MarkerMappingSimple();
			result.MarkerMapping.MarkerId = s.ReadNumId();
			result.MarkerMapping.MappingId = s.ReadNumId();
			result.MarkerMapping.StartPos = s.ReadDouble();
			if ((recognized & CompressedFields.Length) > 0)
				result.MarkerMapping.Length = s.ReadDouble();
			if ((recognized & CompressedFields.Name) > 0)
				result.MarkerMapping.Name = s.ReadString();
			if ((recognized & CompressedFields.MappingQualifiers) > 0)
			{
				ByteString[] array = ListCompressor.Decompress<ByteString>(s).ToArray();
				// Entries are paired back two at a time from the flattened list.
				Dictionary<string, string> dict = new Dictionary<string, string>(array.Length / 2);
				for (int i = 0; i < array.Length; i += 2)
				{
					dict.Add(array[i].ToString(), array[i + 1].ToString());
				}
				result.MarkerMapping.MappingQualifiers = dict;
			}
			if ((recognized & CompressedFields.Score) > 0)
				result.MarkerMapping.Score = s.ReadDouble();
			// This is read regardless of version; the dictionary is rebuilt with a single entry
			// keyed by this mapping's marker id.
			if ((recognized & CompressedFields.DuplicateNumber) > 0)
			{
				int markerDuplicatesWithinTrack = s.ReadInt32();
				result.MarkersDuplicatedWithinTrack =
					new Dictionary<NumId, int>()
					{
						{ result.MarkerMapping.MarkerId, markerDuplicatesWithinTrack }
					};
			}
		}
		#endregion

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

			if (obj.GetType() != typeof(SingleMarkerMappingDataBlock))
			{
				return false;
			}

			// Besides TrackId and CompressedData, the live mapping and the duplicate counts must
			// also match.
			if (!EqualsMemberwise(obj as CompressedDataBlockBase))
			{
				return false;
			}

			var other = (SingleMarkerMappingDataBlock) obj;
			return Equals(MarkerMapping, other.MarkerMapping) && MarkersDuplicatedWithinTrack.DisctionariesEqual(other.MarkersDuplicatedWithinTrack);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = base.GetHashCode();
				hashCode = (hashCode * 397) ^ QualaraUtil.GetHashCode(MarkerMapping);
				hashCode = (hashCode * 397) ^ (MarkersDuplicatedWithinTrack?.GetOrderedHashCode() ?? 0);
				return hashCode;
			}
		}

		public override object Clone()
		{
			SingleMarkerMappingDataBlock clone = new SingleMarkerMappingDataBlock();
			CopyBasePropertiesTo(clone);
			clone.MarkerMapping = (MarkerMappingSimple)MarkerMapping?.Clone();
			// The dictionary is copied so the clone's counts can change on their own.
			clone.MarkersDuplicatedWithinTrack = MarkersDuplicatedWithinTrack != null ? new Dictionary<NumId, int>(MarkersDuplicatedWithinTrack) : null;
			return clone;
		}

		public IEnumerable<MarkerMappingSimple> GetDecompressedMappings()
		{
			// Unlike Count, this does not decompress; a compressed block returns null here rather
			// than an empty sequence.
			if (MarkerMapping == null)
			{
				return null;
			}

			return new[] { MarkerMapping };
		}
	}
}
