/*
 * Carries the position, strand and qualifier pairs of one annotation and picks a display name from
 * those qualifiers.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Annot
{
    public class AnnotShortInfo
    {
        public NumId TrackId { get; set; }
        public NumId AnnotId { get; set; }
        public int StartPos { get; set; }
        public int EndPos { get; set; }
        public ORI Strand { get; set; }
        public List<KeyValuePair<string, string>> Qualifiers;

        /// <summary>
        /// A linear scan that returns the first pair with the exact key, or null when nothing
        /// matches or there are no qualifiers.
        /// </summary>
        public string GetQualifierValue(string qualifierName)
        {
            if (Qualifiers == null)
                return null;

            foreach (var qPair in Qualifiers)
            {
                if (qPair.Key == qualifierName)
                    return qPair.Value;
            }

            return null;
        }

        /// <summary>
        /// Starts from the first qualifier and replaces it only with one whose key comes earlier in
        /// geneNameQualifiers, stopping at index 0. With the list gene, locus_tag and the pairs
        /// (note, x), (locus_tag, L1), (gene, G1), the result moves from x to L1 to G1.
        /// </summary>
        public string GetName(IList<string> geneNameQualifiers)
        {
            if (Qualifiers == null || Qualifiers.Count == 0)
            {
                return null; // Returning null, such that it's another annotation which will have the primary name
            }

            string result = Qualifiers[0].Value;
            if (geneNameQualifiers == null || geneNameQualifiers.Count == 0 || Qualifiers.Count == 1)
                return result;

            int bestIndex = geneNameQualifiers.IndexOf(Qualifiers[0].Key);
            if (bestIndex < 0)
            {
                bestIndex = geneNameQualifiers.Count;
            }

            for (int i = 1; i < Qualifiers.Count; i++)
            {
                var key = Qualifiers[i].Key;
                int index = geneNameQualifiers.IndexOf(key);
                // Only a strictly earlier index wins, so of two pairs with the same key the first
                // one is kept.
                if (index < 0 || index >= bestIndex) continue;

                result = Qualifiers[i].Value;
                bestIndex = index;
                if (bestIndex == 0)
                    break;
            }

            return result;
        }
    }
}
