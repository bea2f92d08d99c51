/*
 * Settings holder for IMultiMapControllerConfig: which line tracks and organisms to show, plus
 * three legacy-ortholog flags, all as plain settable properties.
 */
using System.Collections.Generic;

namespace NorveRel.MultiMap {
    public class MultiMapConfig : IMultiMapControllerConfig {
        public ICollection<string> LineTrackNames { get; set; }
        public ICollection<string> LineOrganismNames { get; set; }

        public bool OnlyLegacyOrthologs { get; set; }
        public bool AnyLegacyOrthologs { get; set; }
        public bool OnlyLegacyOrthLobs { get; set; }
    }
}
