/*
 * Settings for a search index resource with the type code "Search", holding an index folder and an
 * update mode.
 */
using Qualara.Config;
using NorveRel.Search;
using SearchIndex = NorveRel.Search.SearchIndex;

namespace NorveRel.Config {

    [TypeCode("Search")]
    public class SearchResourceConfig : ResourceConfigImpl {
        public string IndexDirectory { get; set; }
        public SearchIndex.UpdateMode UpdateMode { get; set; }

        public SearchResourceConfig() {
            UpdateMode = SearchIndex.UpdateMode.OVERWRITE;
            ReadOnly = true;
            // Replaces the base 15-minute timeout with 10 minutes.
            TimeoutMillis = 600000; //10 min
        }
    }
}
