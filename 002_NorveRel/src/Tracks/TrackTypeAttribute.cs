/*
 * Attribute that tags a class, enum, field or interface with one or more track types, optionally
 * naming a model class; it can appear once per target and is inherited.
 */
using System;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Tracks
{
    [AttributeUsage(
        validOn: AttributeTargets.Class |
                 AttributeTargets.Enum |
                 AttributeTargets.Field |
                 AttributeTargets.Interface,
        AllowMultiple = false,
        Inherited = true)]
    public class TrackTypeAttribute : Attribute
    {
        public TrackType[] TrackTypes { get; private set; }
        public Type ModelClass { get; set; }
        
        /// <summary>
        /// With no arguments TrackTypes is an empty array; ModelClass is set as a named argument.
        /// </summary>
        public TrackTypeAttribute(params TrackType[] trackTypes)
        {
            TrackTypes = trackTypes;
            ModelClass = null;
        }
    }
}
