/*
 * Settings for a sequence file storage resource with the type code "Sequence", holding path prefix
 * replacements and a two-minute timeout.
 */
using System.Collections.Generic;
using Qualara.Config;
using JetBrains.Annotations;

namespace NorveRel.Config {

    [TypeCode("Sequence")]
    public class SequenceFileStorageResourceConfig : ResourceConfigImpl 
    {
        public IList<RootPathReplacement> RootPaths { get; set; }

        /// <summary>
        /// Returns null when no list is set. A repeated Prefix keeps the last ReplaceWith, and a
        /// null Prefix throws when it is used as a key.
        /// </summary>
        public IDictionary<string, string> GetRootPathsDict() {
            if (RootPaths == null) {
                return null;
            }

            var dict = new Dictionary<string, string>(RootPaths.Count);
            foreach (var replacement in RootPaths) {
                dict[replacement.Prefix] = replacement.ReplaceWith;
            }

            return dict;
        }

        public SequenceFileStorageResourceConfig()
        {
            ReadOnly = true;
            TimeoutMillis = 120000;
        }
    }

    [UsedImplicitly]
    public class RootPathReplacement {
        public string Prefix { get; set; }
        public string ReplaceWith { get; set; }
    }
}
