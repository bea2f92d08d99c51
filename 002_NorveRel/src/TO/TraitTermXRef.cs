/*
 * Links a trait term to a term id in an external database and builds display text and a URL for
 * that link. Both return null when the external id is empty or the database is missing. Equality
 * covers the database, the trait id and the external id.
 */
using System;
using System.Linq;
using Qualara.Db;
using Qualara.Obo;


namespace NorveRel.TO
{
    public class TraitTermXRef : IEquatable<TraitTermXRef>
    {
        public DbXref DbXRef { get; set; }
        public NumId TraitTermId { get; set; }
        public string XRefTermId { get; set; }

        public string XrefLinkText
        {
            get
            {
                if (String.IsNullOrEmpty(XRefTermId))
                    return null;
                // Example: database name "DB" with id "123" gives "DB:123".
                return DbXRef == null ? null : $"{DbXRef.Name}:{XRefTermId}";
            }
        }
        public string XrefLinkUrl
        {
            get
            {
                if (String.IsNullOrEmpty(XRefTermId))
                {
                    return null;
                }
                if (DbXRef == null)
                {
                    return null;
                }
                if (DbXRef.Modifiers == null)
                {
                    return null;
                }
                // The URL pattern is taken from the database's modifiers, and it is used only when
                // exactly one non-empty entry has the pattern key. Every "%s" in it is replaced
                // with the external id, so "prefix%s" with id "123" becomes "prefix123".
                var items = DbXRef.Modifiers.Where(kvp => kvp.Key.Equals(DbXref.LINK_URL_PATTERN_DB_KEY_NAME)).ToList();
                return
                    items.Count == 1 && !String.IsNullOrEmpty(items[0].Value)
                        ? items[0].Value.Replace("%s", XRefTermId)
                        : null;
            }
        }

        public bool Equals(TraitTermXRef other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return Equals(DbXRef, other.DbXRef) && TraitTermId == other.TraitTermId && Equals(XRefTermId, other.XRefTermId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj is TraitTermXRef && Equals(obj as TraitTermXRef);
        }

        public override int GetHashCode()
        {
            // Each field is folded in with a multiply by 661 and an XOR. A null external id is
            // skipped, which matches Equals treating two nulls as equal.
            int rv = DbXRef.GetHashCode();
            rv = (rv * 661) ^ TraitTermId.GetHashCode();
            if (XRefTermId != null)
                rv = (rv * 661) ^ XRefTermId.GetHashCode();
            return rv;
        }
    }
}
