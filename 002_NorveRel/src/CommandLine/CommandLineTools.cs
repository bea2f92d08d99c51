/*
 * Holds shared command-line tool contracts: a Required text property, a yes-or-no confirmation
 * prompt, and the reserved parameters tools accept. Each reserved parameter carries a
 * ToolParameter attribute with an option prototype and help text. A prototype lists alias names
 * separated by '|', and one ending in '=' expects a value. For example, 'd|destination=' takes a
 * directory, while 'v|verbose' is a bare switch.
 */
using System;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.CommandLine {
    internal interface ISupportsRequired {
        string Required { get; set; }
    }

    /// <summary>
    /// Asks the given question and returns the yes or no answer as a bool; the question must not be
    /// null.
    /// </summary>
    public interface IUserConfirmation {
        bool GetUserConfirmation([NotNull]string question);
    }

    public enum ToolReservedParameters {
        [ToolParameter("h|?|help", "Show this message, display sample json and exit")]
        Help,

        [ToolParameter("v|verbose", "Verbose mode")]
        Verbose,

        [ToolParameter("t|test", "Test mode, doesn't write anything to the database")]
        Test,

        [ToolParameter("D|debug", "Debug mode, prints stack trace of exceptions (and optionally most detailed info)")]
        Debug,

        [ToolParameter("f|forceYes", "Answer 'Yes' to all console inputs")]
        ForceYes,

        /// <summary>
        /// Per its help text, this falls back to 'config.json' when the option is omitted.
        /// </summary>
        [ToolParameter("json=", "Path to JSON config file, from which we can parse the tool input parameters. By default, uses 'config.json'. Use -h to see the format of json file")]
        JsonConfigFilePath,
        
        [ToolParameter("file=", "Input file")]
        InputFile,

        [ToolParameter("d|destination=", "Destination directory (Required)")]
        DestinationDirectory,

        [ToolParameter("s|connection=", "Connection name, listed among connections in config")]
        DbConnection,
        
        /// <summary>
        /// Accepts either an organism name or an id; leaving it out means every organism is
        /// processed.
        /// </summary>
        [ToolParameter("o|organism=", "Organism to process, identified by ORGANISM.NAME or just id. If omitted, all organisms will be processed")]
        Organism,

        [ToolParameter("M|mapset=", "Map set, accession or id, to process")]
        MapSet,

        [ToolParameter("track=", "Track name to process")]
        Track,

        [ToolParameter("q|qualifiers=", "List of qualifiers, separated by ','")]
        Qualifiers,

        /// <summary>
        /// Type and UpdateMode carry empty help text, so help output shows no description for them.
        /// </summary>
        [ToolParameter("T|type=", "")]
        Type,

        [ToolParameter("u|update", "")]
        UpdateMode,
    }
}
