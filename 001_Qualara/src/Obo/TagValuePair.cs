/*
 * One parsed tag:value line and its optional trailing name=value modifiers.
 */
using System.Collections.Generic;

namespace Qualara.Obo
{
    public class TagValuePair
    {
        public string Tag;
        public string Value;
        public IList<KeyValuePair<string, string>> TrailingModifiers;
    }
}
