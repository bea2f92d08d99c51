namespace NorveRel.Tree
{
    /// <summary>
    /// The service under which the program registers <see cref="MapMatcher"/>, which finds a map
    /// of a map set by its id, name, accession or other category.
    /// </summary>
    public interface IMapMatcher
    {
    }
}
