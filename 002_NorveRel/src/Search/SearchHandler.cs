/*
 * Pairs a validation delegate with a search delegate; the parameterless constructor leaves both
 * null.
 */
namespace NorveRel.Search
{
    public class SearchHandler
    {
        public ValidateDelegate Validate { get; set; }
        public SearchDelegate Search { get; set; }

        public SearchHandler(ValidateDelegate validate, SearchDelegate search)
        {
            Validate = validate;
            Search = search;
        }

        public SearchHandler() : this(null, null)
        { }
    }
}
