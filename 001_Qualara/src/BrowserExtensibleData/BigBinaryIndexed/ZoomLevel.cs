using System.Text;
using Qualara.Common.SearchTree;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
  /// <summary>
  /// A computed zoom level
  /// </summary>
  public sealed class ZoomLevel
  {
    #region Public Properties

    /// <summary>
    /// Level of zoom which is also the index
    /// </summary>
    public int Level { get; set; }
    /// <summary>
    /// Level of reduction
    /// </summary>
    public int ReductionLevel { get; set; }
    /// <summary>
    /// Don't define this variable, 4 bytes
    /// </summary>
    public int Reserved { get; set; }
    /// <summary>
    /// Location of rPlusTree value
    /// Points to start of IndexedRPlusTreeHeader
    /// </summary>
    public long RPlusTreeValueOffset { get; set; }
    /// <summary>
    /// Location of rPlusTree key
    /// Points to start of RPlusTreeHeader
    /// </summary>
    public long RPlusTreeKeyOffset { get; set; }
    /// <summary>
    /// Size of data for this zoom level
    /// </summary>
    public long DataSize { get; set; }
    /// <summary>
    /// Number of records at this zoom level
    /// </summary>
    public int RecordCount { get; set; }
    /// <summary>
    /// Tree over this level's records, keyed by map position, each value giving the offset and size
    /// of a data block.
    /// </summary>
    public RPlusTree<IndexedMapPosition, RTreeNodeValue> RPlusTree { get; set; }
    #endregion




    #region Public Methods

    /// <summary>
    /// The key offset prints before the value offset, and DataSize is labelled as the value size.
    /// </summary>
    public override string ToString()
    {
      var builder = new StringBuilder();

      builder.AppendLine("--------------------------------------------------");
      builder.AppendLine("Zoom level");
      builder.AppendLine("--------------------------------------------------");
      builder.AppendFormat(" - Level: {0}\n", Level);
      builder.AppendFormat(" - Reduction level: {0}\n", ReductionLevel);
      builder.AppendFormat(" - Reserved: {0}\n", Reserved);
      builder.AppendFormat(" - R+tree key offset: {0}\n", RPlusTreeKeyOffset);
      builder.AppendFormat(" - R+tree value offset: {0}\n", RPlusTreeValueOffset);
      builder.AppendFormat(" - R+tree value size: {0}\n", DataSize);
      builder.AppendFormat(" - Record count: {0}\n", RecordCount);

      return builder.ToString();
    }

    #endregion
  }
}
