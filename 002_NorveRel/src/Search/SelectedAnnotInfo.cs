/*
 * Plain data holder for one selected annotation, pairing its required ID with optional map
 * placement and descriptive text; it has no logic and keeps no rules between its properties.
 */
using System;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Search
{
    /// <summary>
    /// Sent with "navigateAnnotation" event
    /// </summary>
    public class SelectedAnnotInfo
    {
        public NumId AnnotId { get; set; }

        public NumId? MapId { get; set; }

        public NumId? MapSetId { get; set; }

        public Interval Span { get; set; }

        public string Name { get; set; }

        public string Function { get; set; }

        public string ChromName { get; set; }

        public string Method { get; set; }
    }
}
