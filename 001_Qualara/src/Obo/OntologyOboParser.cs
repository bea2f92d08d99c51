/*
 * Builds typed records from parsed stanzas and passes them, with the file header, to an
 * IOntologyParseHandler. The base parser reports to a TagCollector that Init points back at this
 * object. Header pairs therefore arrive here as one list in ParseHeader, and stanza events arrive
 * in BeginStanza, GotTagValuePair and EndStanza. Each stanza name maps to a record factory and a
 * table of per-tag actions. A registered action fills typed fields on the record; a tag with no
 * action, or whose action returns false, is stored in the record's Qualifiers. Init registers term
 * stanzas and uses the helpers here to read definitions, synonyms, cross-references and relations
 * out of the raw value text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Qualara.Exceptions;
using Qualara.OGNL;
using JetBrains.Annotations;

namespace Qualara.Obo
{
    public class OntologyOboParser : OboParser
    {
        /// <summary>
        /// Applies one tag to the current record; returning false makes GotTagValuePair keep the
        /// pair in Qualifiers instead.
        /// </summary>
        protected internal delegate bool ParseAction(TagValueContainer record, TagValuePair tag);

        protected internal delegate bool ParseTermAction(TermRecord term, TagValuePair tag);

        private readonly IOntologyParseHandler ontHandler;
        /// <summary>
        /// Tag action tables per stanza: stanza names are matched ignoring case, and tag keys are
        /// stored in lower case.
        /// </summary>
        private readonly ICollection<KeyValuePair<string, IDictionary<string, ParseAction>>> parseActions;
        /// <summary>
        /// Record factories keyed by lower-cased stanza name; a stanza with no factory yields no
        /// record.
        /// </summary>
        private readonly IDictionary<string, Func<string, TagValueContainer>> stanzaCreators;

        /// <summary>
        /// Holds the state of the stanza being read. BeginStanza sets it and EndStanza clears it,
        /// and the base parser always calls EndStanza before the next BeginStanza.
        /// </summary>
        private string currentStanza;
        private TagValueContainer currentRecord;
        private IDictionary<string, ParseAction> currentActions;

        protected const string TERM = "term";
        protected const string TYPEDEF = "typedef";

        /// <summary>
        /// Init must run here because it sets the collector's Parser, which every collector
        /// callback uses.
        /// </summary>
        public OntologyOboParser([NotNull] Stream stream, [NotNull] IOntologyParseHandler handler)
            : base(stream, new TagCollector())
        {
            ontHandler = handler;
            parseActions = new Collection<KeyValuePair<string, IDictionary<string, ParseAction>>>();
            stanzaCreators = new Dictionary<string, Func<string, TagValueContainer>>();
            Init();
        }

        public OntologyOboParser([NotNull] TextReader file, IOntologyParseHandler handler) : base(file, new TagCollector())
        {
            ontHandler = handler;
            parseActions = new Collection<KeyValuePair<string, IDictionary<string, ParseAction>>>();
            stanzaCreators = new Dictionary<string, Func<string, TagValueContainer>>();
            Init();
        }

        /// <summary>
        /// Searches the list in order and returns the first table whose name equals stanza ignoring
        /// case, or null.
        /// </summary>
        private IDictionary<string, ParseAction> GetStanzaActions(string stanza)
        {
            return parseActions.Where(kvp => string.Equals(kvp.Key, stanza, StringComparison.InvariantCultureIgnoreCase))
                .Select(kvp => kvp.Value).FirstOrDefault();
        }

        protected void RegisterStanzaRecordAction(string stanza, Func<string, TagValueContainer> recordCreator)
        {
            stanzaCreators[stanza.ToLowerInvariant()] = recordCreator;
        }

        /// <summary>
        /// Adds or replaces the tag's action in the stanza's table, creating the table on first
        /// use. The key is lower-cased, but GotTagValuePair looks tags up exactly as read, so only
        /// lower-case tags in the file reach these actions.
        /// </summary>
        protected void RegisterParseAction(string stanza, string tag, ParseAction action)
        {
            var actions = GetStanzaActions(stanza);
            if (actions == null)
            {
                actions = new Dictionary<string, ParseAction>();
                parseActions.Add(new KeyValuePair<string, IDictionary<string, ParseAction>>(stanza, actions));
            }

            actions[tag.ToLowerInvariant()] = action;
        }

        protected void RegisterTermParseAction(string tag, Func<TermRecord, TagValuePair, bool> action)
        {
            // The cast holds because the term factory registered in Init creates TermRecord
            // instances.
            RegisterParseAction(TERM, tag, (term, tvp) => action((TermRecord) term, tvp));
        }

        /// <summary>
        /// Builds an action that writes the unescaped value into a string property or field. It
        /// throws if that member already holds a non-empty string, so a second 'name' line in one
        /// stanza fails. The error uses tagName, or else the lower-cased property name ('Id' gives
        /// 'id').
        /// </summary>
        protected Func<TRecord, TagValuePair, bool> SetUnique<TRecord>([NotNull] string propertyName, string tagName = null)
        {
            var getter = OgnlUtils.CreatePropertyOrFieldGetter<TRecord, string>(propertyName);
            var setter = OgnlUtils.CreatePopertyOrFieldSetter<TRecord, string>(propertyName);
            return (rec, pair) =>
                   {
                       if (!string.IsNullOrEmpty(getter(rec)))
                       {
                           throw new ParseException(LineNo, $"More than one '{tagName ?? propertyName.ToLowerInvariant()}' tag in term stanza");
                       }

                       setter(rec, UnEscape(pair.Value));
                       return true;
                   };
        }

        /// <summary>
        /// Builds an action that accepts exactly 'true' or 'false' and stores it in the named bool
        /// property or field; the match is case-sensitive, so 'True' throws.
        /// </summary>
        protected Func<TRecord, TagValuePair, bool> SetBool<TRecord>([NotNull] string propertyName, string tagName = null)
        {
            var setter = OgnlUtils.CreatePopertyOrFieldSetter<TRecord, bool>(propertyName);
            return (rec, pair) =>
                   {
                       if ("true".Equals(pair.Value))
                       {
                           setter(rec, true);
                       }
                       else if ("false".Equals(pair.Value))
                       {
                           setter(rec, false);
                       }
                       else
                       {
                           throw new ParseException(LineNo, string.Format(@"Expected ""true"" or ""false"" for tag ""{0}"", but got ""{1}""", tagName ?? propertyName, pair.Value));
                       }

                       return true;
                   };
        }

        private void Init()
        {
            ((TagCollector) handler).Parser = this;

            // Only term stanzas get a record factory here, so other stanza kinds produce no record
            // unless a factory is registered for them.
            RegisterStanzaRecordAction(TERM, name => new TermRecord());
            RegisterTermParseAction("id", SetUnique<TermRecord>("Id", null));
            RegisterTermParseAction("is_anonymous", SetBool<TermRecord>("IsAnonymous", null));
            RegisterTermParseAction("is_obsolete", SetBool<TermRecord>("IsObsolete", null));
            RegisterTermParseAction("name", SetUnique<TermRecord>("Name", null));
            // Repeatable tag: each line appends to the list, which is created on first use.
            RegisterTermParseAction("alt_id", (term, pair) =>
                                              {
                                                  if (term.AltIds == null)
                                                  {
                                                      term.AltIds = new List<string>();
                                                  }

                                                  term.AltIds.Add(UnEscape(pair.Value));
                                                  return true;
                                              });
            // Example: for the value '"A thing." [GO:1]' the '[' is at 11, the xrefs come from
            // that list, and StripQuotes over 0..10 gives 'A thing.'. A second def in the same
            // stanza throws.
            RegisterTermParseAction("def", (term, pair) =>
                                           {
                                               if (!string.IsNullOrEmpty(term.Def))
                                               {
                                                   throw new ParseException(LineNo, "More than one 'def' tag in term stanza");
                                               }

                                               int defEnd;
                                               term.DefXrefs = ParseXrefs(pair.Value, out defEnd);
                                               term.Def = UnEscape(StripQuotes(pair.Value, end: defEnd - 1)
                                                   .Trim());
                                               return true;
                                           });
            RegisterTermParseAction("comment", SetUnique<TermRecord>("Comment", null));
            // These tags pass a scope that is used only when the value names none itself.
            RegisterTermParseAction("exact_synonym", (term, pair) =>
                                                     {
                                                         ParseSynonym(term, pair.Value, "EXACT");
                                                         return true;
                                                     });
            RegisterTermParseAction("narrow_synonym", (term, pair) =>
                                                      {
                                                          ParseSynonym(term, pair.Value, "NARROW");
                                                          return true;
                                                      });
            RegisterTermParseAction("broad_synonym", (term, pair) =>
                                                     {
                                                         ParseSynonym(term, pair.Value, "BROAD");
                                                         return true;
                                                     });
            RegisterTermParseAction("synonym", (term, pair) =>
                                               {
                                                   ParseSynonym(term, pair.Value);
                                                   return true;
                                               });
            // All three tags read the whole value as a single xref and append it to TermXrefs,
            // which is created on first use.
            RegisterTermParseAction("xref", ParseXref);
            RegisterTermParseAction("xref_analog", ParseXref);
            RegisterTermParseAction("xref_unk", ParseXref);
            RegisterTermParseAction("is_a", (term, pair) => AddRelation(term, pair, "is_a"));
            RegisterTermParseAction("has_part", (term, pair) => AddRelation(term, pair, "has_part"));
            RegisterTermParseAction("part_of", (term, pair) => AddRelation(term, pair, "part_of"));
        }

        private bool ParseXref(TermRecord term, TagValuePair pair)
        {
            if (term.TermXrefs == null)
            {
                term.TermXrefs = new List<DbXref>();
            }

            term.TermXrefs.Add(ParseXref(pair.Value));
            return true;
        }

        private bool AddRelation(TermRecord term, TagValuePair pair, string type)
        {
            if (term.Relations == null)
            {
                term.Relations = new List<TermRelation>();
            }

            // The target is the whole trimmed, unescaped value, and the relation type is the tag
            // name.
            term.Relations.Add(new TermRelation {OtherTermId = UnEscape(pair.Value.Trim()), Type = type});
            return true;
        }

        /// <summary>
        /// Parses a value of the form '"name" SCOPE TYPE [xrefs]'. The quoted name is required and
        /// must not be empty; the first word after it is the scope, and any other text before the
        /// '[' is the type. Example: '"cell body" EXACT MyType [ref:1]' gives name 'cell body',
        /// scope 'EXACT', type 'MyType' and one xref.
        /// </summary>
        private void ParseSynonym(TermRecord term, string value, string scopeOverride = null)
        {
            var nameStart = IndexOfUnEscaped(value, '"');
            if (nameStart == -1)
            {
                throw new ParseException(LineNo, "The 'synonym' tag must contain a quoted synonym name");
            }

            var nameEnd = IndexOfUnEscaped(value, '"', nameStart + 1);
            if (nameEnd == -1)
            {
                throw new ParseException(LineNo, "Missing closing '\"' in 'synonym' tag");
            }

            if (nameEnd == nameStart + 1)
            {
                throw new ParseException(LineNo, "Synonym name may not be empty");
            }

            var synonym = new TermSynonym {Name = UnEscape(value.Substring(nameStart + 1, nameEnd - nameStart - 1))};
            var modifiersStart = nameEnd + 1;
            int xrefsEnd;
            // Searches for the xref list only after the closing quote, so a '[' inside the name
            // does not start it.
            var xrefs = ParseXrefs(value, out xrefsEnd, modifiersStart);
            if (xrefs != null)
            {
                synonym.Xrefs = xrefs;
            }

            // xrefsEnd is the '[' index, or -1 when there is no list; in that case the scope and
            // type run to the end of the value.
            var modifiersEnd = xrefsEnd == -1 ? value.Length - 1 : xrefsEnd - 1;
            // The scope is the first word after the name; the first unescaped space after it
            // marks where the scope ends.
            var scopeStart = modifiersStart;
            while (scopeStart <= modifiersEnd && value[scopeStart] == ' ')
            {
                scopeStart++;
            }

            if (scopeStart <= modifiersEnd)
            {
                // In the example the first space after 'EXACT' is at 17, so the scope is 12..16
                // and the type is 17..24, trimmed.
                var synTypeEnd = IndexOfUnEscaped(value, ' ', scopeStart, modifiersEnd);
                if (synTypeEnd == -1)
                {
                    synTypeEnd = modifiersEnd + 1;
                }

                synonym.Scope = UnEscape(value.Substring(scopeStart, synTypeEnd - scopeStart).Trim());

                // The type is whatever follows the scope, up to the end of the modifier range.
                var len = modifiersEnd - synTypeEnd + 1;
                if (len > 0)
                {
                    var synType = UnEscape(value.Substring(synTypeEnd, len).Trim());
                    if (synType.Length > 0)
                    {
                        synonym.Type = synType;
                    }
                }
            }

            if (term.Synonyms == null)
            {
                term.Synonyms = new List<TermSynonym>();
            }

            // An explicit scope in the value takes precedence over the one the tag implies.
            if (scopeOverride != null && string.IsNullOrEmpty(synonym.Scope))
            {
                synonym.Scope = scopeOverride;
            }

            term.Synonyms.Add(synonym);
        }

        /// <summary>
        /// Reads the first '[...]' list in start..end as xrefs, one for each comma-separated item;
        /// returns null with listStart -1 when there is no list.
        /// </summary>
        private IList<DbXref> ParseXrefs(string value, out int listStart, int start = 0, int end = -1)
        {
            if (end == -1)
            {
                end = value.Length - 1;
            }

            var xrefIntervals = ParseList(value, '[', ']', out listStart, start: start, end: end);
            if (xrefIntervals == null)
            {
                return null;
            }

            return xrefIntervals.Select(iv => ParseXref(value, iv.Start, iv.End)).ToList();
        }

        /// <summary>
        /// Parses one xref in s[start..end]: a name, then an optional quoted description, then an
        /// optional '{...}' modifier list found after the description. Example: 'GO:1 "desc"' gives
        /// name 'GO:1' and description 'desc'. The name ends before the quote, else before the '{',
        /// else at end. An unclosed quote, or a name range that spans fewer than two positions,
        /// throws.
        /// </summary>
        private DbXref ParseXref(string s, int start = 0, int end = -1)
        {
            var ret = new DbXref();
            if (end == -1)
            {
                end = s.Length - 1;
            }

            var nameEnd = -1;
            var modStart = start;
            var descStart = IndexOfUnEscaped(s, '"', start, end);
            if (descStart != -1)
            {
                nameEnd = descStart - 1;
                var descEnd = IndexOfUnEscaped(s, '"', descStart + 1, end);
                if (descEnd == -1)
                {
                    throw new ParseException(LineNo, "Could not find closing '\"'");
                }

                if (descStart < descEnd)
                {
                    ret.Description = UnEscape(s.Substring(descStart + 1, descEnd - descStart - 1).Trim());
                }

                modStart = descEnd + 1;
            }

            int modStop, modEnd;
            // modStop is the '{' index, or -1 when there are no modifiers.
            var modifiers = ParseModifiers(s, out modStop, out modEnd, modStart, end);
            if (modStop != -1)
            {
                if (nameEnd == -1)
                {
                    nameEnd = modStop - 1;
                }

                ret.Modifiers = modifiers;
            }

            if (nameEnd == -1)
            {
                nameEnd = end;
            }

            if (nameEnd > start)
            {
                ret.Name = UnEscape(s.Substring(start, nameEnd - start + 1).Trim());
            }
            else
            {
                throw new ParseException(LineNo, "Missing xref name");
            }

            return ret;
        }

        internal void ParseHeader(IList<TagValuePair> pairs)
        {
            // Wraps the collected header pairs in one HeaderRecord for the handler.
            ontHandler.GotHeader(new HeaderRecord(pairs));
        }

        /// <summary>
        /// The record is not reset when no factory matches. It relies on EndStanza having already
        /// cleared the state, so currentRecord stays null and the stanza's tags are ignored.
        /// </summary>
        internal void BeginStanza(string stanzaName)
        {
            currentStanza = stanzaName.ToLowerInvariant();
            Func<string, TagValueContainer> createRecord;
            if (stanzaCreators.TryGetValue(currentStanza, out createRecord))
            {
                currentRecord = createRecord(currentStanza);
                currentActions = GetStanzaActions(currentStanza);
            }
        }

        /// <summary>
        /// Does nothing when no record is open, which covers header pairs, or when the factory's
        /// stanza has no action table. Unhandled pairs go into Qualifiers under the tag as read,
        /// and a repeated unhandled tag replaces the earlier pair.
        /// </summary>
        internal void GotTagValuePair(TagValuePair pair)
        {
            if ((currentRecord != null) && (currentActions != null))
            {
                ParseAction act;
                var processed = false;
                if (currentActions.TryGetValue(pair.Tag, out act))
                {
                    processed = act(currentRecord, pair);
                }

                if (!processed)
                {
                    currentRecord.Qualifiers[pair.Tag] = pair;
                }
            }
        }

        internal void EndStanza()
        {
            if (currentRecord != null)
            {
                // Delivers the finished record with its lower-cased stanza name.
                ontHandler.GotRecord(currentStanza, currentRecord);
                currentRecord = null;
            }

            currentStanza = null;
            currentActions = null;
        }
    }
}
