namespace Qualara.Threading
{
    /// <summary>
    /// A group of queued jobs that shares a thread limit and the user data its workers create.
    /// </summary>
    public interface IBucket
    {
        string Name { get; }
        object UserData { get; }
    }
}
