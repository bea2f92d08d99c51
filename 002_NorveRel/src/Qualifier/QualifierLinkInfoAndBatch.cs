/*
 * Groups a qualifier's link configuration: a config key, which the formatter matches against
 * qualifier names, owns a list of batches. Each batch holds a key label and its links. The
 * constructors store the passed lists directly, so readonly fixes only the references, not the
 * contents.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Qualifier
{
    /// <summary>
    /// Information about qualifier links for a configKey.
    /// </summary>
    public class QualifierLinkInfo
    {
        public readonly string ConfigKey;
        public readonly IList<QualifierLinkBatch> LinkBatches;

        public QualifierLinkInfo(string configKey, IList<QualifierLinkBatch> linkBatches)
        {
            this.ConfigKey = configKey;
            this.LinkBatches = linkBatches;
        }
    }

    /// <summary>
    /// Qualifier links for a key.
    /// </summary>
    public class QualifierLinkBatch
    {
        public readonly string KeyLabel;
        public readonly IList<QualifierLink> Links;

        public QualifierLinkBatch(string keyLabel, IList<QualifierLink> links)
        {
            KeyLabel = keyLabel;
            Links = links;
        }
    }
}
