/*
 * Compiles, once per T in the static constructor, a delegate that reads a KeyValuePair's Value and
 * converts it to float. GetFloatValue only invokes that cached delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace NorveRel.QuantModels
{
    using Expression = System.Linq.Expressions.Expression;

    public static class PairValueGetter<T>
    {
        private static readonly Func<KeyValuePair<int, T>, float> getter;

        static PairValueGetter()
        {
            // If T has no conversion to float, Expression.Convert throws here and the type fails
            // to initialize.
            var p = Expression.Parameter(typeof(KeyValuePair<int, T>), "pair");
            var e = Expression.Convert(Expression.Property(p, "Value"), typeof(float));
            getter = Expression.Lambda<Func<KeyValuePair<int, T>, float>>(e, p).Compile();
        }

        public static float GetFloatValue(KeyValuePair<int, T> p)
        {
            return getter(p);
        }
    }
}
