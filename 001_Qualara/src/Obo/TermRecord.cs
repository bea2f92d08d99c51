/*
 * A term stanza that carries typed properties next to the tag-value pairs it inherits. Neither
 * constructor fills the typed properties from the pairs, so they must be set separately, and the
 * list properties stay null until assigned.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Qualara.Obo
{
    public class TermRecord : TagValueContainer
    {
        [UsedImplicitly]
        public string Id { get; set; }

        [UsedImplicitly]
        public string Name { get; set; }

        [UsedImplicitly]
        public string Comment { get; set; }

        [UsedImplicitly]
        public bool IsAnonymous { get; set; }

        public IList<string> AltIds { get; set; }

        public string Def { get; set; }

        public IList<DbXref> DefXrefs { get; set; }

        public IList<TermSynonym> Synonyms { get; set; }

        public IList<DbXref> TermXrefs { get; set; }

        public IList<TermRelation> Relations { get; set; }

        [UsedImplicitly]
        public bool IsObsolete { get; set; }


        public TermRecord(IEnumerable<TagValuePair> pairs) : base(pairs)
        {
        }

        public TermRecord()
        {
        }
    }
}
