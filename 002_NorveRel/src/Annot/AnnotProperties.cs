/*
 * Holds every loaded detail of one annotation and merges partial loads of the same annotation into
 * one object. MergeProperties copies each field from the new object only where the existing one is
 * null, so the first non-null value wins. It then treats the unspliced sequence and the
 * overlapping genes as a pair, which a differing newer sequence can replace. The Raw values and
 * AnnotTrackNames are never merged, so callers must set them on the object they keep.
 */
using System.Collections.Generic;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Expression;
using NorveRel.MultiMap;
using NorveRel.Qualifier;
using JetBrains.Annotations;

namespace NorveRel.Annot
{
    public class AnnotProperties
    {
        public AnnotDetails AnnotDetails { get; set; }

        /// <summary>
        /// Null when AnnotDetails is null; otherwise the inverse of CdnaFlag, so an annotation
        /// flagged as cDNA yields false.
        /// </summary>
        public bool? IsCdsMethod => !AnnotDetails?.CdnaFlag;

        public QualifierFormattingModel AnnotQualifiers { get; set; }
        public IList<Ortholog> Orthologs { get; set; }
        public IList<VarietyLineOrtholog> MultiMapOrthologs { get; set; }
        public IList<RelatedMarker> RelatedMarkers { get; set; }
        public ExpressionData ExpressionData { get; set; }
        public string GeneName { get; set; }

        public SplicedSeq SplicedSeq { get; set; } // need this as well, because formatted SplicedSeq doesn't have any important info like Seq and Cds
        public OcdnaInfo OcdnaInfo { get; set; }
        public IVarietyLine AnnotParentVarietyLine { get; set; }
        public IList<Interval> Exons { get; set; }
        public UnsplicedSeqDetails UnsplicedSequence { get; set; }
        public AnnotOverlapDto OverlappingGenes { get; set; }
        public Protein Protein { get; set; }
        public IList<string> AnnotTrackNames { get; set; }

        [CanBeNull]
        public Interval RawCdsSpan { get; set; }
        public string RawMethod { get; set; }
        public NumId RawGenomeDnaId { get; set; }

        #region Public methods
        /// <summary>
        /// Prefers GeneName; a null or empty GeneName falls back to the details name, and the
        /// result is null when both are missing.
        /// </summary>
        public string GetName()
        {
            return string.IsNullOrEmpty(GeneName) ? AnnotDetails?.Name : GeneName;
        }

        /// <summary>
        /// existingProperties must not be null, since only newProperties is checked; a null
        /// newProperties leaves everything unchanged. Fields already set on the existing object are
        /// kept even when the new object holds other values.
        /// </summary>
        public static void MergeProperties(AnnotProperties existingProperties, AnnotProperties newProperties)
        {
            if (newProperties == null)
                return;

            if (existingProperties.AnnotDetails == null && newProperties.AnnotDetails != null)
            {
                existingProperties.AnnotDetails = newProperties.AnnotDetails;
            }

            if (existingProperties.AnnotParentVarietyLine == null && newProperties.AnnotParentVarietyLine != null)
            {
                existingProperties.AnnotParentVarietyLine = newProperties.AnnotParentVarietyLine;
            }

            if (existingProperties.AnnotQualifiers == null && newProperties.AnnotQualifiers != null)
            {
                existingProperties.AnnotQualifiers = newProperties.AnnotQualifiers;
            }
            if (existingProperties.Exons == null && newProperties.Exons != null)
            {
                existingProperties.Exons = newProperties.Exons;
            }
            if (existingProperties.ExpressionData == null && newProperties.ExpressionData != null)
            {
                existingProperties.ExpressionData = newProperties.ExpressionData;
            }
            // Only null counts as missing here, so an empty GeneName already on the existing
            // object is kept, and GetName then falls back to the details name.
            if (existingProperties.GeneName == null && newProperties.GeneName != null)
            {
                existingProperties.GeneName = newProperties.GeneName;
            }
            if (existingProperties.MultiMapOrthologs == null && newProperties.MultiMapOrthologs != null)
            {
                existingProperties.MultiMapOrthologs = newProperties.MultiMapOrthologs;
            }

            if (existingProperties.OcdnaInfo == null && newProperties.OcdnaInfo != null)
            {
                existingProperties.OcdnaInfo = newProperties.OcdnaInfo;
            }

            if (existingProperties.Orthologs == null && newProperties.Orthologs != null)
            {
                existingProperties.Orthologs = newProperties.Orthologs;
            }

            if (existingProperties.OverlappingGenes == null && newProperties.OverlappingGenes != null)
            {
                existingProperties.OverlappingGenes = newProperties.OverlappingGenes;
            }

            if (existingProperties.Protein == null && newProperties.Protein != null)
            {
                existingProperties.Protein = newProperties.Protein;
            }

            if (existingProperties.RelatedMarkers == null && newProperties.RelatedMarkers != null)
            {
                existingProperties.RelatedMarkers = newProperties.RelatedMarkers;
            }
            if (existingProperties.SplicedSeq == null && newProperties.SplicedSeq != null)
            {
                existingProperties.SplicedSeq = newProperties.SplicedSeq;
            }

            // These are read after the null-filling above, so existingOverlappingGenes already
            // holds the new value when the existing one was null.
            var existingOverlappingGenes = existingProperties.OverlappingGenes;
            var newOverlappingGenes = newProperties.OverlappingGenes;
            var existingUnsplicedSequence = existingProperties.UnsplicedSequence;
            var newUnsplicedSequence = newProperties.UnsplicedSequence;

            if (newOverlappingGenes == null && newUnsplicedSequence == null)
            {
                return;
            }

            // With no sequence yet, both values are taken from the new object as a pair, which
            // replaces any existing overlap data with the new one, null included.
            if (existingUnsplicedSequence == null)
            {
                existingProperties.UnsplicedSequence = newUnsplicedSequence;
                existingProperties.OverlappingGenes = newOverlappingGenes;
                return;
            }

            if (existingOverlappingGenes == null)
            {
                existingProperties.OverlappingGenes = newOverlappingGenes;
            }

            // Sequences with equal Extra3 and Extra5 are taken as the same, for example both 100
            // and 50, so the existing sequence and overlap data stay as they are.
            if (newUnsplicedSequence != null
                && existingUnsplicedSequence.Extra3 == newUnsplicedSequence.Extra3
                && existingUnsplicedSequence.Extra5 == newUnsplicedSequence.Extra5)
            {
                return;
            }

            // Differing flanks, or a new object with overlap data but no sequence, let the
            // non-null new values replace the existing ones.
            if (newUnsplicedSequence != null)
                existingProperties.UnsplicedSequence = newUnsplicedSequence;
            if (newOverlappingGenes != null)
                existingProperties.OverlappingGenes = newOverlappingGenes;
        }
        #endregion
    }
}
