/*
 * Rewrites a StorageInfo's config by an ordered list of rules. The first rule whose type matches
 * and whose config matches, ignoring case, wins. The result keeps the type and takes the rule's
 * replacement config; when no rule matches, the same instance comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Storage
{
    public class StorageMapping
    {
        public class Rule
        {
            public StorageType StorageType { get; }

            public string StorageConfig { get; }

            public string ReplaceWith { get; }

            public Rule(StorageType storageType, string storageConfig, string replaceWith)
            {
                StorageType = storageType;
                StorageConfig = storageConfig;
                ReplaceWith = replaceWith;
            }
        }

        public IReadOnlyList<Rule> Rules { get; }

        public StorageMapping()
        {
            Rules = new Rule[0];
        }

        public StorageMapping(IEnumerable<Rule> rules)
        {
            // Copied to an array, so later changes to the source sequence do not affect the rules.
            Rules = rules.ToArray();
        }

        public StorageInfo Map(StorageInfo storageInfo)
        {
            foreach (var rule in Rules)
                if (storageInfo.StorageType == rule.StorageType
                    && string.Equals(storageInfo.StorageConfig, rule.StorageConfig, StringComparison.InvariantCultureIgnoreCase))
                    return new StorageInfo(rule.StorageType, rule.ReplaceWith);

            return storageInfo;
        }
    }
}
