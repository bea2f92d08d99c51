using System.Text;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
  /// <summary>
  /// Header of an R+ tree index block as read from the file; ToString gives a multi-line dump for
  /// diagnostics.
  /// </summary>
  public sealed class RPlusTreeHeader
  {
    /// <summary>
    /// Stored as unsigned so the hex dump prints the raw value without a sign.
    /// </summary>
    public uint Magic { get; set; }
    /// <summary>
    /// Size of a block in the R+ tree.
    /// </summary>
    public int BlockSize { get; set; }
    /// <summary>
    /// Number of data items (nodes in the last layer)
    /// </summary>
    public long ItemCount { get; set; }
    /// <summary>
    /// Top region mapped, 16 bytes
    /// </summary>
    public SpanningIndexedMapRegion MapRegion { get; set; }
    /// <summary>
    /// A bigBed file is always at least this big
    /// </summary>
    public long EndOffset { get; set; }
    /// <summary>
    /// Number of grouped data items
    /// </summary>
    public int ItemsPerSlot { get; set; }
    /// <summary>
    /// Don't define this variable, 4 bytes
    /// </summary>
    public int Reserved { get; set; }

    public override string ToString()
    {
      var builder = new StringBuilder();

      builder.AppendLine("--------------------------------------------------");
      builder.AppendLine("R+tree Header");
      builder.AppendLine("--------------------------------------------------");
      // Lines end in "\n" rather than Environment.NewLine, unlike the AppendLine banner above.
      builder.AppendFormat(" - Magic: 0x{0:X}\n", Magic);
      builder.AppendFormat(" - Block size: {0}\n", BlockSize);
      builder.AppendFormat(" - Item count: {0}\n", ItemCount);
      builder.AppendFormat(" - Map region: {0}\n", MapRegion);
      builder.AppendFormat(" - End offset: {0}\n", EndOffset);
      builder.AppendFormat(" - Items per slot: {0}\n", ItemsPerSlot);
      builder.AppendFormat(" - Reserved: {0}\n", Reserved);

      return builder.ToString();
    }
  }
}
