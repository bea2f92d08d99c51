/*
 * Holds one validation finding about an annotation: the segment it concerns, its message, its
 * severity and an optional start and end position. OrderNumber can be changed after construction
 * and is set by the validator once all errors are collected. Equality, ordering and hashing all
 * look only at the message text, so errors with the same message match even when segment, severity
 * or positions differ.
 */
using Qualara.Common;
using System;

namespace NorveRel.Annot
{
    public class AnnotError : IErrorMessage, IEquatable<AnnotError>, IComparable<AnnotError>
    {
        /// <summary>
        /// One-based form of OrderNumber for display; the validator assigns OrderNumber as a
        /// zero-based list index.
        /// </summary>
        public int OrderNumberDisplay => OrderNumber + 1;
        public int OrderNumber { get; set; }

        public AnnotSegment AffectedSegment { get; }

        public String Message { get; }

        public int? ErrorStart { get; }
        public int? ErrorEnd { get; }

        public ErrorSeverity Severity { get; }

        public string Description { get; }

        public AnnotError(AnnotSegment affectedSegment, string message, ErrorSeverity severity = ErrorSeverity.Error, int? errorStart = null, int? errorEnd = null)
        {
            this.AffectedSegment = affectedSegment;
            this.Message = message;
            this.ErrorStart = errorStart;
            this.ErrorEnd = errorEnd;
            this.Severity = severity;
            this.OrderNumber = 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(obj, this))
            {
                return true;
            }

            var other = obj as AnnotError;
            return other != null && Equals(other);
        }

        public bool Equals(AnnotError other)
        {
            return CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return Message.GetHashCode();
        }

        /// <summary>
        /// Compares only the messages, using invariant-culture rules. Equals reduces to this
        /// comparison and GetHashCode hashes the same message, so hashed collections treat errors
        /// with identical messages as duplicates.
        /// </summary>
        public int CompareTo(AnnotError other)
        {
            return string.Compare(Message, other.Message, StringComparison.InvariantCulture);
        }
    }
}
