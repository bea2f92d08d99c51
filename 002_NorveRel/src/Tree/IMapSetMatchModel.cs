namespace NorveRel.Tree
{
    /// <summary>
    /// The service under which the program registers <see cref="MapSetMatchModel"/>, the model
    /// that matches outside maps to the maps of a map set.
    /// </summary>
    public interface IMapSetMatchModel
    {
    }
}
