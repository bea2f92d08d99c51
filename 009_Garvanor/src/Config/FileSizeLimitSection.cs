/*
 * Describes file size limits read from a configuration section: whether the check is enabled,
 * whether large files are blocked, a general local limit, and per-extension local limits. The
 * limits are kept here as raw strings, so any parsing or unit handling happens in the code that
 * reads the section. Per-extension entries form a collection keyed by the extension text, and each
 * entry is created as an ExtensionElement.
 */
using System.Configuration;

namespace Garvanor.Config
{
    public class FileSizeLimitSection : ConfigurationSection
    {
        [ConfigurationProperty("Enabled")]
        public bool Enabled
        {
            get => (bool)this["Enabled"];
            set => this["Enabled"] = value;
        }

        [ConfigurationProperty("BlockLargeFiles")]
        public bool BlockLargeFiles
        {
            get => (bool)this["BlockLargeFiles"];
            set => this["BlockLargeFiles"] = value;
        }

        [ConfigurationProperty("GeneralLocalLimit")]
        public string GeneralLocalLimit
        {
            get => (string)this["GeneralLocalLimit"];
            set => this["GeneralLocalLimit"] = value;
        }

        [ConfigurationProperty("Extensions")]
        public ExtensionsCollection Extensions
        {
            get => (ExtensionsCollection)this["Extensions"];
            set => this["Extensions"] = value;
        }
    }

    [ConfigurationCollection(typeof(ExtensionElement), AddItemName = "Extension",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ExtensionsCollection : ConfigurationElementCollection
    {
        private const string ELEMENT_NAME = "Extension";

        public ExtensionsCollection() { }

        public ExtensionsCollection([JetBrains.Annotations.NotNull] System.Collections.IComparer comparer) : base(comparer) { }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ExtensionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Each entry is keyed by its Extension string exactly as written in the file; no
            // normalisation happens here.
            return ((ExtensionElement)element).Extension;
        }

        public ExtensionElement this[int idx]
        {
            get => (ExtensionElement)BaseGet(idx);
            // Replaces the element at idx by removing the existing one and inserting the new value
            // at the same position, which keeps the other entries in order.
            set
            {
                if (BaseGet(idx) != null)
                {
                    BaseRemoveAt(idx);
                }
                BaseAdd(idx, value);
            }
        }

        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;
        protected override string ElementName => ELEMENT_NAME;
    }

    public class ExtensionElement : ConfigurationElement
    {
        /// <summary>
        /// Both attributes are required. An Extension entry that lacks either one makes the
        /// configuration system reject the section when it is loaded.
        /// </summary>
        [ConfigurationProperty("Extension", IsRequired = true)]
        public string Extension
        {
            get => (string)this["Extension"];
            set => this["Extension"] = value;
        }

        [ConfigurationProperty("LocalLimit", IsRequired = true)]
        public string LocalLimit
        {
            get => (string)this["LocalLimit"];
            set => this["LocalLimit"] = value;
        }
    }
}
