using System;
using System.ComponentModel;

namespace Qualara.GUI.Animation {
    /// <summary>
    /// Maps the elapsed part of an animation, 0 to 1, to the part of the way between start and
    /// end states.
    /// </summary>
    public delegate Double AnimationFunction(Double t);

    /// <summary>
    /// Something drawn that can move between two states of itself.
    /// </summary>
    public interface IAnimatable {
        Object GetAnimationState();
        void SetAnimationState(Object state);

        /// <summary>
        /// Takes the state the given part of the way (0 to 1) from startState to endState.
        /// </summary>
        void SetIntermediateState(Object startState, Object endState, Double factor);
    }

    /// <summary>
    /// Moves animatables from the state they had when prepared to the state they have when an
    /// animation starts.
    /// </summary>
    public interface IAnimator {
        event EventHandler AfterPulse;
        event EventHandler AnimationOver;

        Boolean IsAnimating { get; }

        void Prepare(IAnimatable item);
        Boolean Animate(IAnimatable item, Animation animation, Boolean resetToStart = true);
        void Stop(IAnimatable item, Boolean snapToEnd);
        void StopAll(Boolean snapToEnd);
    }

    public static class AnimatorExtensions {
        public static Boolean AnimateLinear(this IAnimator animator, IAnimatable item, Int32 durationMillis) {
            return animator.Animate(item, new Animation(durationMillis, Animation.IDENTITY_FUNCTION));
        }

        /// <summary>
        /// Animates with a function that gives the state itself for each point of the animation.
        /// </summary>
        public static Boolean Animate(this IAnimator animator, IAnimatable item, Int32 durationMillis, Func<Double, Object> customFunction, Boolean resetToStart = true) {
            return animator.Animate(item, new Animation(durationMillis, Animation.IDENTITY_FUNCTION, customFunction), resetToStart);
        }
    }
}
