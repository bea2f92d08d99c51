/*
 * Provides the shared parts of compressed data blocks: subclasses supply Compress, Decompress, the
 * stream header check, typed equality and Clone, while this base holds the track id and the
 * compressed bytes. ValidateCompressedHeader runs the subclass check over the bytes and rethrows
 * any failure as a MarkerCompressionException. The block type is read from the
 * CompressedDataBlockTypeAttribute on the concrete class and cached after the first lookup.
 * Subclasses call EqualsMemberwise and CopyBasePropertiesTo to handle the shared fields.
 */
using System;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;

namespace NorveRel.CompressedDataBlock
{
	public abstract class CompressedDataBlockBase : ICompressedDataBlock
	{
		public NumId TrackId { get; set; }

		public byte[] CompressedData { get; set; }
		public abstract void Compress();

		public abstract void Decompress();

		public void ValidateCompressedHeader()
		{
			// With no compressed bytes there is nothing to check, so the call returns without
			// error.
			if (CompressedData != null)
			{
				using (MemoryStream s = new MemoryStream(CompressedData))
				{
					try
					{
						ValidateHeaderFromStream(s);
					}
					catch (Exception e)
					{
						throw new MarkerCompressionException("Compressed data block format is not recognized", e);
					}
				}
			}
		}

		protected abstract void ValidateHeaderFromStream(MemoryStream s);

		private CompressedDataBlockType? blockType;

		public CompressedDataBlockType GetBlockType()
		{
			// Reflection runs at most once per instance on success; a missing attribute throws on
			// every call because nothing is cached.
			if (!blockType.HasValue)
			{
				Type thisType = GetType();
				CompressedDataBlockTypeAttribute[] attributes =
					(CompressedDataBlockTypeAttribute[])thisType.GetCustomAttributes(typeof(CompressedDataBlockTypeAttribute), true);
				if (attributes.Length == 0)
				{
					throw new MarkerCompressionException(thisType.Name + " doesn't have " + typeof(CompressedDataBlockType).Name + " defined");
				}

				blockType = attributes[0].BlockType;
			}

			return blockType.Value;
		}

		public abstract bool Equals(ICompressedDataBlock other);

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Runtime types must match exactly, so a block never equals an instance of a sibling
			// or derived block type.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((ICompressedDataBlock)obj);
		}

		protected bool EqualsMemberwise(CompressedDataBlockBase obj)
		{
			if (TrackId != obj.TrackId)
			{
				return false;
			}

			return CompressedData.SequencesEqual(obj.CompressedData);
		}

		protected void CopyBasePropertiesTo(CompressedDataBlockBase copyTo)
		{
			copyTo.TrackId = TrackId;
			// The array is copied so the clone and the source do not share a buffer.
			copyTo.CompressedData = CompressedData?.ToArray();
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (TrackId.GetHashCode() * 397) ^ (CompressedData != null ? CompressedData.GetHashCode() : 0);
			}
		}

		public abstract object Clone();

		public virtual int EstimatedSizeBytes => CompressedData?.Length ?? 0;
	}
}
