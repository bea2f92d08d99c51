/*
 * Describes one animation: its length in milliseconds, an easing function applied to progress, and
 * an optional function that turns progress into a custom state.
 */
using System;

namespace Qualara.GUI.Animation {

    public struct Animation {

        public readonly Int32 DurationMillis;
        public readonly AnimationFunction Function;
        public readonly Func<Double, Object> CustomFunction;

        public Animation(Int32 durationMillis, AnimationFunction function, Func<Double, Object> customFunction = null) {
            this.DurationMillis = durationMillis;
            this.Function = function;
            this.CustomFunction = customFunction;
        }

        public static Double IDENTITY_FUNCTION(Double t) { return t; }
    }
}
