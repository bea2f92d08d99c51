/*
 * Holds a single name, set once at construction and read-only afterwards.
 */
namespace NorveRel.Export
{
    public class MissingNameRowObject
    {
        public string MissingName { get; }

        public MissingNameRowObject(string missingName)
        {
            MissingName = missingName;
        }
    }
}
