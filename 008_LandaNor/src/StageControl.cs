/*
 * Hosts a tree of elements under one root element, paints them, and routes mouse input to
 * whichever element a hit test finds. Paint draws the root, then the always-on-top elements
 * collected in that same pass, then the balloon element; hit tests check those on-top elements
 * before the root. A mouse press captures the hit element as "in hand", so moves and the matching
 * release go to it. Without a capture, moves track the hovered element for enter/leave, highlight
 * and balloon updates. The root is created in the Load handler through CreateRootElement.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using LandaNor.EngineLib;

using Qualara.GUI;
using LandaNor.Balloon;

namespace LandaNor
{
	/// <summary>
	/// Base class that drives the GvControl stuff.
	/// </summary>
    public class StageControl : UserControl, IAnimationHost
    {
        protected RootElement rootElement;
        /// <summary>
        /// Element captured on mouse down; it gets moves and the release until MouseUp clears it.
        /// </summary>
        protected AbstractBaseElement inHand;
        /// <summary>
        /// Element found under the cursor by the last hover hit test, compared on each move to
        /// raise leave and enter.
        /// </summary>
        protected AbstractBaseElement childOver;
        /// <summary>
        /// The hovered element cast to IBalloonEnabled, or null when it does not support balloons.
        /// </summary>
        protected IBalloonEnabled balloonHostUnderMouse;
        /// <summary>
        /// Press location, used by MouseUp to tell a click from a drag.
        /// </summary>
        private Point downPoint;
        private readonly ScrollMessageFilter filter;
        public bool IsAutoArranged { get; set; }
        /// <summary>
        /// Static, so it is shared by every StageControl; only the left button sets or clears it.
        /// </summary>
        public static bool IsMouseDown;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFullRefreshPending { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool MouseMoveConsumed { get; set; }

        /// <summary>
        /// Gets the element that has mouse focus.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public AbstractBaseElement ElementUnderMouse { get; set; }

        /// <summary>
        /// When true, the hovered element also receives move events without holding the capture.
        /// </summary>
        protected bool horizontalViewSelectionMode;

        public bool DoesReactToMouseWheel = true;

        /// <summary>
        /// Rebuilt on every paint, so hit tests between paints use the list from the last paint.
        /// </summary>
        private readonly IList<AbstractBaseElement> elementsOnTop;

        /// <summary>
        /// Initializes a new instance of the <see cref="StageControl"/> class.
        /// </summary>
        public StageControl()
        {
            this.InitializeComponent();
            refreshRequested = false;
            animationSupport = new AnimationHostSupport(this);
            elementsOnTop = new List<AbstractBaseElement>();
            this.MouseWheel += this.StageControl_MouseWheel;

            filter = new ScrollMessageFilter(this);

            // Detaches the handler that InitializeComponent attached, so the designer draws none
            // of the element tree.
            if (GuiUtils.IsDesignMode(this))
            {
                this.Paint -= this.StageControl_Paint;
            }
        }

        private readonly AnimationHostSupport animationSupport;

        /// <summary>
        /// Static; while true, RequestRefresh does nothing.
        /// </summary>
        public static bool InAnimation;

        public virtual void StageControl_Paint(object sender, PaintEventArgs e)
        {
            try {
                using (animationSupport.TrackRenderPass()) {
                    // Cleared before the null check so hit tests never see elements from an
                    // earlier root.
                    elementsOnTop.Clear();

                    if (rootElement is null) {
                        return;
                    }

                    rootElement.CollectAlwaysOnTop(elementsOnTop);

                    // Later renders draw over earlier ones, which puts on-top elements above the
                    // tree and the balloon above everything.
                    rootElement.Render(e);
                    foreach (var elementOnTop in elementsOnTop) {
                        elementOnTop.Render(e);
                    }
                    rootElement.BalloonElement.Render(e);
                }
            }
            finally {
                // Reset even if rendering throws; otherwise RequestRefresh would refuse every
                // later request.
                refreshRequested = false;
            }
        }

        bool refreshRequested;

        /// <summary>
        /// Refresh repaints synchronously and Paint clears the flag, so the flag only suppresses
        /// requests made while that repaint is running.
        /// </summary>
        public void RequestRefresh () {
            if (!refreshRequested && !InAnimation) {
                refreshRequested = true;
                Refresh();
            }
        }

        public void UpdateAnimation() {
            animationSupport.UpdateAnimation();
        }

        /// <summary>
        /// On-top elements are tested in list order and the first hit wins; the callee fills
        /// args.HitChild.
        /// </summary>
        private bool IsChildHit(
			Point p,
			AbstractBaseElement.ChildHitArgs args)
		{
			foreach(var elementOnTop in elementsOnTop) {
				if (elementOnTop.IsChildHit(p, args)) {
					return true;
				}
			}
			return rootElement.IsChildHit(p, args);
		}

        private Point lastMousePosition;

        private void StageControl_MouseMove(object sender, MouseEventArgs e)
		{
			// Repeated move events at an unchanged point are ignored, so enter/leave and balloon
			// logic run only on real movement.
			if (this.lastMousePosition == e.Location) {
				return;
			}
			this.lastMousePosition = e.Location;
            MouseMoveConsumed = false;
            // During a capture, hover tracking is frozen: childOver and the highlight keep the
            // element hovered before the press.
            if (inHand != null)
			{
				inHand.RaiseMouseMoved(sender, e);
            }
            else
			{
				AbstractBaseElement.ChildHitArgs args = new AbstractBaseElement.ChildHitArgs(
					AbstractBaseElement.HitTypes.MouseOver,
					true,
					false);

				this.IsChildHit(e.Location, args);
				AbstractBaseElement hostUnderMouse = args.HitChild;

				// Leave is raised on the old element before enter on the new one; the highlight
				// helpers accept a null cast.
				if (hostUnderMouse != this.childOver)
				{
					if (this.childOver != null)
					{
						this.childOver.RaiseMouseLeaves(this.childOver, e);
						if (this.childOver.IsHighlightAllowed)
						{
							StageControl.UnhighlightElement(this.childOver as IHighlightable);
						}
						this.childOver = null;
						this.balloonHostUnderMouse = null;
					}
					if (hostUnderMouse != null)
					{
						hostUnderMouse.RaiseMouseEnters(hostUnderMouse, e);
						if (hostUnderMouse.IsHighlightAllowed)
						{
							StageControl.HighlightElement(hostUnderMouse as IHighlightable);
						}
						this.balloonHostUnderMouse = hostUnderMouse as IBalloonEnabled;
					}
					this.childOver = hostUnderMouse;
				}

				if (this.horizontalViewSelectionMode && hostUnderMouse != null)
				{
					hostUnderMouse.RaiseMouseMoved(sender, e);
				}
            }
            ElementUnderMouse = childOver;

            // The root receives every move, whether or not a child was hit.
            this.rootElement.RaiseMouseOvers(this, e);
            this.DisplayBalloon(this.balloonHostUnderMouse, e);
        }

        protected virtual void DisplayBalloon(IBalloonEnabled host, MouseEventArgs e)
		{
            // Stored so RedrawBalloon can replay the last event.
            lastBalloonArgs = e;
			this.rootElement.UpdateBalloon(host, e.Location);
		}

        protected void RefreshCurrentBalloon(MouseEventArgs e)
        {
            DisplayBalloon(this.balloonHostUnderMouse, e);
        }

        MouseEventArgs lastBalloonArgs;

        public void RedrawBalloon () {
            RefreshCurrentBalloon(lastBalloonArgs);
        }

        private static void UnhighlightElement(IHighlightable element)
		{
			if (element != null)
			{
				element.UnHighlight();
			}
		}

		private static void HighlightElement(IHighlightable element)
		{
			if (element != null)
			{
				element.Highlight();
			}
		}

		private void StageControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				IsMouseDown = true;
			}
			// Recorded for every button, though only left releases check it.
			this.downPoint = e.Location;

			AbstractBaseElement.ChildHitArgs args = new AbstractBaseElement.ChildHitArgs(
				AbstractBaseElement.HitTypes.MouseDown,
				false,
				false);

			// When nothing is hit, the root takes the capture, so a release after a press always
			// has an element in hand.
			if (this.IsChildHit(e.Location, args))
			{
				this.inHand = args.HitChild;
				this.inHand.RaiseMouseDown(this.inHand, e);
			}
			else
			{
				this.rootElement.RaiseMouseDown(sender, e);
				this.inHand = this.rootElement;
			}
		}

		private void StageControl_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.inHand != null)
			{
				this.inHand.RaiseMouseUp(sender, e);
				if (e.Button == MouseButtons.Left)
				{
					// Counts as a click only if the cursor moved under 3 pixels on both axes: down
					// at (10,10) and up at (12,9) clicks, up at (13,10) does not.
					if (Math.Abs(e.Location.X - this.downPoint.X) < 3)
					{
						if (Math.Abs(e.Location.Y - this.downPoint.Y) < 3)
						{
							this.inHand.RaiseLeftClicks(sender, e);
						}
					}
				}
				if (e.Button == MouseButtons.Left)
				{
					// Cleared only when an element is in hand.
					IsMouseDown = false;
				}
			}
            if (IsFullRefreshPending)
			{
				this.Invalidate();
                IsFullRefreshPending = false;
			}
			// The capture is released after every release, whatever the button.
			this.inHand = null;
		}

		private void StageControl_Resize(object sender, EventArgs e)
		{
			if (null == this.rootElement)
			{
				return;
			}
			// Keeps the root's position and stretches it to the new size; the casts truncate, so
			// an X of 10.7 becomes 10.
			int x = (int)this.rootElement.Location.X;
			int y = (int)this.rootElement.Location.Y;
			this.rootElement.RectInParent = new RectangleF(x, y, this.Width, this.Height);
			this.Invalidate();
		}

		private void StageControl_MouseWheel(object sender, MouseEventArgs e)
		{
			if (this.DoesReactToMouseWheel)
			{
				AbstractBaseElement.ChildHitArgs args = new AbstractBaseElement.ChildHitArgs(
					AbstractBaseElement.HitTypes.LeftClick,
					false,
					true);

				if (this.IsChildHit(e.Location, args))
				{
					// Only the hit child's screen rectangle is invalidated before the wheel event
					// is forwarded to it.
					this.Invalidate(args.HitChild.ScreenRect);
					args.HitChild.RaiseMouseWheels(sender, e);
				}
				else
				{
					HandleMouseWheel(sender, e);
				}
				// Rebuilds the balloon at the wheel event's location for the current balloon host.
				RefreshCurrentBalloon(e);
			}
		}

        protected void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            this.rootElement.RaiseMouseWheels(sender, e);
            // Wheel input at root level clears IsAutoArranged and invalidates the whole control.
            this.IsAutoArranged = false;
            this.Invalidate();
        }

        private void StageControl_MouseClick(object sender, MouseEventArgs e)
		{
			// Only right clicks are routed here; the hit types combine both click flags.
			if (e.Button == MouseButtons.Right)
			{
				AbstractBaseElement.ChildHitArgs args = new AbstractBaseElement.ChildHitArgs(
					AbstractBaseElement.HitTypes.LeftClick | AbstractBaseElement.HitTypes.RightClick,
					false,
					false);

				if (this.IsChildHit(e.Location, args))
				{
					args.HitChild.RaiseRightClicks(sender, e);
				}
			}
		}

		private void StageControl_MouseEnter(object sender, EventArgs e)
		{
			// The filter is active only while the cursor is inside the control.
			System.Windows.Forms.Application.AddMessageFilter(this.filter);
		}

		private void StageControl_MouseLeave(object sender, EventArgs e)
		{
			System.Windows.Forms.Application.RemoveMessageFilter(this.filter);
		}

		/// <summary>
		/// Creates the root element. Override to customize
		/// the instaces of root elements. Default implementation
		/// creates a vanilla <b>RootElement</b>
		/// </summary>
		/// <returns></returns>
		protected virtual RootElement CreateRootElement()
		{
			return new RootElement();
		}

        protected virtual void StageControl_Load(object sender, EventArgs e)
        {
            this.rootElement = CreateRootElement();
            // Sized to the control at load time, with a light gray background, and given a back
            // reference for drawing.
            this.rootElement.RectInParent = new RectangleF(0, 0, this.Width, this.Height);
            this.rootElement.BackBrush = new SolidBrush(Color.FromArgb(230, 230, 230));
            this.rootElement.ScaleY = 1;
            this.rootElement.DrawingControl = this;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.Name = "StageControl";
            this.Size = new System.Drawing.Size(618, 514);
            this.Load += new System.EventHandler(this.StageControl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.StageControl_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.StageControl_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.StageControl_MouseDown);
            this.MouseEnter += new System.EventHandler(this.StageControl_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.StageControl_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.StageControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.StageControl_MouseUp);
            this.Resize += new System.EventHandler(this.StageControl_Resize);

            this.ResumeLayout(false);
        }

        #endregion
    }
}
