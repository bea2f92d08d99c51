/*
 * Groups the inputs of a sequence load (map id, translation region, selected annotation and a
 * directly given sequence) into one immutable value. Equality and hashing use only the map id, the
 * annotation's genome DNA id and the region. Two args that differ only in DirectSeq or in other
 * annotation fields therefore count as equal.
 */
using System;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;

namespace Garvanor.Forms
{
    struct LoadSeqArgs : IEquatable<LoadSeqArgs>
    {
        public readonly NumId MapId;
        public readonly Interval TranslationRegion;
        public readonly GeneCoords SelectedAnnot;
        public readonly string DirectSeq;

        public LoadSeqArgs(NumId mapId, Interval translationRegion, GeneCoords selectedAnnot, string directSeq)
        {
            this.MapId = mapId;
            this.TranslationRegion = translationRegion;
            this.SelectedAnnot = selectedAnnot;
            this.DirectSeq = directSeq;
        }

        public bool Equals(LoadSeqArgs other)
        {
            return Equals(MapId, other.MapId) &&
                   Equals(SelectedAnnot.GenomeDnaId, other.SelectedAnnot.GenomeDnaId) &&
                   Equals(TranslationRegion, other.TranslationRegion);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (obj.GetType() != GetType()) return false;
            return Equals((LoadSeqArgs)obj);
        }

        public override int GetHashCode()
        {
            int hashCode = MapId.GetHashCode();
            // Hashes the same three fields that Equals compares, mixed with the 397 multiplier, so
            // args that compare equal always hash alike.
            hashCode = (hashCode * 397) ^ SelectedAnnot.GenomeDnaId.GetHashCode();
            hashCode = (hashCode * 397) ^ TranslationRegion.GetHashCode();
            return hashCode;
        }
    }
}
