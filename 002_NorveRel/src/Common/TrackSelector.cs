/*
 * Holds three optional names, for organism, map set and track, that select tracks; IsEmpty is true
 * only when all three are null or empty.
 */
using JetBrains.Annotations;

namespace NorveRel.Common
{
    public struct TrackSelector
    {
        [CanBeNull]
        public readonly string OrganismName;
        [CanBeNull]
        public readonly string MapSetAccession;
        [CanBeNull]
        public readonly string TrackName;

        public bool IsEmpty =>
            string.IsNullOrEmpty(OrganismName) &&
            string.IsNullOrEmpty(MapSetAccession) &&
            string.IsNullOrEmpty(TrackName);

        public TrackSelector(string organismName, string mapSetAccession, string trackName)
        {
            OrganismName = organismName;
            MapSetAccession = mapSetAccession;
            TrackName = trackName;
        }

        /// <summary>
        /// Lists map set, organism and track in that order, not constructor order, with * for a
        /// null or empty name; new TrackSelector("human", null, "genes") gives "*.human.genes".
        /// </summary>
        public override string ToString()
        {
            return $"{SubstEmpty(MapSetAccession)}.{SubstEmpty(OrganismName)}.{SubstEmpty(TrackName)}";
        }

        private static string SubstEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? "*" : s;
        }
    }
}
