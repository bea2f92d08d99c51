namespace Qualara.Threading
{
    /// <summary>
    /// Bucket user data that each worker thread joins when it starts and leaves when it ends.
    /// </summary>
    public interface IThreadLocalUserData
    {
        void BeginThread();
        void DisposeThread();
    }
}
