/*
 * Declares the /search/marker/init endpoint and the dropdown item types its response uses. The
 * response holds three optional lists: organisms keyed by NumId, and map types and marker types
 * keyed by string. The two item classes subclass DropdownItem. They re-expose its Value and Label
 * through typed properties marked as data members, so serializers see Id or Key plus LabelText.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.CommonModels;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Search
{
    [Api("Initializes marker search")]
    [Route("/search/marker/init")]
    [DataContract]
    public class InitMarkerSearch
    {

    }

    [DataContract]
    public class InitMarkerSearchResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// IsRequired = false on all three lists means a response may omit any of them.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<NumIdDropdownItem> Organisms { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public IList<StringDropdownItem> MapTypes { get; set; }

        [DataMember(Order = 4, IsRequired = false)]
        public IList<StringDropdownItem> MarkerTypes { get; set; }
    }

    /// <summary>
    /// Dropdown entry whose value is a NumId, stored in the base class's untyped Value.
    /// </summary>
    [DataContract]
    public class NumIdDropdownItem : DropdownItem
    {
        public NumIdDropdownItem() { }

        public NumIdDropdownItem(string label, NumId id) : base(label, id) { }

        [DataMember(Order = 1, IsRequired = true)]
        public NumId Id
        {
            // NumId is a value type, so this is an unboxing cast. It throws if Value is null or
            // holds any other type.
            get => (NumId)Value;
            set => Value = value;
        }

        /// <summary>
        /// Mirrors the base Label as a serializable member so the text travels with the id.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public string LabelText
        {
            get => Label;
            set => Label = value;
        }
    }

    /// <summary>
    /// Dropdown entry whose value is a string key.
    /// </summary>
    [DataContract]
    public class StringDropdownItem : DropdownItem
    {
        public StringDropdownItem() { }

        public StringDropdownItem(string label, string key) : base(label, key) { }

        [DataMember(Order = 1, IsRequired = true)]
        public string Key
        {
            // A null Value passes through as null. A non-string value throws InvalidCastException.
            get => (string)Value;
            set => Value = value;
        }

        [DataMember(Order = 2, IsRequired = false)]
        public string LabelText
        {
            get => Label;
            set => Label = value;
        }
    }
}
