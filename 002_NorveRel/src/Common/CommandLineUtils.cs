/*
 * Registers three string options on a CommandLineParser that pick a map set, an organism and a
 * track, then reads them back into a TrackSelector. AddTrackSelectorOptions must run on the parser
 * before GetTrackSelector is called. Both methods must get the same prefix, since each builds its
 * option names by prefixing the same constants.
 */
using Qualara.IO;

namespace NorveRel.Common
{
    /// <summary>
    /// Methods for registering track selection options on a <see cref="CommandLineParser"/>
    /// and reading them back as a <see cref="TrackSelector"/>
    /// </summary>
    public static class CommandLineUtils
    {
        public const string MAP_SET_OPTION = "mapset";
        public const string ORGANISM_OPTION = "organism";
        public const string TRACK_OPTION = "track";

        public static void AddTrackSelectorOptions(this CommandLineParser p, string prefix = null)
        {
            // A prefix lets several selectors share one parser. With prefix "src" the options
            // become "srcmapset", "srcorganism" and "srctrack"; null means no prefix.
            prefix = prefix ?? string.Empty;

            // Each option is registered with an empty default, so an omitted option leaves that
            // part of the selector empty, which TrackSelector.IsEmpty and ToString treat as unset.
            p.AddOption(prefix + MAP_SET_OPTION, typeof(string),
                        "uniquely identifies the map set to process by its ACCESSION_NO. If omitted, all map sets will be processed.",
                        string.Empty);
            p.AddOption(prefix + ORGANISM_OPTION, typeof(string),
                        "the organism to process, identified by ORGANISM.NAME. If omitted, all organisms will be processed.",
                        string.Empty);
            p.AddOption(prefix + TRACK_OPTION, typeof(string),
                        "the name of the track to process. If omitted, all tracks will be processed.",
                        string.Empty);
        }

        public static TrackSelector GetTrackSelector(this CommandLineParser p, string prefix = null)
        {
            prefix = prefix ?? string.Empty;

            var organismName = p.GetString(prefix + ORGANISM_OPTION);
            var mapSetAccession = p.GetString(prefix + MAP_SET_OPTION);
            var trackName = p.GetString(prefix + TRACK_OPTION);

            return new TrackSelector(organismName, mapSetAccession, trackName);
        }
    }
}
