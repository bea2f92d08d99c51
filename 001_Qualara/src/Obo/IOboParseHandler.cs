namespace Qualara.Obo
{
    /// <summary>
    /// Receives an OBO file as the parser reads it: the header and then each stanza, as tag-value
    /// pairs.
    /// </summary>
    public interface IOboParseHandler
    {
        void BeginHeader();
        void EndHeader();
        void BeginStanza(string name);
        void EndStanza();
        void GotTagValuePair(TagValuePair pair);
    }

    /// <summary>
    /// Receives an ontology read from an OBO file: its header, then one record per stanza, with
    /// the stanza's name in lower case.
    /// </summary>
    public interface IOntologyParseHandler
    {
        void GotHeader(HeaderRecord header);
        void GotRecord(string stanza, TagValueContainer record);
    }
}
