/*
 * Describes a column only by its data type, so two specs are equal and hash alike exactly when
 * their types match.
 */
using System;
using JetBrains.Annotations;

namespace NorveRel.Common {
    public struct ColumnSpec : IEquatable<ColumnSpec> {
        [NotNull]
        public readonly Type DataType;

        public ColumnSpec([NotNull] Type dataType) => DataType = dataType;

        public bool Equals(ColumnSpec other) => DataType.Equals(other.DataType);

        /// <summary>
        /// Null and boxed values of any other type compare unequal.
        /// </summary>
        public override bool Equals(object obj) => obj is ColumnSpec c && Equals(c);

        public override int GetHashCode() => DataType.GetHashCode();
    }
}
