/*
 * Maps subject sequence names from a BLAST result to genome DNA ids through an HSP set name
 * replacement table. The base lookup returns a name unchanged when the table is null or empty, and
 * returns null for a name the table lacks. One subclass is given a ready table. The other builds
 * its table in Prepare: it extracts a map name from each HSP set name, matches those names against
 * a map set, and records each matched map's genome DNA id. For that subclass, Prepare must run
 * before lookups to have any effect.
 */
using System.Collections.Generic;
using Qualara.Blast;
using NorveRel.Match;
using NorveRel.Tree;
using Garvanor.IoC;
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.CommonModels;
using System.Linq;

namespace Garvanor.Blast
{
    public class SubjectSeqNameParserBase
    {
        protected IDictionary<string, string> HspSetNameReplacements;

        protected SubjectSeqNameParserBase()
        {
            HspSetNameReplacements = null;
        }

        public virtual bool Prepare(Qualara.Blast.Blast blast)
        {
            return true;
        }

        public virtual string GetGenomeDnaIdForBlast(string subjectSeqName)
        {
            if (subjectSeqName == null) return null;

            // With no table, every name is returned unchanged; for example "chr1" returns "chr1".
            if (HspSetNameReplacements == null || HspSetNameReplacements.Count == 0)
            {
                return subjectSeqName;
            }

            string genomeDnaIdForBlast;
            // With a table, a name it lacks yields null instead of the name itself.
            if (!HspSetNameReplacements.TryGetValue(subjectSeqName, out genomeDnaIdForBlast))
            {
                return null;
            }

            return genomeDnaIdForBlast;
        }
    }

    public class MapNameSeqHeaderParser : SubjectSeqNameParserBase
    {
        public MapNameSeqHeaderParser(IDictionary<string, string> hspSetNameReplacements)
            : base()
        {
            HspSetNameReplacements = hspSetNameReplacements;
        }
    }

    public class MapNameIncludedSeqHeaderParser : SubjectSeqNameParserBase
    {
        public CriteriaMapMatcher CriteriaMapMatcher { get; set; }
        public TreeStore TreeStore { get; set; }
        /// <summary>
        /// This index is passed to BlastUtils.ParseMapNameFromSeqName to pick the map name part out
        /// of each sequence name.
        /// </summary>
        public int MapNameIndex { get; set; }
        public NumId MapSetId { get; set; }

        public MapNameIncludedSeqHeaderParser()
            : base()
        {
            MapSetId = NumId.INVALID_ID;
            CriteriaMapMatcher = Hades.Get<CriteriaMapMatcher>();
            TreeStore = Hades.Get<TreeStore>();
            // The table starts empty, so until Prepare fills it every lookup returns the name
            // unchanged.
            HspSetNameReplacements = new Dictionary<string, string>();
        }

        public override bool Prepare(Qualara.Blast.Blast blast)
        {
            if (blast?.HspSetList == null || blast.HspSetList.Count <= 0) return false;

            // When no map set was assigned, one is loaded using the BLAST's Database value; if
            // none loads, Prepare returns false.
            if (!MapSetId.IsValid)
            {
                var mapSet = TreeStore.LoadMapSet(blast.Database);
                if (mapSet != null)
                {
                    MapSetId = mapSet.MapSetId;
                }
            }

            if (!MapSetId.IsValid) return false;

            var seqNames = blast.HspSetList.Select(hspSet => hspSet.Name);
            var dictMapNameHeader = new Dictionary<string, string>();

            var mapNames = new List<ExternalMapInfo>();
            foreach (var seqName in seqNames)
            {
                if (seqName == null) continue;

                // assuming all map names to be of the pattern 10-pt-group-C-Meiosis-Meiosis 4-11344-Pantoea_V-10226_to_30.map
                // parse for the index that is passed in by the user. Currently assuming "_" et al as default seperator
                var mapName = BlastUtils.ParseMapNameFromSeqName(seqName, MapNameIndex);
                // If two sequence names yield the same map name, the later sequence name wins
                // here, while mapNames keeps both entries.
                dictMapNameHeader[mapName] = seqName;
                mapNames.Add(new ExternalMapInfo { MapName = mapName });
            }

            var mapMatchRequest = new CriteriaMapMatchRequest(mapNames, MapSetId, null, null, new List<MatchCriteria> { MatchCriteria.MAP_NAME });
            var mapNameMatchResults = CriteriaMapMatcher.FindMatches(mapMatchRequest).MatchResults.FirstOrDefault(mr => mr.Criterion == MatchCriteria.MAP_NAME);

            if (mapNameMatchResults == null)
            {
                return false;
            }

            foreach (var blastMapName in mapNames.Select(emi => emi.MapName))
            {
                var mapMatch = mapNameMatchResults.Matches.FirstOrDefault(m => Equals(m.ExternalMap.MapName, blastMapName));
                // Unmatched names keep NumId.INVALID_ID, and its text form is what goes into the
                // table.
                var genomeDnaId = NumId.INVALID_ID;
                if (mapMatch.MapItem.Reason == MisMatchReason.NONE)
                {
                    genomeDnaId = mapMatch.MapItem.Map.GenomeDnaId;
                }
                
                if (blast.HspSetList.Any(hsp => hsp.Name == dictMapNameHeader[blastMapName]))
                {
                    // The table is keyed by the original sequence name, not by the parsed map
                    // name, because lookups use subject sequence names.
                    HspSetNameReplacements[dictMapNameHeader[blastMapName]] = genomeDnaId.ToString();
                }
            }
            // Returns true even when some names did not match; their entries hold the invalid id
            // text.
            return true;
        }
    }
}
