namespace Qualara.Threading
{
    /// <summary>
    /// Status of a queued job as its work handler sees it, with the user data of its bucket.
    /// </summary>
    public interface ITaskStatus : ICancellableTask
    {
        object BucketUserData { get; }
        IBucket Bucket { get; }
    }
}
