/*
 * An offset and size pair carried as an R+ tree node value, printed as @offset (size).
 */
namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
  public class RTreeNodeValue
  {
    public long Offset { get; private set; }
    public long Size { get; private set; }

    public RTreeNodeValue(long offset, long size)
    {
      this.Offset = offset;
      this.Size = size;
    }
    public override string ToString()
    {
      return string.Format("@{0} ({1})", Offset, Size);
    }
  }
}
