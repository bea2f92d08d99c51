namespace Qualara.Common
{
    /// <summary>
    /// Reports an estimate of the object's size in bytes.
    /// </summary>
    public interface ISizeAware
    {
        int EstimatedSizeBytes { get; }
    }
}
