using System;

namespace Qualara.Common
{
    public static class WeakReferenceExtensions
    {
        /// <summary>
        /// The referenced object while it is alive; null once it has been collected.
        /// </summary>
        public static T GetTargetOrNull<T>(this WeakReference<T> reference) where T : class
        {
            return reference != null && reference.TryGetTarget(out var target) ? target : null;
        }
    }
}
