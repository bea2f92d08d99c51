/*
 * Maps a configuration file section to a collection of named connection entries, each of which can
 * carry a file storage path. The section's unnamed default collection holds elements named
 * Connection, matched without regard to case and keyed by their Name attribute. Looking up a
 * connection by name is a linear scan over the entries.
 */
using System;
using System.Configuration;
using System.Linq;

namespace NorveRel.Config
{
    public class ConnectionSettingsSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
        public ConnectionCollection Collection
        {
            get { return ((ConnectionCollection) this[""]); }
            set { this[""] = value; }
        }

        /// <summary>
        /// Returns the first entry whose Name equals the argument in a case-sensitive ordinal
        /// comparison, or null when none matches.
        /// </summary>
        public ConnectionElement GetConnectionSettings(string connectionName)
        {
            return Collection.Cast<ConnectionElement>().FirstOrDefault(e => e.Name.Equals(connectionName));
        }

        [ConfigurationCollection(typeof(ConnectionElement),CollectionType=ConfigurationElementCollectionType.BasicMap)]
        public class ConnectionCollection : ConfigurationElementCollection
        {
            public const string ELEMENT_NAME = "Connection";

            public override ConfigurationElementCollectionType CollectionType
            {
                get { return ConfigurationElementCollectionType.BasicMap; }
            }

            /// <summary>
            /// Also accepts "connection" or "CONNECTION"; any other element name is not treated as
            /// an entry.
            /// </summary>
            protected override bool IsElementName(string elementName)
            {
                return elementName.Equals(ELEMENT_NAME,StringComparison.InvariantCultureIgnoreCase);
            }

            protected override ConfigurationElement CreateNewElement()
            {
                return new ConnectionElement();
            }

            /// <summary>
            /// Entries are keyed by Name, so two entries with the same Name share one key. An
            /// element that is not a ConnectionElement, or that has no Name, throws.
            /// </summary>
            protected override object GetElementKey(ConfigurationElement element)
            {
                var ce = element as ConnectionElement;
                var name = (ce != null ? ce.Name : null);
                if (name == null)
                {
                    throw new Exception("failed to get Name from connection collection element");
                }
                return name;
            }
        }

        public class ConnectionElement : ConfigurationElement
        {
            [ConfigurationProperty("Name", IsRequired = true)]
            public string Name
            {
                get { return (String) this["Name"]; }
                set { this["Name"] = value; }
            }

            /// <summary>
            /// Has no setter; the value comes from the nested FileStorage element, whose Path is
            /// required.
            /// </summary>
            [ConfigurationProperty("FileStorage")]
            public FileStorageParameters FileStorage
            {
                get { return (FileStorageParameters) this["FileStorage"]; }
            }
        }

        public class FileStorageParameters : ConfigurationElement
        {
            [ConfigurationProperty("Path",IsRequired=true)]
            public string Path
            {
                get { return (String) this["Path"]; }
                set { this["Path"] = value; }
            }
        }
    }


}
