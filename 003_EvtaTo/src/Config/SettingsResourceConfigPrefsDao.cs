/*
 * Persists resource configuration preferences as one UTF-8 line and parses that line back. The
 * text holds the selected group name, then one "||"-prefixed segment per group. Each segment is
 * either empty or "group::res1--res2", listing only the resources switched off in that group, so
 * enabled resources are implied by their absence. For example, selected group "Main" with group
 * "G" whose resources a and c are disabled and b is enabled becomes "Main||G::a--c". Parsing that
 * gives SelectedGroupName "Main" and group G with disabled entries a and c. LoadPrefs and
 * SavePrefs wrap the two string conversions in stream readers and writers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NorveRel.Config;

namespace EvtaTo.Config
{
    public class SettingsResourceConfigPrefsDao : IResourceConfigPrefsDao
    {
        private static readonly string SEPARATOR = "||";
        private static readonly string[] SEPARATOR_LIST = new string[] { SEPARATOR }; 

        private static readonly string GROUP_NAME_SEPARATOR = "::";
        private static readonly string RES_NAME_SEPARATOR = "--";
        private static readonly string[] RES_NAME_SEPARATOR_LIST = new string[] { RES_NAME_SEPARATOR };

        public ResourceConfigPrefs LoadPrefs(Stream inputStream)
        {
            // leaveOpen is true, so the caller keeps ownership of the stream and it stays usable
            // after loading; a byte order mark, if present, overrides UTF-8.
            using (var sr = new StreamReader(inputStream, Encoding.UTF8, true, 1024, true))
            {
                var str = sr.ReadToEnd();
                return StringToPrefs(str);
            }
        }

        public void SavePrefs(Stream outputStream, ResourceConfigPrefs prefs)
        {
            var str = PrefsToString(prefs);
            // The writer also leaves the caller's stream open.
            using (var sw = new StreamWriter(outputStream, Encoding.UTF8, 1024, true))
            {
                sw.Write(str);
                sw.Flush();
            }
        }

        public string PrefsToString(ResourceConfigPrefs prefs)
        {
            // A null prefs object saves as an empty string, which StringToPrefs turns back into
            // null.
            if (prefs == null) return string.Empty;

            StringBuilder sb = new StringBuilder();
            if (prefs.SelectedGroupName != null)
            {
                sb.Append(prefs.SelectedGroupName);
            }

            // Find all group resources that were explicitly unchecked
            if (prefs.GroupPreferences != null)
            {
                foreach (var kvpGroup in prefs.GroupPreferences)
                {
                    // The separator is written for every group, even one that is skipped or has
                    // nothing disabled, so empty segments such as "Main||||G::a" can appear;
                    // parsing drops them.
                    sb.Append(SEPARATOR);
                    var resPrefs = kvpGroup.Value.ResourceConfigPrefs;
                    if (resPrefs == null)
                    {
                        continue;
                    }
                    // Groups whose resources are all enabled contribute only their separator,
                    // because only disabled resources are recorded.
                    if (resPrefs.Values.Any(r => !r.Enabled))
                    {
                        // Found at least one unchecked resource: write out the group name
                        sb.Append(kvpGroup.Key);
                        sb.Append(GROUP_NAME_SEPARATOR);

                        bool firstResource = true;
                        foreach (var kvp in resPrefs.Where(kvp2 => !kvp2.Value.Enabled))
                        {
                            // Write out all unchecked resource names
                            if (firstResource) firstResource = false;
                            else sb.Append(RES_NAME_SEPARATOR);

                            sb.Append(kvp.Key);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        public ResourceConfigPrefs StringToPrefs(string str)
        {
            // Null or empty input yields null rather than an empty prefs object.
            if (string.IsNullOrEmpty(str)) return null;

            ResourceConfigPrefs result = new ResourceConfigPrefs();
            // Removing empty entries discards the blank segments left by groups that wrote only a
            // separator.
            var tokens = str.Split(SEPARATOR_LIST, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                return result;
            }

            // The first token is the selected group, unless the string starts with the separator,
            // which means no group name was written and every token is a group token.
            bool hasSelectedGroup = !str.StartsWith(SEPARATOR, StringComparison.Ordinal);
            // Without a selected group, "||G::a" gives tokens ["G::a"] and parsing starts at index
            // 0.
            result.SelectedGroupName = hasSelectedGroup ? tokens[0] : null;
            for (int index = hasSelectedGroup ? 1 : 0; index < tokens.Length; index++)
            {
                var token = tokens[index];
                var pos = token.IndexOf(GROUP_NAME_SEPARATOR, StringComparison.InvariantCultureIgnoreCase);
                if (pos != -1)
                {
                    // Found (at least one) group with some unchecked connections
                    var groupName = token.Substring(0, pos);
                    // A segment such as "::a" with no group name is ignored.
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        var resNamesStr = token.Substring(pos + GROUP_NAME_SEPARATOR.Length);
                        if (!string.IsNullOrEmpty(resNamesStr))
                        {
                            // Found at least one unchecked connection in the group
                            Dictionary<string, ResourcePref> resourcePrefs = new Dictionary<string, ResourcePref>();
                            // Repeated resource names collapse into one dictionary entry because
                            // later ones overwrite earlier ones.
                            var resNames = resNamesStr.Split(RES_NAME_SEPARATOR_LIST, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var resName in resNames)
                            {
                                resourcePrefs[resName] = new ResourcePref { Name = resName, Enabled = false };
                            }
                            if (resourcePrefs.Count > 0)
                            {
                                result.GroupPreferences[groupName] = new ResourceGroupPref { Name = groupName, ResourceConfigPrefs = resourcePrefs };
                            }

                        }
                    }
                }

            }
            return result;
        }
    }
}
