namespace Qualara.Threading
{
    /// <summary>
    /// Marks a job argument whose equality alone decides whether two queued jobs are the same.
    /// </summary>
    public interface IArgumentEquatable
    {
    }
}
