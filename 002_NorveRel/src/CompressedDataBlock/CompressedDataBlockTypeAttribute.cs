/*
 * Attribute that tags a block class with its CompressedDataBlockType for GetBlockType; subclasses
 * do not inherit it.
 */
using System;

namespace NorveRel.CompressedDataBlock
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class CompressedDataBlockTypeAttribute : Attribute
	{
		public CompressedDataBlockType BlockType { get; }

		public CompressedDataBlockTypeAttribute(CompressedDataBlockType blockType)
		{
			BlockType = blockType;
		}
	}
}
