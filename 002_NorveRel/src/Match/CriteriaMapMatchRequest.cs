/*
 * Extends a map match request with a list of chosen match criteria and optional prefixes for
 * contig, map name and map accession. A clone is built empty and then filled by the copy routine,
 * with the base part copied first.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.Match
{
    public class CriteriaMapMatchRequest : MapMatchRequest
    {
        public IList<MatchCriteria> SelectedCriteria { get; set; }

        public string ContigPrefix { get; set; }
        public string MapNamePrefix { get; set; }
        public string MapAccessionPrefix { get; set; }
        public bool UsePrefixOnly { get; set; }

        /// <summary>
        /// True only when all three prefixes are null or empty; UsePrefixOnly plays no part in it.
        /// </summary>
        public bool FullAutoMatching
        {
            get
            {
                return string.IsNullOrEmpty(ContigPrefix) &&
                    string.IsNullOrEmpty(MapNamePrefix) &&
                    string.IsNullOrEmpty(MapAccessionPrefix);
            }
        }

        public CriteriaMapMatchRequest(
            [NotNull] IList<ExternalMapInfo> externalContigs,
            NumId mapSetId, string mapSetAccession,
            IList<MapMatchOverride> overrides,
            IList<MatchCriteria> criteria):
            base(externalContigs, mapSetId, mapSetAccession, overrides)
        {
            SelectedCriteria = criteria;
        }

        public CriteriaMapMatchRequest()
        {
        }

        protected override void CopyTo(MapMatchRequest target)
        {
            base.CopyTo(target);
            ((CriteriaMapMatchRequest)target).SelectedCriteria =
                SelectedCriteria?.ToList();
        }

        public override object Clone()
        {
            var copy = new CriteriaMapMatchRequest();
            CopyTo(copy);
            return copy;
        }
    }
}
