using System;

namespace LandaNor
{
    /// <summary>
    /// A control that draws animation frames: it repaints on request and moves its animation on.
    /// </summary>
    public interface IAnimationHost
    {
        void RequestRefresh();

        void UpdateAnimation();
    }

    /// <summary>
    /// Paces the repaints of an <see cref="IAnimationHost"/>: an animation update asked for while a
    /// render pass runs is held until that pass ends, so frames never nest and none is lost.
    /// </summary>
    public class AnimationHostSupport
    {
        private readonly IAnimationHost host;
        private int renderDepth;
        private bool updatePending;

        public AnimationHostSupport(IAnimationHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// True while a render pass of the host runs.
        /// </summary>
        public bool IsRendering => renderDepth > 0;

        /// <summary>
        /// Marks a render pass; disposing the result ends it and runs an update held meanwhile.
        /// </summary>
        public IDisposable TrackRenderPass()
        {
            renderDepth++;
            return new RenderPass(this);
        }

        /// <summary>
        /// Repaints the host for the next frame, or holds the request until the running pass ends.
        /// </summary>
        public void UpdateAnimation()
        {
            if (IsRendering)
            {
                updatePending = true;
                return;
            }
            updatePending = false;
            host.RequestRefresh();
        }

        private void EndRenderPass()
        {
            if (--renderDepth == 0 && updatePending)
            {
                UpdateAnimation();
            }
        }

        private sealed class RenderPass : IDisposable
        {
            private AnimationHostSupport owner;

            public RenderPass(AnimationHostSupport owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner?.EndRenderPass();
                owner = null;
            }
        }
    }
}
