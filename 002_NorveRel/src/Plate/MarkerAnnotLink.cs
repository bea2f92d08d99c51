/*
 * Links a marker to an annotation with a log p-value; instances sort by LogPvalue ascending,
 * ignoring both ids.
 */
using System;
using Qualara.Cache.Object;
using Qualara.Db;
using NorveRel;
using Qualara.IO;
using NorveRel.CommonModels;


namespace NorveRel.Plate
{
    public struct MarkerAnnotLink : IComparable<MarkerAnnotLink>
    {
        public NumId MarkerId;
        public NumId AnnotId;
        public double LogPvalue;

        public int CompareTo(MarkerAnnotLink other)
        {
            return LogPvalue.CompareTo(other.LogPvalue);
        }
    }
}
