/*
 * A count measured against a maximum, settable only inside the assembly, plus a public optional
 * user object. Equality compares count and maximum. Static helpers let code report progress and
 * poll cancellation through an ICancellableTask that may be null.
 */
using System;
using System.Runtime.CompilerServices;

namespace Qualara.Threading
{
    public class ProgressInfo
    {
        public int Progress { get; internal set; }
        public int Maximum { get; internal set; }
        public object UserObject { get; set; }

        /// <summary>
        /// Integer division truncates, so 2 of 3 gives 66; a zero maximum yields 0 instead of
        /// dividing. Progress * 100 is computed in int before the division.
        /// </summary>
        public int ProgressPercentage { get { return Maximum != 0 ? (Progress * 100) / Maximum : 0; } }

        public ProgressInfo(int progress, int maximum = 100)
        {
            this.Progress = progress;
            this.Maximum = maximum;
        }
        public ProgressInfo(int progress, int maximum, object userObject) : this(progress, maximum)
        {
            this.UserObject = userObject;
        }

        public bool Equals(ProgressInfo other)
        {
            if ( ReferenceEquals(other, null) )
            {
                return false;
            }

            // UserObject is ignored, so two values with the same count and maximum but different
            // user objects are equal.
            return ReferenceEquals(this, other) || (other.Maximum == Maximum && other.Progress == Progress);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so an instance of a derived type never equals a
            // ProgressInfo through this overload.
            if (obj.GetType() != typeof(ProgressInfo)) {
                return false;
            }
            return Equals((ProgressInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two fields that Equals compares; unchecked lets the
                // multiplication wrap instead of throwing.
                return (Maximum * 397) ^ Progress;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanContinue(ICancellableTask status, int progress, int maximum = 100, object userData = null)
        {
            // A null task means nothing is tracked, so the caller always continues and no
            // ProgressInfo is allocated.
            if (ReferenceEquals(null, status))
            {
                return true;
            }

            return status.CanContinue(new ProgressInfo(progress, maximum, userData));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanContinue(ICancellableTask status, ProgressInfo progress = null)
        {
            // Passing null progress to CancellableTaskImpl or QualaraTask only polls cancellation
            // and leaves stored progress unchanged.
            return ReferenceEquals(null, status) || status.CanContinue(progress);
        }
    }
}
