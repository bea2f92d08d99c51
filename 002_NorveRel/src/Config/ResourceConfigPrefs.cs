using System.Collections.Generic;
using Qualara.Collections.Generic;
using System;

namespace NorveRel.Config
{
    /// <summary>
    /// The resource config preferences file is saved as JSON, because an XML
    /// deserializer has trouble with interface types in the configurations, and it's just more
    /// convenient to use the Utf8Json to serialize.
    /// </summary>
    public class ResourceConfigPrefs : ICloneable
    {
        // This is a dictionary of resource group names to preferences
        public IDictionary<string, ResourceGroupPref> GroupPreferences;

        // this is the name of the selected group
        public string SelectedGroupName { get; set; }

        /// <summary>
        /// A new instance always starts with an empty group map, so lookups find nothing instead of
        /// failing; only a deserialized or cloned instance can hold a null map.
        /// </summary>
        public ResourceConfigPrefs()
        {
            GroupPreferences = new Dictionary<string, ResourceGroupPref>();
        }

        /// <summary>
        /// Get a resource group for a given name from the preferences
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public ResourceGroupPref GetGroup(string groupName)
        {
            ResourceGroupPref prefs;

            // The map can be null after deserialization or cloning, and a missing group is
            // reported as null rather than an exception.
            if (GroupPreferences == null) return null;
            return GroupPreferences.TryGetValue(groupName, out prefs) ? prefs : null;
        }

        public object Clone()
        {
            // This stays null when the source map is null, so a clone keeps that state instead of
            // gaining an empty map.
            IDictionary<string, ResourceGroupPref> preferences = null;
            if (GroupPreferences != null)
            {
                preferences = new Dictionary<string, ResourceGroupPref>(GroupPreferences.Count);
                foreach (KeyValuePair<string, ResourceGroupPref> kv in GroupPreferences)
                {
                    // Each group is cloned so that edits to the copy do not reach this instance's
                    // group or resource preferences.
                    preferences.Add(kv.Key, (ResourceGroupPref)kv.Value.Clone());
                }
            }
            return new ResourceConfigPrefs() { SelectedGroupName = SelectedGroupName, GroupPreferences = preferences };
        }

        /// <summary>
        /// Set the enabled flag for a database in a given group.   If the database can't be found,
        /// it is added silently.
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="resourceName"></param>
        /// <param name="enabled"></param>
        public void SetEnabled(string groupName, string resourceName, bool enabled)
        {
            ResourceGroupPref groupPrefs = null;
            if (GroupPreferences == null)
            {
                // A null map is rebuilt as an ArrayListDictionary rather than the Dictionary the
                // constructor uses.
                GroupPreferences = new ArrayListDictionary<string, ResourceGroupPref>();
            }
            else if (!GroupPreferences.TryGetValue(groupName, out groupPrefs))
            {
                // not found, groupPrefs will remain as null
            }

            if (groupPrefs == null)
            {
                // A group created here to hold the resource is always enabled, whatever value is
                // passed for the resource.
                groupPrefs = new ResourceGroupPref { Name = groupName, Enabled = true };
                GroupPreferences[groupName] = groupPrefs;
            }
            ResourcePref resourcePrefs = null;

            if (groupPrefs.ResourceConfigPrefs == null)
            {
                groupPrefs.ResourceConfigPrefs = new ArrayListDictionary<string, ResourcePref>();
            }
            else if (!groupPrefs.ResourceConfigPrefs.TryGetValue(resourceName, out resourcePrefs))
            {
                // not found, resourcePrefs will remain as null
            }

            // Calling this again for the same group and resource updates the existing entry and
            // never adds a duplicate.
            if (resourcePrefs == null)
            {
                resourcePrefs = new ResourcePref { Name = resourceName, Enabled = enabled };
                groupPrefs.ResourceConfigPrefs[resourceName] = resourcePrefs;
            }
            else
            {
                resourcePrefs.Enabled = enabled;
            }
        }

        /// <summary>
        /// Null means no preference is stored for this group or resource, which is different from
        /// an explicit false.
        /// </summary>
        public bool? GetEnabled(string groupName, string connName)
        {
            ResourceGroupPref groupPrefs;
            if (GroupPreferences == null || !GroupPreferences.TryGetValue(groupName, out groupPrefs))
            {
                return null;
            }
            ResourcePref connPrefs;
            if (groupPrefs.ResourceConfigPrefs == null || !groupPrefs.ResourceConfigPrefs.TryGetValue(connName, out connPrefs))
            {
                return null;
            }
            return connPrefs.Enabled;
        }
    }

    /// <summary>
    /// This provides the serializable configuration for connections in a group
    /// </summary>
    public class ResourcePref : ICloneable
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }

        public ResourcePollResult LastPollResult { get; set; }

        public object Clone()
        {
            // This is a shallow copy, so the clone shares the same LastPollResult object as the
            // original.
            return MemberwiseClone();
        }

        public ResourcePref()
        {
            // Every new preference starts with an Unknown poll status, and long.MaxValue stands in
            // that record until a real poll replaces it.
            LastPollResult = new ResourcePollResult(ResourcePollResult.Status.Unknown, null, long.MaxValue, null);
        }
    }

    /// <summary>
    /// This provides the serializable/configural preference information for a resource group
    /// </summary>
    public class ResourceGroupPref : ICloneable
    {
        public string Name;
        public bool Enabled { get; set; }
        public IDictionary<string, ResourcePref> ResourceConfigPrefs { get; set; }

        public ResourceGroupPref()
        {
            this.ResourceConfigPrefs = new Dictionary<string, ResourcePref>();
        }

        public object Clone()
        {
            // MemberwiseClone copies Name and Enabled; the resource map is then rebuilt so that
            // the clone does not share it.
            ResourceGroupPref clone = (ResourceGroupPref)this.MemberwiseClone();
            if (this.ResourceConfigPrefs != null)
            {
                // A null resource map stays null in the clone, because the shallow copy already
                // holds that null.
                clone.ResourceConfigPrefs = new Dictionary<string, ResourcePref>(this.ResourceConfigPrefs.Count);
                foreach (var kv in this.ResourceConfigPrefs)
                {
                    clone.ResourceConfigPrefs.Add(kv.Key, (ResourcePref)kv.Value.Clone());
                }
            }
            return clone;
        }
    }
}
