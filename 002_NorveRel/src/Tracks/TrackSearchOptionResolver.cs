/*
 * Decides, per map set and track name, whether a track is skipped for indexing by matching it
 * against a list of search options. The constructor turns each option into a lookup form,
 * compiling a wildcard regex where allowed, and sorts options with no map set to the front.
 * IsTrackSkippedIndex walks that list, lets the first matching option decide, and memoizes the
 * answer by map set and track name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Qualara.Db;

namespace NorveRel.Tracks
{
    /// <summary>
    /// Can further optimize (complicate) if this ever becomes a performance bottleneck by loading
    /// entire list as a tree (or using BitArray) with a few nested levels (GROUP, MAP, TRACK).
    /// </summary>
    public class TrackSearchOptionResolver
    {
        /// <summary>
        /// Kept ordered so that options without a map set are checked before map-set-specific ones.
        /// </summary>
        private List<SearchOptionsWithRegex> trackOptions;
        /// <summary>
        /// Keyed by "mapSetId_trackName"; it grows only up to the cap checked in
        /// IsTrackSkippedIndex.
        /// </summary>
        private Dictionary<string, bool> trackSkipingCache = new Dictionary<string, bool>();

        public TrackSearchOptionResolver(IEnumerable<SearchOptions> allTrackOptions)
        {
            // Every option is converted here; the sort that follows only moves empty map sets
            // ahead and doesn't order the non-empty ones among themselves.
            trackOptions = new List<SearchOptionsWithRegex>(System.Linq.Enumerable.Select(allTrackOptions, o => SearchOptionsWithRegex.FromOptions(o)));
            // sort by mapsetid, place nulls first
            trackOptions.Sort((a, b) => string.IsNullOrEmpty(a.MapSetId)
                ? string.IsNullOrEmpty(b.MapSetId) ? 0 : -1
                : string.IsNullOrEmpty(b.MapSetId) ? 1 : 0);
        }

        /// <summary>
        /// Matches any character outside letters, digits, underscore, dot, asterisk and hyphen, so
        /// a match means the name can't be turned into a wildcard pattern.
        /// </summary>
        private static Regex trackNameWithWildcardValidChars = new Regex(@"[^a-zA-Z0-9_\.\*\-.]");

        private class SearchOptionsWithRegex
        {
            public Regex RegexTrackName;
            public bool SkipIndexing;     // fast-access props
            public string TrackName;
            public string MapSetId;

            public static SearchOptionsWithRegex FromOptions(SearchOptions options)
            {
                var res = new SearchOptionsWithRegex();
                res.MapSetId = options.MapSetId.ToString();
                res.TrackName = options.TrackName;
                res.SkipIndexing = options.Options?.SkipIndexing ?? false;
                // regex track names are slow and will only support basic methods such as "dbsnp*"
                if (options.TrackName != null &&
                    options.TrackName.Contains("*") &&
                    !trackNameWithWildcardValidChars.IsMatch(options.TrackName))
                {
                    // Without EnableWildcard the regex stays null, and the name, asterisk
                    // included, is compared literally.
                    if (options.Options?.EnableWildcard ?? false)
                    {
                        // only enable if wildcard is enabled. Otherwise, don't
                        var regexTrackName = options.TrackName;
                        // Dots and hyphens are escaped before asterisks become ".*", otherwise the
                        // inserted dot would be escaped too; "snp-1.*" becomes "^snp\-1\..*$".
                        regexTrackName = regexTrackName.Replace(".", "\\.");
                        regexTrackName = regexTrackName.Replace("-", "\\-");
                        // replace * with .*
                        regexTrackName = regexTrackName.Replace("*", ".*");
                        // Anchored so the whole name must match, e.g. "dbsnp*" matches "dbsnp142"
                        // but not "mydbsnp".
                        res.RegexTrackName = new Regex("^" + regexTrackName + "$");
                    }
                }
                return res;
            }
        }

        public bool IsTrackSkippedIndex(string trackName, NumId mapSetId)
        {
            // Uses the same NumId ToString as FromOptions, so both overloads compare and cache on
            // equal strings.
            return IsTrackSkippedIndex(trackName, mapSetId.ToString());
        }

        public bool IsTrackSkippedIndex(string trackName, string mapSetId)
        {
            if (trackOptions.Count == 0)
            {
                return false;
            }

            if (trackName == null || mapSetId == null)
            {
                // this will only work for mapped tracks which is enough
                return false;
            }

            // cache the option for each track to avoid this calculation multiple times per run, unless
            // this is a super-rare case of hundreds of thousands of tracks, which should never happen
            var key = mapSetId + "_" + trackName;
            if (trackSkipingCache.TryGetValue(key, out var ret))
            {
                // got the strongly typed output (true/false)
                return ret;
            }

            ret = false;
            foreach (var o in trackOptions)
            {
                // An option with an empty map set applies to every map set.
                if (!string.IsNullOrEmpty(o.MapSetId) &&
                    o.MapSetId != mapSetId)
                    continue;
                if (o.RegexTrackName == null)
                {
                    // Exact, case-sensitive comparison; an option with a null name never matches
                    // here because trackName is non-null.
                    if (o.TrackName != trackName)
                        continue;
                    // Because global options are sorted first, a matching global option wins over
                    // a map-set-specific one.
                    ret = o.SkipIndexing;
                    break;
                }

                if (o.RegexTrackName.IsMatch(trackName))
                {
                    ret = o.SkipIndexing;
                    break;
                }
            }

            // Past two million entries, results are still computed but no longer stored.
            if (trackSkipingCache.Count < 2000000)     // prevent OutOfMemoryException
            {
                trackSkipingCache[key] = ret;
            }

            return ret;
        }
    }
}
