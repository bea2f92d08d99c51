/*
 * Builds the NCBI BLAST resource configuration from the application config section and serves
 * per-program, per-speed parameter strings from it. The static ReadAppConfig(file, group) reads
 * the section, converts each program's parameter block with ConvertParameters, and adds the
 * resulting config to a connection group. An instance does not read the section itself. It loads
 * its config lazily, through the ConnectionGroupManager given to the constructor, on first access
 * to Config. IsBlastProgramPresent and GetBlastParameters both go through
 * GetBlastProgramParametersDictionary, which yields null when the config, its Parameters map or
 * the program's entry is absent.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using NorveRel.Config;
using Qualara.Common;
using JetBrains.Annotations;
namespace NorveRel.Blast
{
    [AppConfig]
    public class BlastConfigLoader
    {
        private readonly ConnectionGroupManager connectionGroupManager;

        /// <summary>
        /// Guards the one-time load in Config. It is set before LoadConfig runs, so loading is
        /// attempted at most once per instance, even when it yields null.
        /// </summary>
        private bool configRead;
        private BlastResourceConfig _config;
        private readonly object readSync = new object();

        private const string CONFIG_SECTION_PATH = "BlastSettings/NcbiBlast";

        /// <summary>
        /// Gets BLAST configuration
        /// </summary>
        public BlastResourceConfig Config
        {
            get
            {
                // The outer check skips the lock once loading has been done. The inner check stops
                // a thread that waited on the lock from loading a second time.
                if (!configRead)
                    lock (readSync)
                        if (!configRead)
                        {
                            configRead = true;
                            _config = LoadConfig(connectionGroupManager);
                        }
                return _config;
            }
        }

        /// <summary>
        /// With no manager, LoadConfig returns null, so Config is null and every lookup below
        /// reports no program and null parameters.
        /// </summary>
        public BlastConfigLoader(ConnectionGroupManager cgm = null)
        {
            connectionGroupManager = cgm;
        }
        
        public bool IsBlastProgramPresent(BlastProgram blastProgram)
        {
            var parms = GetBlastProgramParametersDictionary(blastProgram);
            // A program counts as present only if its dictionary exists and holds at least one
            // speed setting. ConvertParameters drops blank values, so a program section whose
            // entries are all blank reads as absent.
            return parms != null && parms.Count > 0;
        }

        public string GetBlastParameters(SpeedSensitivity speedSensitivity, BlastProgram blastProgram)
        {
            var blastProgramParameters = GetBlastProgramParametersDictionary(blastProgram);
            if (blastProgramParameters != null)
                return blastProgramParameters.TryGetValue(speedSensitivity, out string v) ? v : string.Empty;
            return null;
        }

        private IDictionary<SpeedSensitivity, string> GetBlastProgramParametersDictionary(BlastProgram blastProgram)
        {
            if (Config == null)
                return null;
            try 
            {
                if (Config.Parameters == null)
                    return null;
                // A missing program key leaves the out variable null, and that null is returned as
                // is.
                Config.Parameters.TryGetValue(blastProgram, out IDictionary<SpeedSensitivity, string> blastProgramParameters);
                return blastProgramParameters;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error reading BLAST parameters: {0}\n{1}", 
                    ex.FullMessage(),
                    ex.FullStackTrace().FilterStackTrace());
                return null;
            }
        }

        private BlastResourceConfig LoadConfig(ConnectionGroupManager cgm)
        {
            // A null manager gives a null config rather than an exception.
            return cgm?.Get<BlastResourceConfig>(true);
        }

        /// <summary>
        /// Returns null for a missing section, and that null is stored as the program's value in
        /// Parameters. Otherwise it maps each SpeedSensitivity value that has a non-empty setting
        /// to its sanitized string.
        /// </summary>
        private static IDictionary<SpeedSensitivity, string> ConvertParameters(BlastParameters paramsSection)
        {
            if (paramsSection == null)
                return null;
            var dict = new Dictionary<SpeedSensitivity, string>();
            foreach (SpeedSensitivity ss in Enum.GetValues(typeof(SpeedSensitivity)))
            {
                var v = paramsSection[ss];
                if (!string.IsNullOrEmpty(v))
                    dict[ss] = BlastUtils.SanitizeBlastParameters(v);
            }
            return dict;
        }

        /// <summary>
        /// Returns null when the BlastSettings/NcbiBlast section is absent or is not a
        /// BlastConfigSection. The flavor is fixed to NcbiBlast and also supplies the Name.
        /// </summary>
        private static BlastResourceConfig ReadAppConfig()
        {
            var flavor = BlastFlavor.NcbiBlast;
            var section = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as BlastConfigSection;
            if (section == null)
                return null;
            var blastConfig = new BlastResourceConfig
            {
                Name = flavor.ToString(),
                Flavor = flavor,
                Description = "Realtime BLAST",
                BlastUrl = section.BlastURL,
                ReadOnly = true,
                BlastDbFolder = QualaraUtil.ExpandTokensInFileName(section.BlastDbFolder),
                Parameters = new Dictionary<BlastProgram, IDictionary<SpeedSensitivity, string>>
                {
                    {BlastProgram.BlastN, ConvertParameters(section.BlastN)},
                    {BlastProgram.BlastP, ConvertParameters(section.BlastP)},
                    {BlastProgram.BlastX, ConvertParameters(section.BlastX)},
                    {BlastProgram.TBlastN, ConvertParameters(section.TBlastN)}
                },
                IsPlusVersion = section.IsPlusVersion,
                ProgramDirectory = QualaraUtil.ExpandTokensInFileName(section.ProgramDirectory),
                TempDirectory = QualaraUtil.ExpandTokensInFileName(section.TempDirectory),
                UseNewBlastForm = true,
                MultipleSubjects = section.MultipleSubjects,
                WebApiUrl = section.WebApiUrl,
                LengthWarning = section.LengthWarning,
                MaxMapsInTree = section.MaxMapsInTree,
                NumThreads = section.NumThreads
            };

            if (!string.IsNullOrEmpty(blastConfig.TempDirectory) && !System.IO.Directory.Exists(blastConfig.TempDirectory))
                // create temp folder if not exists
                System.IO.Directory.CreateDirectory(blastConfig.TempDirectory);

            var fileSize = section.MaxFileSize;
            if (!string.IsNullOrEmpty(fileSize))
            {
                blastConfig.MaxFileSizeBytes = QualaraUtil.BytesFromShortNumberString(fileSize);
            }
            // Zero or negative timeouts leave TimeoutMillis untouched. For example, 5 minutes
            // becomes 300000 ms, and the result is cast to int.
            if (section.TimeoutMinutes > 0)
            {
                blastConfig.TimeoutMillis = (int)TimeSpan.FromMinutes(section.TimeoutMinutes).TotalMilliseconds;
            }

            return blastConfig;
        }

        [AppConfig]
        [UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            // Returns false without touching the group when no section exists; otherwise it
            // appends the config to group.Connections.
            var rc = ReadAppConfig();
            if (rc == null) return false;
            group.Connections.Add(rc);
            return true;
        }
    }
}
