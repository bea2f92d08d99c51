/*
 * Configuration collection whose child tags are named "Filesystem" or "AmazonS3", either case,
 * rather than one fixed tag. The tag name sets each element's storage type.
 */
using System;
using System.Configuration;

namespace NorveRel.Storage
{
    [ConfigurationCollection(typeof(StorageMappingElement), CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class StorageMappingCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        /// <summary>
        /// With IsElementName overridden, this empty name is not used to recognise child tags.
        /// </summary>
        protected override string ElementName => string.Empty;

        protected override bool IsElementName(string elementName)
        {
            return elementName.Equals("Filesystem", StringComparison.InvariantCultureIgnoreCase)
                || elementName.Equals("AmazonS3", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new StorageMappingElement();
        }

        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            if (elementName.Equals("Filesystem", StringComparison.InvariantCultureIgnoreCase))
                return new StorageMappingElement { SequenceType = StorageType.Filesystem };
            if (elementName.Equals("AmazonS3", StringComparison.InvariantCultureIgnoreCase))
                return new StorageMappingElement { SequenceType = StorageType.AmazonS3 };
            // Reached only for names IsElementName would not accept; the element keeps the default
            // StorageType.
            return new StorageMappingElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Each element serves as its own key.
            return element;
        }
    }
}
