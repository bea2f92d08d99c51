using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;

namespace NorveRel.Annot
{
    /// <summary>
    /// Represents collection of annotaions which represent the same gene.
    /// </summary>
    public class AnnotationGroup
    {
        private readonly IList<string> geneNameQualifiers;
        private readonly string groupNameQualifier;

        private string primaryName;
        private int primaryLength;
        /// <summary>
        /// Optional; when null, skipped annotations are not reported.
        /// </summary>
        private IErrorLogger errorLogger { get; set; }

        #region Public properties

        public List<AnnotShortInfo> Annots { get; private set; }

        /// <summary>
        /// This should be the best annotation
        /// </summary>
        public AnnotShortInfo PrimaryAnnot { get; private set; }

        /// <summary>
        /// On any strand other than '+', start is the right end and end is the left end.
        /// </summary>
        public int StartPos => Strand != (ORI)'+' ? RightPos : LeftPos;

        public int EndPos => Strand != (ORI)'+' ? LeftPos : RightPos;

        public int LeftPos { get; private set; }

        public int RightPos { get; private set; }

        public ORI Strand { get; private set; }

        /// <summary>
        /// Tracks id must be the same for all the annotations so we can just use the primary annot's track id
        /// This is NOT the id of track the annotation group came from, it's the id of track that the annotations
        /// belong to.
        /// </summary>
        public NumId TrackId => PrimaryAnnot.TrackId;

        /// <summary>
        /// True until the first annotation is accepted.
        /// </summary>
        public bool IsEmpty => Annots == null || Annots.Count == 0;

        /// <summary>
        /// By default the method gets annotation name from the primary annotation,
        /// if the primary annotation does not have any gene name qualifier specified in
        /// geneNameQualifiers constructor parameter.
        ///
        /// If no gene name was specified to the group, the method returns the annotation name
        /// that most annotations have from all the group's annotations.
        /// In the case multiple different names had the same count in annotations, the shortest name is chosen.
        /// If the names have also equal lengths, the first one is chosen.
        /// </summary>
        public string GetName()
        {
            // The name is computed once and cached; later changes to Annots do not update it.
            if (!string.IsNullOrWhiteSpace(primaryName))
                return primaryName;

            if (!string.IsNullOrWhiteSpace(groupNameQualifier))
            {
                // Inside this branch the qualifier is never blank, so the group name is always the
                // primary annotation's value for groupNameQualifier.
                primaryName = string.IsNullOrWhiteSpace(groupNameQualifier)
                    ? PrimaryAnnot.GetName(geneNameQualifiers)
                    : PrimaryAnnot.GetQualifierValue(groupNameQualifier);
            }
            else
            {
                // Counts how many annotations carry each qualifier value. Distinct keeps one
                // annotation from counting the same value twice, so a count is a number of
                // annotations.
                var nameToCount = new SafeDictionary<string, int>();
                foreach (var annot in Annots)
                {
                    // Throws if an annotation's Qualifiers is null.
                    var distinctQualValues = annot.Qualifiers.Select(q => q.Value).Distinct();
                    foreach (var qValue in distinctQualValues)
                    {
                        nameToCount[qValue]++;
                    }
                }

                // With no qualifier values at all, the primary annotation id stands in as the
                // name.
                if (!nameToCount.Any())
                {
                    primaryName = PrimaryAnnot.AnnotId.ToString();
                }
                else
                {
                    var countForBestName = nameToCount.Max(n => n.Value);
                    var bestNames = nameToCount.Where(v => v.Value == countForBestName).ToList();
                    // Ties go to the shortest name. For counts a:2, bb:2, c:1, the result is "a".
                    primaryName = bestNames.Count == 1 ? bestNames.First().Key : bestNames.ArgMin(n => n.Key.Length).Key;
                }
            }

            return primaryName;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs AnnotationGroup.
        /// </summary>
        /// <param name="geneNameQualifiers">Order of qualifiers which will determine gene name</param>
        /// <param name="groupNameQualifier">Qualifier which has to match to join group of annotations</param>
        /// <param name="errorLogger">Used to log errors while processing annotations</param>
        public AnnotationGroup(IList<string> geneNameQualifiers = null, string groupNameQualifier = "", IErrorLogger errorLogger = null)
        {
            Annots = new List<AnnotShortInfo>();
            // A null list becomes an empty one, so GetName on the annotations falls back to their
            // first qualifier.
            this.geneNameQualifiers = geneNameQualifiers ?? new string[0];
            this.groupNameQualifier = groupNameQualifier;
            this.errorLogger = errorLogger;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds the annotation if it fits the group and returns whether it was added. The first
        /// annotation always fits and becomes the primary one.
        /// </summary>
        public bool TryAddAnnotation(AnnotShortInfo annot)
        {
            if (!string.IsNullOrWhiteSpace(groupNameQualifier))
            {
                var annotQualValue = annot.GetQualifierValue(groupNameQualifier);
                // When grouping by qualifier, annotations without that qualifier are logged and
                // refused, even as the first member.
                if (annotQualValue == null)
                {
                    var annotName = annot.GetName(geneNameQualifiers) ?? "";
                    errorLogger?.LogError($"Annotation {annotName}({annot.AnnotId}) has no qualifier with name \"{groupNameQualifier}\", skipping it");
                    return false;
                }
            }

            // Coordinates are normalised so that reversed start and end still give a left to right
            // span.
            var left = Math.Min(annot.StartPos, annot.EndPos);
            var right = Math.Max(annot.StartPos, annot.EndPos);
            if (Annots.Count == 0)
            {
                PrimaryAnnot = annot;
                primaryLength = right - left;
                LeftPos = left;
                RightPos = right;
                Strand = annot.Strand;
                Annots.Add(annot);
                return true;
            }

            // Members must share track and strand with the group.
            var canBeAdded = annot.TrackId == TrackId && annot.Strand == Strand;
            if (string.IsNullOrWhiteSpace(groupNameQualifier))
            {
                // Without a group qualifier, joining needs overlap with the current right edge
                // only. This assumes annotations arrive sorted by left position.
                canBeAdded = canBeAdded && left <= RightPos;
            }
            else
            {
                // With a group qualifier, position is ignored and the values must match exactly,
                // by ordinal comparison.
                canBeAdded = canBeAdded &&
                             string.CompareOrdinal(annot.GetQualifierValue(groupNameQualifier),
                                 PrimaryAnnot.GetQualifierValue(groupNameQualifier)) == 0;
            }
            

            if (canBeAdded)
            {
                LeftPos = Math.Min(left, LeftPos);
                RightPos = Math.Max(right, RightPos);
                Annots.Add(annot);
                // The longest member becomes primary; on equal length the earlier one stays.
                if (right - left > primaryLength)
                {
                    PrimaryAnnot = annot;
                    primaryLength = right - left;
                }

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"[{GetName()}: {StartPos}..{EndPos}{(char) Strand}]";
        }
        #endregion
    }
}
