/*
 * Holds settings for a resource with the type code "Blast", extending the shared resource settings
 * with database, program and temp folders, per-program parameter tables and an optional web API
 * endpoint. The constructor sets defaults, and a few derived properties read other fields instead
 * of storing their own values.
 */
using System;
using System.Collections.Generic;
using Qualara.Config;
using NorveRel.Blast;

namespace NorveRel.Config {

    [TypeCode("Blast")]
    public class BlastResourceConfig : ResourceConfigImpl, IWebResourceConfig {
        public const int DEFAULT_MAX_MAPS_IN_TREE = 100;

        [Obsolete("new blast form/parser doesn't use this")]
        public string BlastUrl { get; set; }

        [Obsolete("Now always using NCBI flavor")]
        public BlastFlavor Flavor { get; set; }

        public string BlastDbFolder { get; set; }
        public string ProgramDirectory { get; set; }
        public string TempDirectory { get; set; }
        [Obsolete("new blast form/parser doesn't use this")]
        public bool IsPlusVersion { get; set; }

        public IDictionary<BlastProgram, IDictionary<SpeedSensitivity, string>> Parameters { get; set; }

        [Obsolete("It's now 'old' form. New blast form/parser doesn't use this")]
        public bool UseNewBlastForm { get; set; }
        
        public bool MultipleSubjects { get; set; }
        public string WebApiUrl { get; set; }
        public string LengthWarning { get; set; }

        /// <summary>
        /// Setting zero or a negative value falls back to the default, so 0 or -5 yields 100, while
        /// 250 stays 250.
        /// </summary>
        private int _maxMapsInTree = DEFAULT_MAX_MAPS_IN_TREE;
        public int MaxMapsInTree
        {
            get { return _maxMapsInTree;}
            set { _maxMapsInTree = value <= 0 ? DEFAULT_MAX_MAPS_IN_TREE : value; }
        }

        public int NumThreads { get; set; }

        /// <summary>
        /// True whenever WebApiUrl is a non-empty string; no separate flag is stored.
        /// </summary>
        public bool UseDedicatedWebApi
        {
            get { return !string.IsNullOrEmpty(WebApiUrl); }
        }

        public long MaxFileSizeBytes { get; set; }

        /// <summary>
        /// Exposes WebApiUrl through the web resource interface; it has no setter, so it changes
        /// only with WebApiUrl.
        /// </summary>
        public string Url
        {
            get { return WebApiUrl; }
        }

        public bool UseWindowsAuthentication { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public BlastResourceConfig() {
            Flavor = BlastFlavor.NcbiBlast;
            UseNewBlastForm = true;
            ReadOnly = true;
            IsPlusVersion = false;
            MultipleSubjects = false;
            // Replaces the 900000 ms default set by the base constructor with 0.
            TimeoutMillis = 0;
            MaxFileSizeBytes = 0L;
            NumThreads = 4;
        }
    }
}
