namespace Qualara.Threading
{
    internal enum WorkTaskItemStatus
    {
        IDLE,
        RUNNING,
        DONE,
        CANCELLED
    }
}
