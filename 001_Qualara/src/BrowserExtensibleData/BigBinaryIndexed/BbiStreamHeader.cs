/*
 * Holds the fixed header fields of a big binary indexed stream as settable properties and renders
 * them as a readable text block. Nothing here reads or checks the values, so whatever code fills
 * the properties decides what they hold; the field counts are shorts and the offsets are longs.
 */
using System;
using System.Text;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    public sealed class BbiStreamHeader
    {
        public uint Magic { get; set; }

        public short Version { get; set; }

        public short ZoomLevels { get; set; }

        public long BPlusTreeOffset { get; set; }

        public long RPlusTreeValueOffset { get; set; }

        public long RPlusTreeKeyOffset { get; set; }

        public short FieldCount { get; set; }

        public short DefinedFieldCount { get; set; }

        public long AutoSqlOffset { get; set; }

        public long TotalSummaryOffset { get; set; }

        public int UncompressedBufferSize { get; set; }

        public long Reserved { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine("--------------------------------------------------");
            sb.AppendLine("Big binary indexed file Header");
            sb.AppendLine("--------------------------------------------------");
            // Magic is printed in uppercase hexadecimal without leading zeros, so a value of 255
            // prints as 0xFF.
            sb.AppendFormat(" - Magic: 0x{0:X}\n", Magic);
            sb.AppendFormat(" - Version: {0}\n", Version);
            sb.AppendFormat(" - Zoom levels: {0}\n", ZoomLevels);
            sb.AppendFormat(" - B+tree offset: {0}\n", BPlusTreeOffset);
            // The key offset is listed before the value offset, the reverse of the order in which
            // the properties are declared.
            sb.AppendFormat(" - R+tree key offset: {0}\n", RPlusTreeKeyOffset);
            sb.AppendFormat(" - R+tree value offset: {0}\n", RPlusTreeValueOffset);
            sb.AppendFormat(" - Field count: {0}\n", FieldCount);
            sb.AppendFormat(" - Defined field count: {0}\n", DefinedFieldCount);
            sb.AppendFormat(" - Auto Sql offset: {0}\n", AutoSqlOffset);
            sb.AppendFormat(" - Total summary offset: {0}\n", TotalSummaryOffset);
            sb.AppendFormat(" - Uncompress buffer size: {0}\n", UncompressedBufferSize);
            sb.AppendFormat(" - Reserved: {0}\n", Reserved);
            
            return sb.ToString();
        }
    }
}
