/*
 * Draws a drag-handle image at the bottom-left corner of a collapse panel, switching to a
 * highlighted image while the handle is pressed or hovered. Its position is recomputed from the
 * panel's current height on every call, so hit-testing and drawing follow resizes. The setters
 * only store state and never trigger a repaint. DirtyRectangle reports the area the handle covers.
 */
using System;
using System.Drawing;
using Qualara.GUI;
using Garvanor.Properties;

namespace Garvanor.Controls.Collapse.Overlay
{

	public class PanelScalingOverlay
	{

		#region Constructors
		public PanelScalingOverlay( CollapsePanel collapsePanel )
		{
			this.collapsePanel = collapsePanel;
			icon = Resources.drag_handler;
			iconHighlighted = Resources.drag_hanlder_highlighted;
		}

		#endregion

		#region Members
		private Boolean visible;
		public Boolean Visible
		{
			set
			{
				if( visible == value ) return;
				visible = value;
			}

			get { return visible; }
		}

		private Boolean mouseDown;
		public Boolean IsHighlighted => mouseDown || mouseOver;

		public Boolean MouseDown
		{
			set
			{
				if( mouseDown == value ) return;
				mouseDown = value;
			}

			get { return mouseDown; }
		}

		private Boolean mouseOver;
		public Boolean MouseOver
		{
			set
			{
				if( mouseOver == value ) return;
				mouseOver = value;
			}

			get { return mouseOver; }
		}

		private readonly Image icon;
		private readonly Image iconHighlighted;

		private readonly CollapsePanel collapsePanel;

		public Rectangle DirtyRectangle
		{
			get
			{
				var p = GetPosition();
				// Both images are sized from the normal icon, so the highlighted image is drawn to
				// the same bounds.
				return new Rectangle( p.X, p.Y, icon.Width, icon.Height );
			}
		}
		#endregion

		#region Methods
		public Boolean IsHit( Point p ) => DirtyRectangle.Contains( p );

		/// <summary>
		/// Anchors the icon to the panel's bottom: height 100 and a 16-pixel icon give y = 84.
		/// </summary>
		private Point GetPosition() => new Point( 0, collapsePanel.CurrentHeight - icon.Height );

		public void Render( ColPanelPaintRequest e )
		{
			// Nothing is drawn while hidden or while the panel is collapsed.
			if( !visible || collapsePanel.IsCollapsed ) return;
			var g = e.Graphics;
			var p = GetPosition();
			g.DrawImage( IsHighlighted ?
							 iconHighlighted : icon
							 , p.X, p.Y
							 , icon.Width, icon.Height );
		}
		#endregion

	}
}
