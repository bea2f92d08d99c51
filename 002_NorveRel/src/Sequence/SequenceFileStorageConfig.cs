/*
 * Maps the SequenceFileStorageOptions application-config section onto typed classes and turns it
 * into a storage resource configuration. The section holds a RootPaths collection whose RootPath
 * elements each carry a required Prefix and ReplaceWith. The loader copies them into
 * RootPathReplacement objects and adds one SequenceFileStorageResourceConfig, named after the
 * section, to the group's connections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

using NorveRel.Config;

namespace NorveRel.Sequence
{

    public class SequenceFileStorageOptionsSection : ConfigurationSection
    {
        [ConfigurationProperty("RootPaths", IsDefaultCollection = false)]
        public RootPathCollection RootPaths
        {
            get
            {
                return (RootPathCollection)base["RootPaths"];
            }
            set
            {
                base["RootPaths"] = value;
            }
        }
    }

    /// <summary>
    /// With BasicMap and the element name RootPath, entries are written directly as RootPath
    /// elements inside RootPaths rather than through add, remove or clear tags.
    /// </summary>
    [ConfigurationCollection(typeof(RootPathElement),
        AddItemName = "RootPath",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class RootPathCollection : ConfigurationElementCollection
    {
        private const string ELEMENT_NAME = "RootPath";

        public RootPathCollection() { }
        public RootPathCollection([NotNull] IComparer comparer) : base(comparer) { }

        protected override ConfigurationElement CreateNewElement()
        {
            return new RootPathElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Elements are keyed by Prefix, so the collection treats Prefix as the identity of an
            // entry.
            return ((RootPathElement)element).Prefix;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return ELEMENT_NAME;
            }
        }

        public RootPathElement this[int idx]
        {
            get { return (RootPathElement)BaseGet(idx); }
            set
            {
                // The setter replaces: it removes any element at that position and inserts the new
                // one at the same index.
                if (BaseGet(idx) != null)
                {
                    BaseRemoveAt(idx);
                }
                this.BaseAdd(idx, value);
            }
        }
    }

    public class RootPathElement : ConfigurationElement
    {
        [ConfigurationProperty("Prefix", IsRequired = true)]
        public string Prefix
        {
            get
            {
                return (string)base["Prefix"];
            }
            set
            {
                base["Prefix"] = value;
            }
        }

        [ConfigurationProperty("ReplaceWith", IsRequired = true)]
        public string ReplaceWith
        {
            get
            {
                return (string)base["ReplaceWith"];
            }
            set
            {
                base["ReplaceWith"] = value;
            }
        }
    }

    [AppConfig, UsedImplicitly]
    public class SequenceFileStorageOptionsConfogLoader
    {
        private const string CONFIG_SECTION_PATH = "SequenceFileStorageOptions";

        [AppConfig, UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            // GetSection returns null when the section is absent or of another type; the section
            // must also be declared in the config's configSections with this class for it to be
            // built.
            var sec = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as SequenceFileStorageOptionsSection;
            if (sec != null)
            {
                var rootPaths = sec.RootPaths;
                if (rootPaths != null)
                {
                    var paths = new List<RootPathReplacement>();
                    // Elements are copied in index order, so the replacements keep the order they
                    // have in the config file.
                    for (int i = 0; i < rootPaths.Count; i++)
                    {
                        var el = rootPaths[i];
                        paths.Add(new RootPathReplacement { Prefix = el.Prefix, ReplaceWith = el.ReplaceWith});
                    }

                    group.Connections.Add(new SequenceFileStorageResourceConfig
                    {
                        Name = CONFIG_SECTION_PATH,
                        RootPaths = paths
                    });

                    // Returns true only when a configuration was added; false means nothing was
                    // added to the group.
                    return true;
                }
            }

            return false;
        }
    }
}
