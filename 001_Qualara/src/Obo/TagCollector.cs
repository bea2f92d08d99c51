/*
 * Receives the base parser's events, buffers the current section's tag:value pairs and forwards
 * each event to the OntologyOboParser in Parser, which must be set before parsing. The header's
 * pairs go out as one list at EndHeader, and the list is cleared after each header and stanza.
 */
using System.Collections.Generic;

namespace Qualara.Obo
{
    public class TagCollector : IOboParseHandler
    {
        internal OntologyOboParser Parser { get; set; }
        private readonly IList<TagValuePair> pairs;

        public TagCollector()
        {
            pairs = new List<TagValuePair>();
        }

        public void GotTagValuePair(TagValuePair pair)
        {
            pairs.Add(pair);
            Parser.GotTagValuePair(pair);
        }

        public void BeginHeader()
        {
        }

        public void EndHeader()
        {
            Parser.ParseHeader(pairs);
            pairs.Clear();
        }

        public void BeginStanza(string name)
        {
            Parser.BeginStanza(name.ToLowerInvariant());
        }

        public void EndStanza()
        {
            Parser.EndStanza();
            pairs.Clear();
        }
    }
}
