/*
 * A header tag-value block exposing the format-version and remark tags as properties, read through
 * GetTagValueOrNull.
 */
using System.Collections.Generic;

namespace Qualara.Obo
{
    public class HeaderRecord : TagValueContainer
    {
        public HeaderRecord()
        {
        }

        public HeaderRecord(IEnumerable<TagValuePair> pairs) : base(pairs)
        {
        }

        public string FormatVersion => GetTagValueOrNull("format-version");

        public string Remark => GetTagValueOrNull("remark");
    }
}
