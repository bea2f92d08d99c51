/*
 * Declares a configuration section with a qualifier name, a keyed list of quality values and a
 * flag for showing track quality marks by default, all read through the standard
 * System.Configuration property bag. Entries in the values list are created as
 * AnnotationQualityValueElement and keyed by their Value, so they can be found either by that key
 * or by position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using Qualara.Exceptions;
using JetBrains.Annotations;

namespace Garvanor.Config
{
    public class AnnotationQualitySection : ConfigurationSection
    {
        [ConfigurationProperty("QualifierName")]
        public string QualifierName { get => (string) this["QualifierName"];
            set => this["QualifierName"] = value; }

        [ConfigurationProperty("Values")]
        public AnnotationQualityValuesCollection Values { get => (AnnotationQualityValuesCollection) this["Values"];
            set => this["Values"] = value; }

        [ConfigurationProperty("ShowTrackQualityMarksByDefault")]
        public bool ShowTrackQualityMarksByDefault{get => (bool) this["ShowTrackQualityMarksByDefault"];
            set => this["ShowTrackQualityMarksByDefault"] = value;
        }
    }

    [ConfigurationCollection(typeof(ExtensionElement), AddItemName = "Value",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class AnnotationQualityValuesCollection : ConfigurationElementCollection
    {
        private const string ELEMENT_NAME = "Value";

        public AnnotationQualityValuesCollection()
        {
        }

        public AnnotationQualityValuesCollection([NotNull] IComparer comparer) : base(comparer)
        {
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new AnnotationQualityValueElement();
        }

        /// <summary>
        /// Entries are identified by their Value. The cast assumes every element in the collection
        /// was built by CreateNewElement.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((AnnotationQualityValueElement) element).Value;
        }

        /// <summary>
        /// Setting an index replaces the entry at that position: the existing element at idx is
        /// removed first, then the new one is inserted at the same position, so the other entries
        /// keep their order.
        /// </summary>
        public AnnotationQualityValueElement this[int idx]
        {
            get => (AnnotationQualityValueElement) BaseGet(idx);
            set
            {
                if (BaseGet(idx) != null)
                {
                    BaseRemoveAt(idx);
                }

                BaseAdd(idx, value);
            }
        }


        /// <summary>
        /// BasicMap, matching the attribute, means entries are written in the file as elements
        /// named by ElementName, not through add/remove/clear directives.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get => ConfigurationElementCollectionType.BasicMap;
        }

        protected override string ElementName
        {
            get => ELEMENT_NAME;
        }
    }
}
