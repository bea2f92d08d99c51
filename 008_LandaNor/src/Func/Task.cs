namespace Crs.Func
{
    /// <summary>
    /// A unit of work run against one database: the connection controls show and edit its
    /// connection.
    /// </summary>
    public class Task
    {
        public string ConnectionString { get; set; }
    }
}
