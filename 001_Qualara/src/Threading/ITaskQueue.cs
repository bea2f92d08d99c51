using System;

namespace Qualara.Threading
{
    public delegate void ErrorHandler(IWorkTaskInfo task, Exception exception);

    /// <summary>
    /// Queue of jobs run by worker threads, grouped in buckets.
    /// </summary>
    public interface ITaskQueue
    {
        IBucket DefaultBucket { get; }
        bool IsIdle { get; }
        int Count { get; }

        event ErrorHandler TaskError;

        bool EnqueueTask(IWorkTaskInfo task, object argument, bool inBackground, IBucket bucket = null);
        IBucket CreateBucket(int maxThreads, string name, Func<object> createUserData);
        IDisposable Suspend();

        int Cancel();
        int Cancel(IWorkTaskInfo task);
        int Cancel(IBucket bucket);
        int Cancel<T>();
        int Cancel<T>(Func<T, bool> predicate) where T : IWorkTaskInfo;
        int CancelByArgs<T>(Func<T, bool> predicate);

        bool MoveToFront(IWorkTaskInfo task);
        int MoveToFront<T>(Func<T, bool> predicate) where T : IWorkTaskInfo;
        int MoveToFrontByArgs<T>(Func<T, bool> predicate);
    }
}
