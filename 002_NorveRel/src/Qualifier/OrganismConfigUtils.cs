/*
 * Groups flat organism configuration rows into a two-level tree: one QualifierLinkInfo per
 * distinct ConfigKey, each holding one QualifierLinkBatch per qualifier label, and each batch
 * holding that label's links. Groups and batches are found by linear search and kept in the order
 * they are first seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Qualifier
{
    public static class OrganismConfigUtils
    {
        public static ICollection<QualifierLinkInfo> BuildQualifierLinks(IEnumerable<OrganismConfigRow> ocList)
        {
            var configKeyGroups = new List<QualifierLinkInfo>();
            // A null input gives an empty collection rather than null.
            if (ocList == null) { return configKeyGroups; };

            foreach (var oc in ocList)
            {
                IList<QualifierLinkBatch> labels;
                // ConfigKey is compared with object.Equals, so rows whose keys are null also form
                // one group.
                var linkGroup = configKeyGroups.FirstOrDefault(bm => object.Equals(bm.ConfigKey, oc.ConfigKey));
                if (linkGroup != null)
                {
                    labels = linkGroup.LinkBatches;
                }
                else
                {
                    labels = new List<QualifierLinkBatch>();
                    configKeyGroups.Add(new QualifierLinkInfo(oc.ConfigKey, labels));
                }

                // A null label is filed under the empty string, so null and empty labels share one
                // batch.
                string keyLabel = oc.QualifierLabel ?? string.Empty;
                QualifierLinkBatch batch;
                if (labels.Any(b => b.KeyLabel.Equals(keyLabel)))
                {
                    batch = labels.FirstOrDefault(b => b.KeyLabel.Equals(keyLabel));
                    if (batch == null) { continue; }
                }
                else
                {
                    batch = new QualifierLinkBatch(keyLabel, new List<QualifierLink>());
                    labels.Add(batch);
                }

                var link = new QualifierLink(oc.ConfigValue, oc.LinkLabel);
                // A link that is already in the batch, judged by QualifierLink's own Equals, is
                // not added again.
                if (!batch.Links.Contains(link)) {
                    batch.Links.Add(link);
                }
            }

            return configKeyGroups;
        }
    }
}
